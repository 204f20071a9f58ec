/*
 * A grounded entity holding the Pecking key plays a peck and bleeds off its horizontal speed.
 */
using UnityEngine;

namespace EntityManager {
	public class PeckingController : EntityController, ICustomController {
		public override int FacingDirection { get { return 0; } }
		public override AnimationState AnimationState { get { return AnimationState.Peck; } }

		public bool WantsAction {
			get {
				return entity.Grounded && entity.Input.GetKey("Pecking");
			}
		}

		public bool CanStopOtherMovement { get { return false; } }

		public void Action() {}

		/// <summary>
		/// Each frame removes 3 × deltaTime of the current x speed, so 2 units/s at deltaTime 0.02
		/// drops by 0.12 to 1.88. The zero clamp stops a long frame from reversing the direction.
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
