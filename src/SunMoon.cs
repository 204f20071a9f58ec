/*
 * Moves a sun or moon vertically by the in-game hour from TimeManager, keeping it at xOffset from
 * the background camera. Between startTime and endTime it slides from startY to endY, and between
 * endTime and accelerateTime from endY to accelerateToY. Otherwise it rests at startY. A window
 * wraps past midnight when its end hour is below its start.
 */
using UnityEngine;

public class SunMoon : MonoBehaviour
{
	public Transform backgroundCamera;
	public float xOffset;

	public float startY;
	public float endY;
	public float accelerateToY;

	[Range(0, 24)]
	public float startTime;

	[Range(0, 24)]
	public float endTime;

	[Range(0, 24)]
	public float accelerateTime;


	private void Update()
	{

		float time = TimeManager.Instance.Hour;
		if (time > startTime && time < endTime || endTime < startTime && (time > startTime || time < endTime))
		{
			if (endTime < startTime)
			{
				// Hours after midnight get 24 added so the window is continuous: with startTime 18
				// and endTime 6, hour 2 becomes 26 and is normalized over 18 to 30.
				if (time < startTime)
					time += 24;
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset, Mathf.Lerp(startY, endY, Utils.Normalize(time, startTime, endTime + 24)), transform.position.z);
			}
			else
			{
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset, Mathf.Lerp(startY, endY, Utils.Normalize(time, startTime, endTime)), transform.position.z);
			}
		}
		else if (time > endTime && time < accelerateTime || accelerateTime < endTime && (time > endTime || time < accelerateTime))
		{
			if (accelerateTime < endTime)
			{
				if (time < endTime)
					time += 24;
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset, Mathf.Lerp(endY, accelerateToY, Utils.Normalize(time, endTime, accelerateTime + 24)), transform.position.z);
			}
			else
			{
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset, Mathf.Lerp(endY, accelerateToY, Utils.Normalize(time, endTime, accelerateTime)), transform.position.z);
			}
		}
		else
		{
			if (transform.localPosition.y != startY)
				transform.localPosition = new Vector3(backgroundCamera.localPosition.x + xOffset, startY, transform.position.z);
		}

	}
}
