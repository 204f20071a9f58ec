/*
 * Each frame, scales this object to cover an orthographic camera's view, multiplied per axis by
 * scale.
 */
using UnityEngine;

public class KeepCameraSize : MonoBehaviour {
    public Vector3 scale = Vector3.one;
    public Camera cam;

    private void LateUpdate() {
        this.transform.localScale = new Vector3(cam.orthographicSize * 2f * cam.aspect * scale.x, cam.orthographicSize * 2f * scale.y, 1 * scale.z);
    }
}
