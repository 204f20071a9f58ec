/// <summary>
/// Replaces the event system's 3D physics raycast with a 2D one, so pointer events reach objects
/// that have 2D colliders. A ray runs from the camera through the pointer position, across the
/// camera's clip range and filtered by eventMask. Each hit is appended as a RaycastResult
/// attributed to this raycaster.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
public class Raycaster2D : UnityEngine.EventSystems.PhysicsRaycaster {
    public override void Raycast(UnityEngine.EventSystems.PointerEventData eventData, System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> resultAppendList) {
        if (eventCamera == null) return;

        UnityEngine.Ray ray = eventCamera.ScreenPointToRay(eventData.position);
        // The cast length is the depth between the clip planes, which covers everything the camera
        // can render along the ray.
        float distance = eventCamera.farClipPlane - eventCamera.nearClipPlane;

        UnityEngine.RaycastHit2D[] hits = UnityEngine.Physics2D.RaycastAll(ray.origin, ray.direction, distance, eventMask);

        if (hits.Length > 0) {
            for (int index = 0, length = hits.Length; index < length; index++) {
                // Distance is measured from the camera to each hit object's transform, not to the
                // hit point. Index is the slot the result takes in the shared list, continuing
                // after results other raycasters have already added.
                UnityEngine.EventSystems.RaycastResult result = new UnityEngine.EventSystems.RaycastResult {
                    gameObject = hits[index].collider.gameObject,
                    module = this,
                    distance = UnityEngine.Vector3.Distance(eventCamera.transform.position, hits[index].transform.position),
                    worldPosition = hits[index].point,
                    worldNormal = hits[index].normal,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count
                };
                resultAppendList.Add(result);
            }
        }
    }
}
