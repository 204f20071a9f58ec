/*
 * Input-driven flight without gravity, with the same per-axis steps as the cheat flier: drag
 * toward zero, acceleration capped at maxSpeed when crossing it from below, then translation.
 * Acceleration differs per entity, drawn once in Init from accelerationRange, and input can be
 * analogue or digital. As an air controller it reports a wanted jump while vertical input is up,
 * but Jump does nothing and JumpButtonHeld stays false. Animation is FlapWings when that flag is
 * set, FlyUp below 3 units of horizontal speed, and Fly otherwise.
 */
using UnityEngine;

namespace EntityManager
{
	public class FlyController : EntityController, IAirController
    {
        /// <summary>
        /// Private and set only in Init, so movement stays zero until Init has run.
        /// </summary>
        float acceleration;
        public Vector2 accelerationRange;
        public float maxSpeed;
        public float drag;
        public bool useAnalogueInput;

        [HideInInspector]
        public bool flapWings;

        public bool JumpButtonHeld
        {
            get { return false;}
            set {}
        }

        public override AnimationState AnimationState
        {
            get
            {
                if (flapWings)
                {
                    return AnimationState.FlapWings;
                }
                else if (Mathf.Abs(entity.Velocity.x) < 3f)
                {
                    return AnimationState.FlyUp;
                }
                return AnimationState.Fly;
            }
        }

        public override int FacingDirection
        {
            get
            {
				if (Mathf.Abs(entity.Input.HorizontalAxis) > .3f)
					return entity.Input.HorizontalAxisDigital;
				return 0;
            }
        }

        public bool WantsJump
        {
            get { return entity.Input.VerticalAxisDigital > 0; }
        }

        public override EntityController Init(Entity entity)
        {
            // Example: a range of (4, 6) gives a fixed value such as 5.2 for this entity's
            // lifetime.
            acceleration = Random.Range(accelerationRange.x, accelerationRange.y);
            return base.Init(entity);
        }

        public void Jump()
        {
            
        }

        public override void DoMove()
        {
            MoveInX();
            MoveInY();
        }

        /// <summary>
        /// Drag example: velocity −6, drag 1 and deltaTime 0.5 add 3, giving −3. A result that
        /// crosses zero is clamped to zero.
        /// </summary>
        protected virtual void MoveInX()
        {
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
            // Analogue input scales the acceleration by stick deflection. Example: axis 0.5,
            // acceleration 20 and deltaTime 0.02 give an increase of 0.2.
            float increase = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) * acceleration * Time.deltaTime;
            // The cap applies only when this step crosses maxSpeed from below. A velocity already
            // at or beyond it takes the increase unchanged.
            if (entity.Velocity.x + increase > maxSpeed 
                && entity.Velocity.x < maxSpeed)
            {
                entity.SetVelocityX(maxSpeed);
            }
            else if (entity.Velocity.x + increase < -maxSpeed 
                && entity.Velocity.x > -maxSpeed)
            {
                entity.SetVelocityX(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(increase, 0);
            }
            entity.Translate(entity.Velocity.x * Time.deltaTime, 0);
        }

        /// <summary>
        /// Mirrors MoveInX on the vertical axis, using the vertical input.
        /// </summary>
        protected virtual void MoveInY()
        {
            if (entity.Velocity.y > 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y < 0)
                {
                    entity.SetVelocityY(0);
                }
            }
            else if (entity.Velocity.y < 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y > 0)
                {
                    entity.SetVelocityY(0);
                }
            }
            float increase = (useAnalogueInput ? entity.Input.VerticalAxis : entity.Input.VerticalAxisDigital) * acceleration * Time.deltaTime;
            if (entity.Velocity.y + increase > maxSpeed 
                && entity.Velocity.y < maxSpeed)
            {
                entity.SetVelocityY(maxSpeed);
            }
            else if (entity.Velocity.y + increase < -maxSpeed 
                && entity.Velocity.y > -maxSpeed)
            {
                entity.SetVelocityY(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(0, increase);
            }
            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }

        public override bool ShouldApplyGravity
        {
            get { return false; }
        }
    }
}
