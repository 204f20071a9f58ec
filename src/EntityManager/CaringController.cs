/*
 * Takes control for a set time after the Caring key triggers Action, using the HumanAI caring
 * settings for duration, facing and animation.
 */
using UnityEngine;


namespace EntityManager
{
    public class CaringController : EntityController, ICustomController
    {
        HumanAI humanAI;
        private float time;
        public override EntityController Init(Entity entity)
        {
            // The entity's input must be a HumanAI. Otherwise humanAI is null and Action,
            // FacingDirection and AnimationState throw when they dereference it.
            humanAI = entity.Input as HumanAI;
            return base.Init(entity);
        }
        public bool WantsAction
        {
            get
            {
                if (entity.Input.GetKey("Caring"))
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanStopOtherMovement
        {
            get
            {
                return true;
            }
        }

        public void Action()
        {
            // Sets a deadline. With caring.time 2 at Time.time 10, WantsControl stays true until
            // 12.
            time = Time.time + humanAI.caring.time;
        }
        public override bool WantsControl
        {
            get
            {
                return time > Time.time;
            }
        }

        public override int FacingDirection
        {
            get
            {
                // Every direction other than Left faces right (1).
                if(humanAI.caring.direction != SideDirection.Left)
                {
                    return 1;
                } else
                {
                    return -1;
                }
            }
        }

        public override AnimationState AnimationState
        {
            get { return humanAI.caring.animation; }
        }
    }
}
