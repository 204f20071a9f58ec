/*
 * Carries one hit's damage and its context. The full constructor randomizes damage by ±5% and
 * rounds up, so 100 gives a value from 95 to 105. Direction, Hitbox and ContactPoint stay at their
 * defaults until set.
 */
using EntityManager;
using UnityEngine;


[System.Serializable]
public class DamageInfo
{
    public virtual int Damage { get; set; }
    public virtual Vector2 Direction { get; set; }
    public virtual DamageType DamageType { get; set; }
    public virtual Entity Entity { get; set; }
    public virtual HitBox Hitbox { get; set; }
    public virtual HitPower HitPower { get; set; }
    public virtual SFX Sound { get; set; }
    public virtual Vector3 ContactPoint { get; set; }

    public DamageInfo(int damage, DamageType damageType, Entity entity, HitPower hitPower, SFX sound)
    {
        Damage = Mathf.CeilToInt(Random.Range(damage * 0.95f, damage * 1.05f));
        DamageType = damageType;
        Entity = entity;
        HitPower = hitPower;
        Sound = sound;
    }

    public DamageInfo()
    {
    }
}
