// Stands in for Light2D's LightingSystem (the 2D light renderer on the camera): plain, it holds its settings.
using UnityEngine;

namespace Light2D
{
	public class LightingSystem : MonoBehaviour
	{
		static LightingSystem instance;

		// The scene's lighting system, found on first use.
		public static LightingSystem Instance
		{
			get
			{
				if (instance == null) instance = FindObjectOfType<LightingSystem>();
				return instance;
			}
		}

		public bool renderObstacles = true;
	}
}
