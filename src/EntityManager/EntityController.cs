/*
 * Base behaviour that an entity hands movement and state queries to. Init stores the owning entity
 * and returns the controller so calls can be chained. Every virtual member returns a neutral
 * default (gravity and collisions on, no control wanted, idle animation, facing 0) that subclasses
 * override one by one.
 */
using UnityEngine;
using EntityManager;

namespace EntityManager
{
	public abstract class EntityController : MonoBehaviour
	{
		protected Entity entity;
		public Entity Entity => entity;

		public virtual bool ShouldApplyGravity => true;
		/// <summary>
		/// Reads the stored entity, so Init must run before this is queried or it throws
		/// NullReferenceException.
		/// </summary>
		public virtual float CurrentGravity => entity.DefaultGravity;
		public virtual bool ShouldDoCollisions => true;
		public virtual bool ShouldDoPassthroughCollisions => true;
		public virtual AnimationState AnimationState => AnimationState.Idle;
		public virtual int FacingDirection => 0;

		public virtual EntityController Init(Entity entity)
		{
			this.entity = entity;
			return this;
		}

		public virtual void DoMove() { }

		public virtual bool WantsControl => false;
		public virtual bool WantsTotalControl => false;
		public virtual bool AllowFreeMovement => false;
		public virtual bool AllowRestritiveMovement => false;
		public virtual bool AllowStartConversation => true;

		public virtual void OnLoseControl(EntityController forController) { }
		public virtual bool AnimationExpires => false;
		// Return if can stop
		public virtual bool Stop()
		{
			return false;
		}
		public virtual void ForceStop() { }

		public virtual bool Grounded => false;
		public virtual bool Crouching => false;

		public virtual bool WantsInternalUpdate => false;
		public virtual bool CanHurt => true;
		public virtual bool CanHurtWeak => true;
		public virtual void InternalUpdate() { }
	}
}
