/*
 * Draws a randomly bent bolt as a LineRenderer path through seven control points and flashes it
 * for animTime seconds. Init must run first to find or add the LineRenderer and fetch the
 * UVTextureAnimator. SetStart and SetEnd pin the outer point pairs and rebuild the inner three on
 * the straight line between them. Calculate then pushes the quarter points sideways, samples a
 * chain of quadratic curves into the renderer and restarts the flash.
 */
using System.Collections;
using UnityEngine;

public class LightningBezier : MonoBehaviour
{
	[MinMaxSlider(0f, 10f)]
	public Vector2 control1Distance;

	[MinMaxSlider(0f, 10f)]
	public Vector2 control2Distance;

	public Color startColor = Color.white;

	public Color endColor = Color.white;

	public float width = 1f;

	public int numberOfPoints = 20;

	public bool vertical;

	public float animTime;

	/// <summary>
	/// Indices 0 and 1 hold the start, 5 and 6 the end, 3 the midpoint, and 2 and 4 the quarter
	/// points; all begin at the origin.
	/// </summary>
	private Vector3[] controlPoints = new Vector3[7];

	private float timer;

	private LineRenderer lineRenderer;

	private UVTextureAnimator animator;

	public void Init()
	{
		lineRenderer = GetComponent<LineRenderer>();
		if (lineRenderer == null)
		{
			lineRenderer = base.gameObject.AddComponent(typeof(LineRenderer)) as LineRenderer;
		}
		lineRenderer.useWorldSpace = true;
		animator = GetComponent<UVTextureAnimator>();
	}

	public void SetStart(Vector3 position)
	{
		controlPoints[0] = position;
		controlPoints[1] = position;
		// Both SetStart and SetEnd rebuild points 2 to 4 from the current 1 and 5, so the inner
		// points are only right once both ends are set.
		controlPoints[3] = (controlPoints[5] - controlPoints[1]) / 2f + controlPoints[1];
		controlPoints[2] = (controlPoints[3] - controlPoints[1]) / 2f + controlPoints[1];
		controlPoints[4] = (controlPoints[5] - controlPoints[3]) / 2f + controlPoints[3];
	}

	public void SetEnd(Vector3 position)
	{
		controlPoints[6] = position;
		controlPoints[5] = position;
		controlPoints[3] = (controlPoints[5] - controlPoints[1]) / 2f + controlPoints[1];
		controlPoints[2] = (controlPoints[3] - controlPoints[1]) / 2f + controlPoints[1];
		controlPoints[4] = (controlPoints[5] - controlPoints[3]) / 2f + controlPoints[3];
	}

	private void RandomControlsHeight()
	{
		// Spans of 3 units or less stay straight; longer ones push points 2 and 4 in opposite
		// directions by random amounts within their ranges.
		if (Vector3.Distance(controlPoints[1], controlPoints[5]) > 3f)
		{
			// Gives 0 or 1, with 0 turned into -1.
			int sign = Random.Range(0, 2);
			if (sign == 0)
			{
				sign = -1;
			}
			controlPoints[2] = new Vector3(controlPoints[2].x, controlPoints[2].y + Random.Range(control1Distance.x, control1Distance.y) * (float)sign, controlPoints[2].z);
			controlPoints[4] = new Vector3(controlPoints[4].x, controlPoints[4].y + Random.Range(control2Distance.x, control2Distance.y) * (float)sign * -1f, controlPoints[4].z);
		}
	}

	private void RandomControlsWidth()
	{
		if (Vector3.Distance(controlPoints[1], controlPoints[5]) > 3f)
		{
			int sign = Random.Range(0, 2);
			if (sign == 0)
			{
				sign = -1;
			}
			controlPoints[2] = new Vector3(controlPoints[2].x + Random.Range(control1Distance.x, control1Distance.y) * (float)sign, controlPoints[2].y, controlPoints[2].z);
			controlPoints[4] = new Vector3(controlPoints[4].x + Random.Range(control2Distance.x, control2Distance.y) * (float)sign * -1f, controlPoints[4].y, controlPoints[4].z);
		}
	}

	/// <summary>
	/// Tint strength climbs at 30 per second until it passes 5, then falls at 50 per second to 1
	/// and holds there until animTime has elapsed, when the line is hidden.
	/// </summary>
	private IEnumerator DoTimer()
	{
		lineRenderer.enabled = true;
		timer = Time.time + animTime;
		bool increasing = true;
		float bright = 0f;
		while (Time.time < timer)
		{
			if (increasing)
			{
				bright += Time.deltaTime * 30f;
				if (bright > 5f)
				{
					increasing = false;
				}
			}
			else if (bright > 1f)
			{
				bright -= Time.deltaTime * 50f;
				if (bright < 1f)
				{
					bright = 1f;
				}
			}
			lineRenderer.material.SetFloat("_TintStrength", bright);
			yield return null;
		}
		lineRenderer.enabled = false;
	}

	public void Calculate()
	{
		animator.Reset();
		// Offsets are added to the current points, so calling Calculate again without a new
		// SetStart or SetEnd stacks them.
		if (vertical)
		{
			RandomControlsWidth();
		}
		else
		{
			RandomControlsHeight();
		}
		lineRenderer.startColor = startColor;
		lineRenderer.endColor = endColor;
		lineRenderer.startWidth = width;
		lineRenderer.endWidth = width;
		if (numberOfPoints < 2)
		{
			numberOfPoints = 2;
		}
		// Five segments of numberOfPoints samples each; with 20 points that is 100 positions.
		lineRenderer.positionCount = numberOfPoints * (controlPoints.Length - 2);
		for (int i = 0; i < controlPoints.Length - 2; i++)
		{
			// Each segment is a quadratic curve from one midpoint to the next, bent toward the
			// shared control point, which keeps joins smooth; because 0 equals 1 and 5 equals 6,
			// the path starts at the start and ends at the end.
			Vector3 segmentStart = 0.5f * (controlPoints[i] + controlPoints[i + 1]);
			Vector3 controlPoint = controlPoints[i + 1];
			Vector3 segmentEnd = 0.5f * (controlPoints[i + 1] + controlPoints[i + 2]);
			float tStep = 1f / (float)numberOfPoints;
			// Only the last segment steps by 1/(n-1), so its final sample lands exactly on t = 1;
			// earlier segments stop short because the next segment begins where they end.
			if (i == controlPoints.Length - 3)
			{
				tStep = 1f / ((float)numberOfPoints - 1f);
			}
			for (int j = 0; j < numberOfPoints; j++)
			{
				Vector3 position = (1f - ((float)j * tStep)) * (1f - ((float)j * tStep)) * segmentStart + 2f * (1f - ((float)j * tStep)) * ((float)j * tStep) * controlPoint + ((float)j * tStep) * ((float)j * tStep) * segmentEnd;
				lineRenderer.SetPosition(j + i * numberOfPoints, position);
			}
		}
		StopAllCoroutines();
		StartCoroutine(DoTimer());
	}
}
