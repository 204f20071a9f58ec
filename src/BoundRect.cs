using System;
using UnityEngine;

/// <summary>
/// A rectangle relative to a character: origin is its lower-left corner, in world units.
/// </summary>
[Serializable]
public struct BoundRect
{
	public Vector2 origin;
	public float width;
	public float height;
}
