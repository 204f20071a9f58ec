/*
 * value is an amount for heal, food and water effects, and a StatusEffectID for status effects.
 */
using UnityEngine;

[System.Serializable]
public struct ConsumableEffect
{
	public ConsumeEffectType effectType;
	public int value;
	public float probability;

	public ConsumableEffect(ConsumeEffectType effectType, int value, float probability)
	{
		this.effectType = effectType;
		this.value = value;
		this.probability = probability;
	}
}
