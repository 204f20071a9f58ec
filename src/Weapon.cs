using UnityEngine;

/// <summary>
/// A held weapon: its damage and swing type, and how the hands show it (sprite, Spine attachment
/// or an object of its own).
/// </summary>
[System.Serializable]
public class Weapon : Item
{
    public int damage;
    public WeaponType weaponType;
    public RenderType renderType;
    public Sprite sprite;
    public string attachmentName;
    public GameObject gameObject;
}
