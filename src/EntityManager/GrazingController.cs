/*
 * A custom controller that takes over while the entity is grounded and the "Grazing" key is held.
 * It reports the Graze animation and bleeds off horizontal speed with a fixed drag of 3. It adds
 * no acceleration, so speed only decays. Action does nothing, and it does not claim the right to
 * stop other movement.
 */
using UnityEngine;

namespace EntityManager
{
	public class GrazingController : EntityController, ICustomController
	{
        public override int FacingDirection
        {
            get { return 0; }
        }

        public bool WantsAction
        {
            get
            {
                return entity.Grounded && entity.Input.GetKey("Grazing");
            }
        }

        public void Action()
        {
            
        }
        
        public override AnimationState AnimationState
        {
            get { return AnimationState.Graze; }
        }

        public override void DoMove()
        {
            // Example: velocity 4 with deltaTime 0.1 loses 1.2, leaving 2.8. A step past zero is
            // clamped to zero.
            float drag = 3;
            if (entity.Velocity.x > 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x < 0)
                {
                    entity.SetVelocityX(0);
                }
            }
            else if (entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x > 0)
                {
                    entity.SetVelocityX(0);
                }
            }
            entity.Translate(entity.Velocity.x * Time.deltaTime, 0);
        }

        public bool CanStopOtherMovement
        {
            get { return false; }
        }
    }
}
