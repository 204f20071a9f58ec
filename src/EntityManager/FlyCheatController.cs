/*
 * Free flight that ignores gravity and collisions, driven by the digital input axes. Each frame,
 * each axis is handled the same way. Drag first pulls the velocity toward zero without letting it
 * cross zero. Input then accelerates it, and the result is capped at maxSpeed when it crosses that
 * value from below. Finally the entity is translated by velocity times the frame time. Facing is
 * reported only when the horizontal axis is pushed past 0.3.
 */
using UnityEngine;

namespace EntityManager
{
	public class FlyCheatController : EntityController
	{
        public float acceleration;
        public float maxSpeed;
        public float drag;

        public override bool ShouldDoCollisions
        {
            get { return false; }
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

        public override void DoMove()
        {
            MoveInX();
            MoveInY();
        }

        /// <summary>
        /// Drag example: velocity 10, drag 2 and deltaTime 0.1 remove 2, leaving 8. Any overshoot
        /// past zero is set to zero.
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
            // Cap example: maxSpeed 5, velocity 4.8 and increase 0.5 give 5.3, which is set to 5.
            // A velocity already at 5 fails the second test, so the increase is simply added.
            float increase = entity.Input.HorizontalAxisDigital * acceleration * Time.deltaTime;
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
        /// Same steps as MoveInX, on the vertical axis.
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
            float increase = entity.Input.VerticalAxisDigital * acceleration * Time.deltaTime;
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
