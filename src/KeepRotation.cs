/*
 * Locks the object to the world rotation it had at Start, undoing any parent rotation.
 */
using UnityEngine;

public class KeepRotation : MonoBehaviour {
    private Quaternion rotation;

    void Start() {
        rotation = transform.rotation;
    }

    private void Update() {
        transform.rotation = rotation;
    }
}
