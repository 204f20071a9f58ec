/*
 * Fades a Light up from zero to its inspector intensity on start. It fades back down to zero when
 * startsOnEnable is set or after Hit. Hit switches the target to OnHitIntensity and restarts the
 * fade from the current level.
 */
using UnityEngine;
using System.Collections;

public class FadeLight : MonoBehaviour
{
	public bool startsOnEnable = false;
	public float fadeInDelay;
	public float fadeInSpeed;
	public float fadeOutDelay;
	public float fadeOutSpeed;
	public float hitSpeed;
	[Range(0, 8)]
	public float OnHitIntensity;

	private Light goLight;
	private float startIntensity;
	private float currentIntensity;

	private bool hit = false;

	private void Start()
	{
        goLight = GetComponent<Light>();
        startIntensity = goLight.intensity;
        goLight.intensity = 0f;
        StartCoroutine(FadeIn());
	}

	private IEnumerator FadeIn()
	{
        if (startsOnEnable || hit)
            yield return new WaitForSeconds(fadeInDelay);
        // The rate is target times speed per second, so a fade takes about 1/speed seconds. For
        // example, intensity 2 with fadeInSpeed 0.5 rises 1 per second and peaks after 2 seconds,
        // clamped at the target.
        while (currentIntensity < (hit ? OnHitIntensity : startIntensity))
        {
            currentIntensity += (Time.deltaTime * (hit ? OnHitIntensity * hitSpeed : startIntensity * fadeInSpeed));
            if (currentIntensity > (hit ? OnHitIntensity : startIntensity))
                currentIntensity = (hit ? OnHitIntensity : startIntensity);
            goLight.intensity = currentIntensity;
            yield return null;
        }

        if (startsOnEnable || hit)
            StartCoroutine(FadeOut());
	}
	
	private IEnumerator FadeOut()
	{
        if(fadeOutDelay>0)
            yield return new WaitForSeconds(fadeOutDelay);

        while (currentIntensity > 0)
        {
            currentIntensity -= (Time.deltaTime * fadeOutSpeed * (hit ? OnHitIntensity : startIntensity));
            if (currentIntensity < 0)
                currentIntensity = 0;
            goLight.intensity = currentIntensity;
            yield return null;
        }
	}

	/// <summary>
	/// hit stays set and currentIntensity is not reset. A light already above OnHitIntensity
	/// therefore skips the rise and, after fadeInDelay, fades out.
	/// </summary>
	public void Hit()
	{
		hit = true;
		StopAllCoroutines();
        StartCoroutine(FadeIn());
	}
}
