/*
 * Turns an hour of day and the rain state into a BlendedTransition of sky textures, sun angle and
 * light colours, sampled from the ordered transitions array. GetTransition first derives a rain
 * blend from TimeManager's current time and rainTimer. It then picks a GetFromTransition overload:
 * a held entry when the hour falls between periods, or an interpolation from the previous entry
 * when it falls inside one. Both mix dry and rainy colours by the rain blend, and PreviousIndex
 * and NextIndex wrap so the last entry leads back into the first.
 */
using UnityEngine;

public class LightTransitions : ScriptableObject
{
	/// <summary>
	/// The three rain timings are added to rainTimer and compared with TimeManager.CurrentTime, so
	/// they share its units.
	/// </summary>
	public double rainEnterTime = 20.0;

	public double rainWaitTime = 25.0;

	public double rainExitTime = 5.0;

	/// <summary>
	/// GetTransition assumes entries sorted by hour with non-overlapping periods and at least one
	/// entry; an empty array throws on the first index.
	/// </summary>
	public AmbientTransition[] transitions;

	public Color lowAmbientColor = Color.white;

	public Color mediumAmbientColor = Color.white;

	public Color highAmbientColor = Color.white;

	public BlendedTransition GetTransition(float hour, bool isRaining, double rainTimer)
	{
		float rainBlend = 0f;
		double currentTime = TimeManager.Instance.CurrentTime;
		// While raining, the blend stays 0 for rainWaitTime after rainTimer, then ramps to 1 over
		// rainEnterTime; with rainTimer 100, wait 25 and enter 20, a time of 135 is halfway
		// through, giving 0.5.
		if (isRaining)
		{
			if (currentTime >= rainTimer + rainWaitTime + rainEnterTime)
			{
				rainBlend = 1f;
			}
			else
			{
				rainBlend = Utils.NormalizeClamped(currentTime, rainTimer + rainWaitTime, rainTimer + rainEnterTime + rainWaitTime);
			}
		}
		else if (currentTime < rainTimer + rainExitTime)
		{
			// After rain stops, the blend falls from 1 to 0 over rainExitTime; once that window
			// has passed it stays 0, meaning fully dry.
			rainBlend = 1f - Utils.NormalizeClamped(currentTime, rainTimer, rainTimer + rainExitTime);
		}
		// Hours before the first period or after the last wrap around and hold the last entry with
		// blend 0, its sky texture paired with the first entry's.
		if (hour <= transitions[0].period.start || hour >= transitions[transitions.Length - 1].period.end)
		{
			return GetFromTransition(transitions.Length - 1, rainBlend);
		}
		for (int i = 0; i < transitions.Length - 1; i++)
		{
			// In the gap after period i ends and before the next one starts, entry i is held
			// unchanged.
			if (hour >= transitions[i].period.end && hour <= transitions[NextIndex(i)].period.start)
			{
				return GetFromTransition(i, rainBlend);
			}
		}
		for (int j = 0; j < transitions.Length; j++)
		{
			// Inside period j the hour is normalised across it; for a period from 6 to 8, hour 7
			// gives 0.5, halfway from the previous entry to j.
			if (hour > transitions[j].period.start && hour < transitions[j].period.end)
			{
				return GetFromTransition(j, Utils.Normalize(hour, transitions[j].period.start, transitions[j].period.end), rainBlend);
			}
		}
		// Returned only when no case matched, such as a NaN hour, which fails every comparison, or
		// unsorted periods.
		return default(BlendedTransition);
	}

	/// <summary>
	/// Holds one entry without time interpolation: blend is 0, sun angle and world map light come
	/// straight from it, and the sky pair runs from it to the next entry.
	/// </summary>
	private BlendedTransition GetFromTransition(int index, float rainBlend)
	{
		BlendedTransition result = new BlendedTransition
		{
			blend = 0f,
			fromSkyTexture = transitions[index].skyTexture,
			toSkyTexture = transitions[NextIndex(index)].skyTexture,
			sunlightAngle = transitions[index].sunlightAngle,
			worldMapLight = transitions[index].worldMapLight
		};
		// Exactly 0 or 1 skips the lerps; any value between mixes each dry colour with its rainy
		// counterpart.
		if (rainBlend == 0f)
		{
			result.backgroundColor = transitions[index].backgroundColor;
			result.lastBackgroundColor = transitions[index].lastBackgroundColor;
			result.ambientLightBack = transitions[index].ambientLightBack;
			result.ambientLight = transitions[index].ambientLight;
			result.ambientInternalLight = transitions[index].ambientInternalLight;
			result.sunlight = transitions[index].sunlight;
		}
		else if (rainBlend == 1f)
		{
			result.backgroundColor = transitions[index].rainyBackgroundColor;
			result.lastBackgroundColor = transitions[index].rainyLastBackgroundColor;
			result.ambientLightBack = transitions[index].rainyAmbientLightBack;
			result.ambientLight = transitions[index].rainyAmbientLight;
			// ambientInternalLight has no rainy field, so every branch takes the dry value.
			result.ambientInternalLight = transitions[index].ambientInternalLight;
			result.sunlight = transitions[index].rainySunlight;
		}
		else
		{
			result.backgroundColor = Color.Lerp(transitions[index].backgroundColor, transitions[index].rainyBackgroundColor, rainBlend);
			result.lastBackgroundColor = Color.Lerp(transitions[index].lastBackgroundColor, transitions[index].rainyLastBackgroundColor, rainBlend);
			result.ambientLightBack = Color.Lerp(transitions[index].ambientLightBack, transitions[index].rainyAmbientLightBack, rainBlend);
			result.ambientLight = Color.Lerp(transitions[index].ambientLight, transitions[index].rainyAmbientLight, rainBlend);
			result.ambientInternalLight = Color.Lerp(transitions[index].ambientInternalLight, transitions[index].ambientInternalLight, rainBlend);
			result.sunlight = Color.Lerp(transitions[index].sunlight, transitions[index].rainySunlight, rainBlend);
		}
		return result;
	}

