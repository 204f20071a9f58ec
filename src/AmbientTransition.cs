using System;
using UnityEngine;

/// <summary>
/// A lighting keyframe of LightTransitions: the sky, sun and ambient colours of a period of the
/// day, clear and rainy.
/// </summary>
[Serializable]
public class AmbientTransition
{
	public HourPeriod period;
	public Texture skyTexture;
	public float sunlightAngle;
	public Color worldMapLight = Color.white;

	public Color backgroundColor = Color.white;
	public Color lastBackgroundColor = Color.white;
	public Color ambientLightBack = Color.white;
	public Color ambientLight = Color.white;
	public Color ambientInternalLight = Color.white;
	public Color sunlight = Color.white;

	public Color rainyBackgroundColor = Color.white;
	public Color rainyLastBackgroundColor = Color.white;
	public Color rainyAmbientLightBack = Color.white;
	public Color rainyAmbientLight = Color.white;
	public Color rainySunlight = Color.white;
}

/// <summary>
/// The lighting of one moment, blended from two keyframes: the sky blends from fromSkyTexture to
/// toSkyTexture by blend.
/// </summary>
public struct BlendedTransition
{
	public float blend;
	public Texture fromSkyTexture;
	public Texture toSkyTexture;
	public float sunlightAngle;
	public Color worldMapLight;
	public Color backgroundColor;
	public Color lastBackgroundColor;
	public Color ambientLightBack;
	public Color ambientLight;
	public Color ambientInternalLight;
	public Color sunlight;
}
