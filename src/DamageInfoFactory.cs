/*
 * Builds DamageInfo objects from a weapon, from raw values, or from an existing hit. The first two
 * apply the attacking entity's damage multiplier before the constructor adds its random spread.
 */
using EntityManager;
using UnityEngine;


public class DamageInfoFactory
{
    public static DamageInfo Create(Weapon weapon, Entity entity, Ammo ammo = null)
    {
        HitPower hitPower;
        SFX sound = AudioManager.Instance.GetWeaponHit(weapon.weaponType);
        // Great swords and great hammers hit with Medium power; every other weapon type is Weak.
        switch (weapon.weaponType)
        {
            case WeaponType.GreatSword:
            case WeaponType.GreatHammer:
                hitPower = HitPower.Medium;
                break;
            default:
                hitPower = HitPower.Weak;
                break;
        }

        int damage = weapon.damage;
        DamageType type = DamageType.Physical;
        // Ammo adds its damage and replaces the damage type only for bows; any other weapon
        // ignores it.
        if (ammo && weapon.weaponType == WeaponType.Bow)
        {
            damage += ammo.damage;
            type = ammo.damageType;
        }

        // Example: weapon 20 plus arrow 5 with a multiplier of 1.5 gives ceil(37.5) = 38 before
        // the ±5% spread.
        return new DamageInfo(entity != null ? Mathf.CeilToInt(damage * entity.EntityInfo.damageMultiplier) : damage, type, entity, hitPower, sound);
    }

    public static DamageInfo Create(int damage, DamageType damageType, Entity entity = null, HitPower hitPower = HitPower.None, SFX sound = null)
    {
        return new DamageInfo(entity != null ? Mathf.CeilToInt(damage * entity.EntityInfo.damageMultiplier) : damage, damageType, entity, hitPower, sound);
    }
    public static DamageInfo Create(DamageInfo info)
    {
        // The copy goes through the constructor again, so its damage gets a fresh ±5% spread but
        // no multiplier. Direction is carried over; Hitbox and ContactPoint are not.
        return new DamageInfo(info.Damage, info.DamageType, info.Entity, info.HitPower, info.Sound)
        {
            Direction = info.Direction
        };
    }
}
