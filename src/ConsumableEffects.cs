/*
 * Applies one ConsumableEffect to an entity according to its type, each after its own probability
 * roll.
 */
using UnityEngine;

public static class ConsumableEffects
{
    public static void Use(ConsumableEffect effect, EntityManager.Entity entity)
    {
        switch (effect.effectType)
        {
            case ConsumeEffectType.Heal:
                // Random.value lies in 0..1 inclusive, so probability 1 always applies, and 0.3
                // applies when the roll is at most 0.3.
                if (Random.value <= effect.probability)
                {
                    entity.EntityInfo.Heal(effect.value);
                }
            break;
            case ConsumeEffectType.IncreaseFood:
                if (Random.value <= effect.probability)
                {
                    entity.EntityInfo.AddFood(effect.value);
                }
            break;
            case ConsumeEffectType.IncreaseWater:
                if (Random.value <= effect.probability)
                {
                    entity.EntityInfo.AddWater(effect.value);
                }
            break;
            case ConsumeEffectType.StatusEffect:
                if (Random.value <= effect.probability)
                {
                    // For this type, value is cast to a StatusEffectID instead of being used as an
                    // amount.
                    entity.EntityInfo.AddStatusEffect((StatusEffectID)effect.value);
                }
            break;
            default:
                // Any other effect type does nothing here.
                return;
        }
    }
}
