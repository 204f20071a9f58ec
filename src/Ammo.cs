/*
 * Ammunition item holding a projectile prefab, ammo kind and damage. Copy creates a new Ammo and
 * fills it through CopyValues.
 */
using UnityEngine;

[System.Serializable]
public class Ammo : Item
{
    public enum AmmoType
    {
        Arrow
    }

    public GameObject prefab;
    public AmmoType ammoType;
    public int damage;
    public DamageType damageType;

    /// <summary>
    /// The empty setter discards assignments, so ammo always reports the Weapon category.
    /// </summary>
    public override Category Category { get => Category.Weapon; set { } }

    public override Item Copy()
	{
		Item item = CreateInstance<Ammo>();
		CopyValues(item);
		return item;
	}

	protected override void CopyValues(Item item)
	{
		base.CopyValues(item);
        (item as Ammo).prefab = prefab;
        (item as Ammo).ammoType = ammoType;
        (item as Ammo).damage = damage;
        (item as Ammo).damageType = damageType;
    }
}
