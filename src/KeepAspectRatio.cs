/*
 * Forces the attached camera to a 16:9 aspect once at start.
 */
using UnityEngine;

public class KeepAspectRatio : MonoBehaviour {
	void Start() {
		Camera cam = GetComponent<Camera>();
        cam.aspect = 16f / 9f;
	}
}
