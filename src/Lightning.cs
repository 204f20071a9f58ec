/*
 * Flashes this object's Light at random spots across the background camera's view for as long as
 * GameManager reports rainy weather. Flashing starts at once if it is already raining one frame
 * after start, or 25 seconds after a change to rain, and all coroutines stop when the weather
 * changes to anything else.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Lightning : MonoBehaviour
{
	public List<Vector3> lightningPositions;

	public Camera backgroundCamera;

	public float range;

	private Light lightningLight;

	private IEnumerator Start()
	{
		lightningLight = GetComponent<Light>();
		yield return null;
		if (GameManager.Instance.Weather == Weather.Rainy)
		{
			StartCoroutine(DoLightning(0f));
		}
		GameManager.Instance.WeatherChange += OnWeatherChange;
	}

	private void OnDestroy()
	{
		// GameManager may already be gone when this object is destroyed, so the unsubscribe is
		// guarded.
		if (GameManager.Instance != null)
		{
			GameManager.Instance.WeatherChange -= OnWeatherChange;
		}
	}

	private void OnWeatherChange(object sender, WeatherEventArgs args)
	{
		if (args.CurrentWeather == Weather.Rainy)
		{
			StartCoroutine(DoLightning(25f));
		}
		else
		{
			StopAllCoroutines();
		}
	}

	private IEnumerator DoLightning(float startDelay)
	{
		yield return new WaitForSeconds(startDelay);
		while (GameManager.Instance.Weather == Weather.Rainy)
		{
			// The int overload excludes its maximum, so speed is 10 to 15; at 10, a phase stepping
			// at speed lasts about a tenth of a second.
			float speed = Random.Range(10, 16);
			int index = Random.Range(0, lightningPositions.Count);
			// Only x is random, taken from a viewport point anywhere across the width at the
			// chosen entry's z depth; y and z come from the list.
			base.transform.localPosition = new Vector3(backgroundCamera.ViewportToWorldPoint(new Vector3(Random.Range(0f, 1f), 0.5f, lightningPositions[index].z)).x, lightningPositions[index].y, lightningPositions[index].z);
			float blend = 0f;
			while (blend <= 1f)
			{
				lightningLight.range = Mathf.Lerp(0f, range, blend);
				blend += Time.deltaTime * speed;
				yield return null;
			}
			// After the peak the range falls to a quarter, then jumps to 0.2 and swells to half,
			// then starts at 0.75 and fades toward zero, giving a flicker.
			blend = 0f;
			while (blend <= 1f)
			{
				lightningLight.range = Mathf.Lerp(range, range * 0.25f, blend);
				blend += Time.deltaTime * speed * 1.6f;
				yield return null;
			}
			blend = 0f;
			while (blend <= 1f)
			{
				lightningLight.range = Mathf.Lerp(range * 0.2f, range * 0.5f, blend);
				blend += Time.deltaTime * speed * 1.4f;
				yield return null;
			}
			blend = 0f;
			while (blend <= 1f)
			{
				lightningLight.range = Mathf.Lerp(range * 0.75f, 0f, blend);
				blend += Time.deltaTime * speed;
				yield return null;
			}
			// The loop exits before writing blend 1, so the final zero is set here.
			lightningLight.range = 0f;
			yield return new WaitForSeconds(Random.Range(0.1f, 1f));
		}
	}
}
