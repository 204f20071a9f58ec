/*
 * Keeps this object on the sun's screen position as seen by backgroundCamera, at the object's own
 * depth from that camera.
 */
using UnityEngine;

public class SunMoonLight : MonoBehaviour {

	public Transform sun;
	public Camera backgroundCamera;
	
	void Update () {

		Vector3 pos = backgroundCamera.WorldToScreenPoint(sun.position);
		transform.position = backgroundCamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, transform.position.z - backgroundCamera.transform.position.z));
	}
}
