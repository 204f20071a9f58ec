// Stands in for Light2D's LightSprite (a sprite drawn into the light buffer): plain, it holds its colour.
using UnityEngine;

namespace Light2D
{
	public class LightSprite : CustomSprite
	{
		public Color Color = Color.white;
	}
}
