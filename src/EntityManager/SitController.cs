/*
 * Seats an entity on a chair. Sit records the chair, marks it used and moves the sprite to the
 * back sorting layer. Action then pins the entity to the chair's seat position, and losing control
 * releases the chair and restores the front layer.
 */
using UnityEngine;

namespace EntityManager {
	public class SitController : EntityController, ICustomController {
		public SpineBridge spineBridge;
		public string frontLayer;
		public string backLayer;

		private Chair currentChair;
		private SideDirection direction;
		private int frontLayerID;
		private int backLayerID;

		/// <summary>
		/// Layer names are turned into IDs once here, so changing the names later has no effect.
		/// </summary>
		private void Awake() {
			frontLayerID = SortingLayer.NameToID(frontLayer);
			backLayerID = SortingLayer.NameToID(backLayer);
		}

		public bool WantsAction {
			get {
				// Pressing left or right ends the wish to stay seated.
				if (currentChair != null && entity.Input.HorizontalAxisDigital == 0)
					return true;
				return false;
			}
		}

		public bool CanStopOtherMovement { get { return false; } }

		public bool IsSitting { get { return currentChair != null;} }

		public void Action() {
			transform.position = currentChair.SitPosition;
		}

		public void Sit(Chair chair, SideDirection direction) {
			currentChair = chair;
			this.direction = direction;
			currentChair.beingUsed = true;
			spineBridge.SetSortingLayer(backLayerID);
		}

		public override void OnLoseControl(EntityController forController) {
			// When control passes to a DialogueController, the entity keeps the chair and the back
			// layer.
			if (forController is DialogueController == false && currentChair) {
				currentChair.beingUsed = false;
				currentChair = null;
				spineBridge.SetSortingLayer(frontLayerID);
			}
		}

		public override bool ShouldApplyGravity { get { return false; } }
		public override bool AllowStartConversation { get { return false; } }
		public override int FacingDirection { get { return direction == SideDirection.Left ? -1 : 1; } }
		public override AnimationState AnimationState { get { return AnimationState.Sit; } }
	}
}
