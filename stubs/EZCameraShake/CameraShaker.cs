// Stands in for EZCameraShake (CameraShaker, CameraShakeInstance): plain, shakes are recorded but move nothing.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
	public class CameraShaker : MonoBehaviour
	{
		// Shakes started on this shaker.
		internal readonly List<CameraShakeInstance> instances = new List<CameraShakeInstance>();

		public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
		{
			CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
			instances.Add(shake);
			return shake;
		}

		// A sustained shake: it lasts until StartFadeOut is called on it.
		public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime)
		{
			CameraShakeInstance shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, -1f);
			instances.Add(shake);
			return shake;
		}
	}

	public class CameraShakeInstance
	{
		public float Magnitude;
		public float Roughness;
		internal float fadeInDuration;
		internal float fadeOutDuration;

		public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
		{
			Magnitude = magnitude; Roughness = roughness; fadeInDuration = fadeInTime; fadeOutDuration = fadeOutTime;
		}

		public void StartFadeOut(float fadeOutTime) { fadeOutDuration = fadeOutTime; }
	}
}
