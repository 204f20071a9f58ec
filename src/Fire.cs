/*
 * Drives a fire's particle emission together with a 2D light sprite whose alpha ramps linearly at
 * lightSpeed per second. Start records the sprite's alpha as the ceiling and sets it to zero.
 * EnableEmission and StopEmission cancel any running ramp before starting a new one, so only one
 * ramp runs at a time.
 */
using ParticlePlayground;
using System.Collections;
using UnityEngine;

public class Fire : MonoBehaviour
{
	public Light2D.LightSprite lightSprite;
	public float lightSpeed;

	public bool emitOnStart = true;

	private PlaygroundParticlesC particles;

	private float maxAlpha;

	private void Start()
	{
		particles = GetComponent<PlaygroundParticlesC>();
		maxAlpha = lightSprite.Color.a;
		lightSprite.Color.a = 0;
		if(emitOnStart)
			EnableEmission();
	}

    public void EnableEmission()
	{
		particles.emit = true;
		StopAllCoroutines();
		StartCoroutine(UpdateLightAlpha(true));
	}

	public void StopEmission()
	{
		particles.emit = false;
		StopAllCoroutines();
		StartCoroutine(UpdateLightAlpha(false));
	}

	private IEnumerator UpdateLightAlpha(bool increase)
	{
		if(increase)
		{
			while(lightSprite.Color.a < maxAlpha)
			{
				lightSprite.Color.a += Time.deltaTime * lightSpeed;
				yield return null;
			}
			yield break;
		}
		while(lightSprite.Color.a > 0)
		{
			lightSprite.Color.a -= Time.deltaTime * lightSpeed;
			yield return null;
		}
	}
}
