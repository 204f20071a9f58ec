/*
 * Item subtype holding a block border, a wind scale, three sounds and a minimap color.
 */
using UnityEngine;

[System.Serializable]
public class Coverage : Item
{
    public BlockBorder border;
    public float windScale;

    public SFX footstep;
    public SFX fall;
    public SFX jump;

    public Color minimapColor = Color.white;
}
