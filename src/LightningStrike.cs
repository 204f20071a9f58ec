/*
 * Plays one lightning strike: places the bolt, bursts glow and particles, plays a sound at the
 * strike point and fades a light sprite in and out. One overload drops the bolt from height above
 * a point with a random sideways start; the other spans two given points.
 */
using System.Collections;
using Light2D;
using UnityEngine;

public class LightningStrike : MonoBehaviour
{
	public LightningBezier lightning;

	public ParticleSystem hitGlow;

	public ParticleSystem particles;

	public LightSprite lightSprite;

	public SFX lightningSound;

	public float lightInitDelay;

	public float lightSpeedIncrease;

	public float lightSpeedDecrease;

	public float height;

	[MinMaxSlider(0f, 10f)]
	public Vector2 startDistance;

	private void Start()
	{
		// Init must run before any SpawnLightning reaches Calculate.
		lightning.Init();
	}

	public void SpawnLightning(Vector3 position)
	{
		base.transform.position = position;
		// The two-argument Vector3 sets z to 0, so the bolt lies on the z = 0 plane.
		lightning.SetEnd(new Vector3(position.x + 0.18f, position.y));
		float sign = Random.Range(0, 2);
		if (sign == 0f)
		{
			sign = -1f;
		}
		lightning.SetStart(new Vector3(position.x + Random.Range(startDistance.x, startDistance.y) * sign, position.y + height));
		lightning.Calculate();
		hitGlow.Play();
		particles.Play();
		AudioManager.Instance.SpawnAndPlay(lightningSound, position);
		StartCoroutine(Light());
	}

	public void SpawnLightning(Vector3 start, Vector3 end)
	{
		base.transform.position = end;
		lightning.SetEnd(new Vector3(end.x + 0.18f, end.y));
		lightning.SetStart(new Vector3(start.x - 0.18f, start.y));
		lightning.Calculate();
		hitGlow.Play();
		particles.Play();
		AudioManager.Instance.SpawnAndPlay(lightningSound, end);
		StartCoroutine(Light());
	}

	private IEnumerator Light()
	{
		// Alpha restarts at 0, climbs at lightSpeedIncrease per second after lightInitDelay, holds
		// one frame, then falls at lightSpeedDecrease per second before the sprite is hidden.
		lightSprite.Color.a = 0f;
		yield return new WaitForSeconds(lightInitDelay);
		lightSprite.gameObject.SetActive(value: true);
		while (lightSprite.Color.a < 1f)
		{
			lightSprite.Color.a += Time.deltaTime * lightSpeedIncrease;
			yield return null;
		}
		yield return null;
		while (lightSprite.Color.a > 0f)
		{
			lightSprite.Color.a -= Time.deltaTime * lightSpeedDecrease;
			yield return null;
		}
		lightSprite.gameObject.SetActive(value: false);
	}
}
