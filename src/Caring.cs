/*
 * Serializable bundle of an offset, a tool, a direction, an animation, a time and a probability,
 * filled by the constructor. [Range] limits probability to 0..1 only in the inspector, not when
 * the constructor is called.
 */
using UnityEngine;

[System.Serializable]
public struct Caring
{
	public Vector2 offset;
	public CaringTool tool;
	public SideDirection direction;
	public EntityManager.AnimationState animation;
	public float time;
	[Range(0, 1)]
	public float probability;

	public Caring(Vector2 offset, CaringTool tool, SideDirection direction, EntityManager.AnimationState animation, float time, float probability)
	{
		this.offset = offset;
		this.tool = tool;
		this.direction = direction;
		this.animation = animation;
		this.time = time;
		this.probability = probability;
	}

	public enum CaringTool
	{
		None,
		Hoe,
		WateringCan
	}
}
