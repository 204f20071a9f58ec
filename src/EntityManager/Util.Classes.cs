/*
 * Plain data types shared by the entity code: arguments for animation change events, plus
 * serializable armor and weapon slots.
 */
using System;
using UnityEngine;

namespace EntityManager
{
    public class AnimationEventArgs : EventArgs
    {
        public AnimationState State { get; protected set; }
        public AnimationState PreviousState { get; protected set; }

        public AnimationEventArgs(AnimationState state, AnimationState previousState)
        {
            State = state;
            PreviousState = previousState;
        }
        /// <summary>
        /// Overwrites both states in place, so one instance can be reused for later events.
        /// </summary>
        public virtual void UpdateAnimationEventArgs(AnimationState state, AnimationState previousState)
        {
            State = state;
            PreviousState = previousState;
        }
    }

	/// <summary>
	/// Serializable, so Unity can show and save these slots on components.
	/// </summary>
	[System.Serializable]
	public class ArmorSet
	{
		public Armor headEquip;
		public Armor backEquip;
		public Armor chestEquip;
		public Armor pantsEquip;
	}

	[System.Serializable]
	public class WeaponSet
	{
		public Weapon weapon;
		public Ammo ammo;
	}
}
