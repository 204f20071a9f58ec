/*
 * Mirrors this object's world z position across zero once at start if its parent's local y
 * rotation lies strictly between 90 and 270 degrees.
 */
using UnityEngine;

public class LightPosition : MonoBehaviour
{
	private void Start()
	{
		if (base.transform.parent.localEulerAngles.y > 90f && base.transform.parent.localEulerAngles.y < 270f)
		{
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z * -1f);
		}
	}
}
