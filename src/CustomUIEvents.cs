/*
 * Event argument types for a set of game events: animation name and speed, attribute amounts,
 * biome and weather changes, damage and death data, grounded state, 2D hit colliders, tree growth
 * and weapon handles. Each type gives handlers read-only properties and has an update method that
 * overwrites them on an existing instance. A raiser can therefore keep one args object and refill
 * it before each raise instead of allocating a new one.
 */
using System;
using UnityEngine;

public class ActionEventArgs : EventArgs
{
    public string AnimationName { get; private set; }
    public float AnimationSpeed { get; private set; }

    public ActionEventArgs(string animationName, float animationSpeed)
    {
        AnimationName = animationName;
        AnimationSpeed = animationSpeed;
    }

    /// <summary>
    /// Overwrites both values in place, so a handler that keeps a reference to this object sees the
    /// new values after the next update.
    /// </summary>
    public void UpdateArgs(string animationName, float animationSpeed)
    {
        AnimationName = animationName;
        AnimationSpeed = animationSpeed;
    }
}

public class AttributeEventArgs : EventArgs
{
    public int Amount { get; private set; }
    public int Total { get; private set; }
    public float Percentage { get; private set; }

    /// <summary>
    /// Leaves Percentage at its default of 0, so handlers cannot tell an unset percentage from a
    /// real 0.
    /// </summary>
    public AttributeEventArgs(int amount, int total)
    {
        Amount = amount;
        Total = total;
    }

    public AttributeEventArgs(int amount, int total, float percentage)
    {
        Amount = amount;
        Total = total;
        Percentage = percentage;
    }

    /// <summary>
    /// Leaves Percentage as it was. A three-argument update of (5, 10, 0.5f) followed by this one
    /// with (7, 10) gives Amount 7, Total 10 and Percentage still 0.5.
    /// </summary>
    public void UpdateArgs(int amount, int total)
    {
        Amount = amount;
        Total = total;
    }

    public void UpdateArgs(int amount, int total, float percentage)
    {
        Amount = amount;
        Total = total;
        Percentage = percentage;
    }
}

public class BiomeEventArgs : EventArgs
{
    public BiomeID LastBiome { get; private set; }
    public BiomeID CurrentBiome { get; private set; }

    /// <summary>
    /// Arguments come current first, then last, which is the reverse of the property declaration
    /// order. Swapped arguments at a call site report the change backwards without any error.
    /// </summary>
    public BiomeEventArgs(BiomeID currentBiome, BiomeID lastBiome)
    {
        CurrentBiome = currentBiome;
        LastBiome = lastBiome;
    }

    public void UpdateArgs(BiomeID currentBiome, BiomeID lastBiome)
    {
        CurrentBiome = currentBiome;
        LastBiome = lastBiome;
    }
}

public class DamageEventArgs : EventArgs
{
    public float Amount { get; private set; }
    public int Side { get; private set; }

    /// <summary>
    /// The parameterless form zeroes both values, which UpdateEventArgs can fill later.
    /// </summary>
    public DamageEventArgs()
    {
        Amount = 0;
        Side = 0;
    }

    public DamageEventArgs(float amount, int side)
    {
        Amount = amount;
        Side = side;
    }

    public void UpdateEventArgs(float amount, int side)
    {
        Amount = amount;
        Side = side;
    }
}

public class DamageInfoEventArgs : EventArgs
{
    /// <summary>
    /// The setter is protected and UpdateArgs is virtual, so a derived type can change how the
    /// payload is stored or refreshed.
    /// </summary>
    public DamageInfo DamageInfo { get; protected set; }

    public DamageInfoEventArgs() { }

    public DamageInfoEventArgs(DamageInfo damageInfo)
    {
        this.DamageInfo = damageInfo;
    }

    public virtual void UpdateArgs(DamageInfo damageInfo)
    {
        this.DamageInfo = damageInfo;
    }

    public override string ToString()
    {
        // Formats the current payload's damage and type. A damage of 12 gives "DamageInfo - 12 "
        // followed by the damage type's string form.
        return string.Format("DamageInfo - {0} {1}", DamageInfo.Damage, DamageInfo.DamageType);
    }
}

public class DeathEventArgs : EventArgs
{
    public float DamageAmount { get; private set; }
    public int DamageSide { get; private set; }

    public DeathEventArgs()
    {
        DamageAmount = 0;
        DamageSide = 0;
    }

    public DeathEventArgs(float damageAmount, int damageSide)
    {
        DamageAmount = damageAmount;
        DamageSide = damageSide;
    }

    /// <summary>
    /// Named UpdateEventArgs, like the method in DamageEventArgs, not UpdateArgs as in the other
    /// types here.
    /// </summary>
    public void UpdateEventArgs(float damageAmount, int damageSide)
    {
        DamageAmount = damageAmount;
        DamageSide = damageSide;
    }
}

public class GroundedEventArgs : EventArgs
{
    public bool Grounded { get; private set; }

    public GroundedEventArgs(bool grounded)
    {
        Grounded = grounded;
    }

    public void UpdateArgs(bool grounded)
    {
        Grounded = grounded;
    }
}

public class HitEventArgs : EventArgs
{
    public Collider2D Collider { get; private set; }

    public HitEventArgs(Collider2D collider)
    {
        Collider = collider;
    }

    public void UpdateArgs(Collider2D collider)
    {
        Collider = collider;
    }
}

public class TreeGrowthEventArgs : EventArgs
{
    public int Growth { get; private set; }

    public TreeGrowthEventArgs(int growth)
    {
        Growth = growth;
    }

    public void UpdateArgs(int growth)
    {
        Growth = growth;
    }
}

public class WeaponHandleEventArgs : EventArgs
{
    public WeaponHandle WeaponHandle { get; private set; }

    public WeaponHandleEventArgs(WeaponHandle weaponHandle)
    {
        this.WeaponHandle = weaponHandle;
    }

    public void UpdateArgs(WeaponHandle weaponHandle)
    {
        this.WeaponHandle = weaponHandle;
    }
}

public class WeatherEventArgs : EventArgs
{
    public Weather CurrentWeather { get; private set; }
    public Weather LastWeather { get; private set; }

    /// <summary>
    /// Uses the same current-then-last argument order as BiomeEventArgs.
    /// </summary>
    public WeatherEventArgs(Weather currentWeather, Weather lastWeather)
    {
        CurrentWeather = currentWeather;
        LastWeather = lastWeather;
    }

    public void UpdateArgs(Weather currentWeather, Weather lastWeather)
    {
        CurrentWeather = currentWeather;
        LastWeather = lastWeather;
    }
}
