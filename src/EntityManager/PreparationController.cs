/*
 * Preparation pose, wanted while the entity is grounded and the Preparation key is held; facing
 * follows digital horizontal input, and Action does nothing.
 */
using UnityEngine;

namespace EntityManager {
	public class PreparationController : EntityController, ICustomController {
		public override int FacingDirection { get { return entity.Input.HorizontalAxisDigital; } }
		public override AnimationState AnimationState { get { return AnimationState.Preparation; } }

		public bool WantsAction {
			get {
				return entity.Grounded && entity.Input.GetKey("Preparation");
			}
		}

		public bool CanStopOtherMovement { get { return false; } }

		public void Action() {}
	}
}
