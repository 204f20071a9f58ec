/*
 * Stand pose for a grounded entity holding the Stand key; facing follows horizontal input.
 */
using UnityEngine;

namespace EntityManager {
	public class StandController : EntityController, ICustomController {
		public override int FacingDirection { get { return entity.Input.HorizontalAxisDigital; } }
		public override AnimationState AnimationState { get { return AnimationState.Stand; } }

		public bool WantsAction {
			get {
				return entity.Grounded && entity.Input.GetKey("Stand");
			}
		}

		public bool CanStopOtherMovement { get { return false; } }

		public void Action() {}

		/// <summary>
		/// X speed shrinks by 3 × deltaTime of itself each frame and is clamped at zero, so a long
		/// frame cannot flip the direction; the entity then moves by the remaining speed.
		/// </summary>
		public override void DoMove() {
			var slowdown = 3f;

			if (entity.Velocity.x > 0) {
				entity.AddVelocity(-entity.Velocity.x * slowdown * Time.deltaTime, 0);
				if (entity.Velocity.x < 0)
					entity.SetVelocityX(0);
			} else if (entity.Velocity.x < 0) {
				entity.AddVelocity(-entity.Velocity.x * slowdown * Time.deltaTime, 0);
				if (entity.Velocity.x > 0)
					entity.SetVelocityX(0);
			}

			entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
		}
	}
}
