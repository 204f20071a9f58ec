/*
 * Exposes a BoxCollider2D's size and position in block units of 0.5 world units. Position is
 * offset by root. The collider is off from Awake until Start.
 */
using UnityEngine;

public class CamCollider : MonoBehaviour
{
    public BoxCollider2D col;
    public Vector2i root;

    /// <summary>
    /// Example: a Size of (4, 2) sets a collider size of (2, 1).
    /// </summary>
    public Vector2 Size { get => col.size / .5f; set => col.size = value * .5f; }
    /// <summary>
    /// Setting Position places the transform at value + root × 0.5 in world units.
    /// </summary>
    public Vector2 Position { get => new Vector2(transform.position.x - root.x * .5f, transform.position.y - root.y * .5f); set => transform.position = value + root * .5f; }

    private void Awake()
    {
        col.enabled = false;
    }

    private void Start()
    {
        col.enabled = true;
    }
}
