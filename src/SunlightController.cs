/*
 * Drives a Light2D sun sprite that follows the main camera and covers its view, hidden on Internal
 * maps. Below minY, half the region's surface level, the stored Color's alpha fades by 8% per unit
 * of depth.
 */
using Light2D;
using UnityEngine;

public class SunlightController : MonoBehaviour
{
	public LightSprite sunlight;
	public Camera cam;
	public Vector3 scale = Vector3.one;
	public Vector3 minSize = Vector3.one;

	private float minY;

	private Color color;
	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	private MeshRenderer mesh;

	private void Start()
	{
		minY = Region.Instance.surfaceLevel / 2;
		mesh = GetComponent<MeshRenderer>();
	}

	private void Update()
	{
		if (Region.Instance.MapType == Map.MapType.Internal)
		{
			mesh.enabled = false;
		}
		else
		{
			mesh.enabled = true;
		}

		// Set position
		Vector3 camPos = Utils.CamMain.transform.position;
		transform.position = new Vector3(camPos.x, Mathf.Max(camPos.y, minY), camPos.z);

		// Darken ShadowCast when player is below terrain surface
		if (Utils.CamMain.transform.position.y < minY)
		{
			float mult = minY - Utils.CamMain.transform.position.y;
			// Example: a camera 5 units below minY gives mult 0.6; from 12.5 units down the alpha
			// is 0.
			mult = 1 - mult * 0.08f;
			if (mult < 0)
				mult = 0;

			Color color = this.color;
			color.a *= mult;

			sunlight.Color = color;
		}
		else
		{
			sunlight.Color = Color;
		}

		// Set scale
		Vector3 _scale = new Vector3(cam.orthographicSize * 2 * cam.aspect * scale.x, cam.orthographicSize * 2 * scale.y, 1 * scale.z);
		transform.localScale = Vector3.Max(_scale, minSize);
	}
}
