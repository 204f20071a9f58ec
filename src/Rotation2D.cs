/// <summary>
/// Computes z rotations that point an object's +x axis at a target in the xy plane, either at once
/// or eased each frame. The direction is kept in a shared static field that every call overwrites.
/// </summary>
public static class Rotation2D {
    static UnityEngine.Vector2 tragectory;

    public static UnityEngine.Quaternion SmoothLookAt(UnityEngine.Transform transform, UnityEngine.Vector3 target, float speed) {
        UnityEngine.Quaternion lookatTarget = LookAt(transform, target);

        // Each call moves deltaTime×speed of the remaining angle, so the turn slows as it nears
        // the target.
        return UnityEngine.Quaternion.Slerp(transform.rotation, lookatTarget, UnityEngine.Time.deltaTime * speed);
    }

    public static UnityEngine.Quaternion LookAt(UnityEngine.Transform transform, UnityEngine.Vector3 target) {
        tragectory = target - transform.position;
        tragectory.Normalize();

        // Atan2(y, x) gives the angle from +x. For example, a target straight above gives 90°.
        float angle = UnityEngine.Mathf.Atan2(tragectory.y, tragectory.x) * UnityEngine.Mathf.Rad2Deg;

        return UnityEngine.Quaternion.Euler(0, 0, angle);
    }
}