	/// <summary>
	/// Interpolates by blend from the previous entry to index; blend 0 reproduces the previous
	/// entry and 1 the current one.
	/// </summary>
	private BlendedTransition GetFromTransition(int index, float blend, float rainBlend)
	{
		BlendedTransition result = new BlendedTransition
		{
			blend = blend,
			fromSkyTexture = transitions[PreviousIndex(index)].skyTexture,
			toSkyTexture = transitions[index].skyTexture,
			sunlightAngle = Mathf.Lerp(transitions[PreviousIndex(index)].sunlightAngle, transitions[index].sunlightAngle, blend),
			worldMapLight = Color.Lerp(transitions[PreviousIndex(index)].worldMapLight, transitions[index].worldMapLight, blend)
		};
		if (rainBlend == 0f)
		{
			result.backgroundColor = Color.Lerp(transitions[PreviousIndex(index)].backgroundColor, transitions[index].backgroundColor, blend);
			result.lastBackgroundColor = Color.Lerp(transitions[PreviousIndex(index)].lastBackgroundColor, transitions[index].lastBackgroundColor, blend);
			result.ambientLightBack = Color.Lerp(transitions[PreviousIndex(index)].ambientLightBack, transitions[index].ambientLightBack, blend);
			result.ambientLight = Color.Lerp(transitions[PreviousIndex(index)].ambientLight, transitions[index].ambientLight, blend);
			result.ambientInternalLight = Color.Lerp(transitions[PreviousIndex(index)].ambientInternalLight, transitions[index].ambientInternalLight, blend);
			result.sunlight = Color.Lerp(transitions[PreviousIndex(index)].sunlight, transitions[index].sunlight, blend);
		}
		else if (rainBlend == 1f)
		{
			result.backgroundColor = Color.Lerp(transitions[PreviousIndex(index)].rainyBackgroundColor, transitions[index].rainyBackgroundColor, blend);
			result.lastBackgroundColor = Color.Lerp(transitions[PreviousIndex(index)].rainyLastBackgroundColor, transitions[index].rainyLastBackgroundColor, blend);
			result.ambientLightBack = Color.Lerp(transitions[PreviousIndex(index)].rainyAmbientLightBack, transitions[index].rainyAmbientLightBack, blend);
			result.ambientLight = Color.Lerp(transitions[PreviousIndex(index)].rainyAmbientLight, transitions[index].rainyAmbientLight, blend);
			result.ambientInternalLight = Color.Lerp(transitions[PreviousIndex(index)].ambientInternalLight, transitions[index].ambientInternalLight, blend);
			result.sunlight = Color.Lerp(transitions[PreviousIndex(index)].rainySunlight, transitions[index].rainySunlight, blend);
		}
		else
		{
			// Each end is first mixed toward its rainy colour by rainBlend, then the two results
			// are mixed by blend, a bilinear mix over time and rain.
			Color a = Color.Lerp(transitions[PreviousIndex(index)].backgroundColor, transitions[PreviousIndex(index)].rainyBackgroundColor, rainBlend);
			Color b = Color.Lerp(transitions[index].backgroundColor, transitions[index].rainyBackgroundColor, rainBlend);
			result.backgroundColor = Color.Lerp(a, b, blend);
			a = Color.Lerp(transitions[PreviousIndex(index)].lastBackgroundColor, transitions[PreviousIndex(index)].rainyLastBackgroundColor, rainBlend);
			b = Color.Lerp(transitions[index].lastBackgroundColor, transitions[index].rainyLastBackgroundColor, rainBlend);
			result.lastBackgroundColor = Color.Lerp(a, b, blend);
			a = Color.Lerp(transitions[PreviousIndex(index)].ambientLightBack, transitions[PreviousIndex(index)].rainyAmbientLightBack, rainBlend);
			b = Color.Lerp(transitions[index].ambientLightBack, transitions[index].rainyAmbientLightBack, rainBlend);
			result.ambientLightBack = Color.Lerp(a, b, blend);
			a = Color.Lerp(transitions[PreviousIndex(index)].ambientLight, transitions[PreviousIndex(index)].rainyAmbientLight, rainBlend);
			b = Color.Lerp(transitions[index].ambientLight, transitions[index].rainyAmbientLight, rainBlend);
			result.ambientLight = Color.Lerp(a, b, blend);
			result.ambientInternalLight = Color.Lerp(transitions[PreviousIndex(index)].ambientInternalLight, transitions[index].ambientInternalLight, blend);
			a = Color.Lerp(transitions[PreviousIndex(index)].sunlight, transitions[PreviousIndex(index)].rainySunlight, rainBlend);
			b = Color.Lerp(transitions[index].sunlight, transitions[index].rainySunlight, rainBlend);
			result.sunlight = Color.Lerp(a, b, blend);
		}
		return result;
	}

	/// <summary>
	/// Wraps below zero to the last entry; with four entries, PreviousIndex(0) is 3.
	/// </summary>
	private int PreviousIndex(int index)
	{
		index--;
		if (index == -1)
		{
			index = transitions.Length - 1;
		}
		return index;
	}

	/// <summary>
	/// Wraps past the end to the first entry; with four entries, NextIndex(3) is 0.
	/// </summary>
	private int NextIndex(int index)
	{
		index++;
		if (index == transitions.Length)
		{
			index = 0;
		}
		return index;
	}
}
