/// <summary>
/// Turns the object about z toward an angle a caller passes in, easing a fraction of the way each
/// frame. The angle is limited to ±maxRotation. While the object is inside a StraightUp-tagged
/// trigger, the angle is held at 0.
/// </summary>
public class RotateSprite : UnityEngine.MonoBehaviour {
    public float speed;
    public float maxRotation;

    float currentAngleVelocity;
    float spriteLastAngle;
    bool straightUp;

    void Start() {

    }

    public void Rotate(float zTarget) {
        if (straightUp) {
            zTarget = 0;
        }else if (zTarget > maxRotation && zTarget < 180) {
            zTarget = maxRotation;
        }else if (zTarget < 360 - maxRotation && zTarget > 180) {
            zTarget = -maxRotation;
        }

        // spriteLastAngle carries the eased angle from frame to frame, starting at 0.
        spriteLastAngle = UnityEngine.Mathf.LerpAngle(spriteLastAngle, zTarget, speed * UnityEngine.Time.deltaTime);

        transform.eulerAngles = new UnityEngine.Vector3(0, 0, spriteLastAngle);
    }

    private void OnTriggerEnter2D(UnityEngine.Collider2D other) {
        if (other.CompareTag("StraightUp")) {
            straightUp = true;
        }
    }

    private void OnTriggerExit2D(UnityEngine.Collider2D other) {
        if (other.CompareTag("StraightUp")) {
            straightUp = false;
        }
    }
}
