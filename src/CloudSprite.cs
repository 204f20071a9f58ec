using System;
using UnityEngine;

/// <summary>
/// A rain cloud: the sprite it starts as and the sprite it turns into.
/// </summary>
[Serializable]
public class CloudSprite {
    public Sprite start;
    public Sprite cloud;
}
