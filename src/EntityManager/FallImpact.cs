/*
 * Turns a fall impact into a timed stagger. Impact stores the damage. WantsAction reports a
 * pending impact unless knockback is already playing. Action converts the damage into a control
 * window, which is long when the damage exceeds 20% of max HP and short otherwise. Example: with
 * MaxHp 100, damage 25 picks longDuration and damage 15 picks shortDuration. Control, and total
 * control, are held while the timer lies in the future.
 */
using UnityEngine;

namespace EntityManager
{
	public class FallImpact : EntityController, ICustomController
	{
        public float shortDuration;
        public float longDuration;
        private int impactDamage;
        private float timer;
        private bool isLong;

		public void Impact(int impactDamage)
		{
			this.impactDamage = impactDamage;
		}
		
        public override int FacingDirection
        {
            get { return 0; }
        }

        public bool WantsAction
        {
            get
            {
                if (impactDamage > 0)
                {
                    if (entity.AnimationState != AnimationState.Knockback && entity.AnimationState != AnimationState.KnockbackEnd)
                    {
                        return true;
                    }
                    // entity is being knocked back already
                    impactDamage = 0;
					return false;
                }
				return false;
            }
        }

        public void Action()
        {
            if (impactDamage > entity.EntityInfo.MaxHp*0.2f)
            {
                timer = Time.time + longDuration;
                isLong = true;
            }
            else
            {
                timer = Time.time + shortDuration;
                isLong = false;
            }
			impactDamage = 0;
        }

        public override bool WantsControl
        {
            get { return timer > Time.time; }
        }

        public override bool WantsTotalControl
        {
            get { return WantsControl; ; }
        }

        public bool CanStopOtherMovement
        {
            get { return true; }
        }

        public override AnimationState AnimationState
        {
            get { return isLong ? AnimationState.LongFallImpact : AnimationState.ShortFallImpact; }
        }
    }
}
