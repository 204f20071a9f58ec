/*
 * Asks for control while the entity is grounded and the vertical input is exactly -1. While in
 * control it reports crouching, shows the Crouch animation and faces the raw horizontal input.
 * Pressing Jump while crouched starts a down passthrough, and holding Jump turns off passthrough
 * collisions.
 */
using UnityEngine;

namespace EntityManager
{
    public class CrouchController : EntityController, ICrouchController
    {
        public bool allowFreeMovement;

        public override bool WantsControl
        {
            get
            {
                // Only a digital value of exactly -1 counts, so partial stick input does not
                // crouch.
                if(entity.Grounded && entity.Input.VerticalAxisDigital == -1)
                {
                    return true;
                }
                return false;
            }
        }

        public override bool AllowFreeMovement
        {
            get
            {
                return allowFreeMovement;
            }
        }

        public override bool Crouching
        {
            get
            {
                return true;
            }
        }

        public override int FacingDirection
        {
            get
            {
                // Returns 0 when there is no horizontal input.
                return entity.Input.HorizontalAxisDigital;
            }
        }

        public bool WantsCrouch
        {
            get { return WantsControl; }
        }

        public void Crouch()
        {
            // Stops horizontal motion when the crouch starts.
            entity.SetVelocityX(0);
        }

        public override AnimationState AnimationState
        {
            get { return EntityManager.AnimationState.Crouch; }
        }

        public override bool ShouldDoPassthroughCollisions
        {
            get
            {
                // This getter has a side effect: each read during the press frame calls
                // ActivateDownPassthrough.
                if (entity.Input.GetKeyDown("Jump"))
                {
                    entity.ActivateDownPassthrough();
                }
                if (entity.Input.GetKey("Jump"))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
