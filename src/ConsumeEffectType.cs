/// <summary>
/// What one effect of a consumable does (ConsumableEffects.Use).
/// </summary>
public enum ConsumeEffectType
{
    Heal,
    IncreaseFood,
    IncreaseWater,
    StatusEffect
}
