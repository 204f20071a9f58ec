using UnityEngine;

/// <summary>
/// A camera collider read from a map, waiting to be created in the region.
/// </summary>
public struct CamColliderData
{
    public Vector2 position;
    public Vector2 size;
    public Vector2i root;
}
