/*
 * Drives a swooping lunge toward the AI's current target. Action records which side the target is
 * on, resets the timer and zeroes velocity, then hands off to the base attack. After that, DoMove
 * runs each frame: it steers X and Y separately according to the elapsed timer, then advances the
 * timer. On each axis the velocity first loses a share to drag, then gains thrust capped at
 * maxSpeed, and finally the entity is translated by it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EntityManager
{
    public class HawkAttackController : MobAttackController
    {
        public float drag;
        public float acceleration;
        public float maxSpeed;

        int facingDirection;

        float timer;

        float minY;
        float maxY;

        Vector2 distance;

        public override void Action()
        {
            // Facing is fixed once per attack: -1 when the target is to the left, otherwise 1. The
            // lunge therefore does not turn while it is in flight.
            facingDirection = ai.Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;
            distance.y = entity.TargetablePosition.y - ai.Target.TargetablePosition.y;
            distance.x = Mathf.Abs(entity.TargetablePosition.x - ai.Target.TargetablePosition.x);

            // These bound the vertical thrust factor that MoveInY blends across during the second
            // after the 0.3 s windup.
            minY = -0.65f;
            maxY = 0.6f;

            timer = 0;

            // Starting from rest keeps earlier momentum from carrying into the lunge.
            entity.Velocity = new Vector2(0, 0);
            base.Action();
        }

        public override int FacingDirection
        {
            get
            {
                return facingDirection;
            }
        }

        public override void DoMove()
        {
            MoveInX();
            MoveInY();
            timer += Time.deltaTime;
        }

        protected virtual void MoveInX()
        {
            // Thrust depends on the timer. During the first 0.3 s the hawk pulls back at 0.2 of
            // facing. From 0.3 to 1.3 s it pushes forward at 0.75 if the target moves faster than
            // 2 units/s in the facing direction, otherwise at 0.5. After 1.3 s there is no thrust
            // and only drag acts.
            float d = facingDirection;

            if(timer < 0.3f)
            {
                d = -d * 0.2f;
            }
            else if(timer > 1.3f)
            {
                d = 0;
            }
            else
            if(ai.Target.Velocity.x < -2 && facingDirection < 0 ||
                ai.Target.Velocity.x > 2 && facingDirection > 0)
            {
                d *= 0.75f;
            }
            else
            {
                d *= 0.5f;
            }

            // Drag removes a drag*deltaTime share of the speed. If that share exceeds 1, the
            // velocity would flip sign, so it is snapped to 0 instead.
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

            float v = d * acceleration * Time.deltaTime;

            // The cap applies only when crossing maxSpeed from below. For example, with maxSpeed
            // 5, velocity 4.8 and v 0.5, the velocity is set to 5. A velocity already at or above
            // 5 takes the else branch.
            if(entity.Velocity.x + v > maxSpeed && entity.Velocity.x < maxSpeed)
            {
                entity.SetVelocityX(maxSpeed);
            }
            else if (entity.Velocity.x + v < -maxSpeed && entity.Velocity.x > -maxSpeed)
            {
                entity.SetVelocityX(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(v, 0);
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }

        protected virtual void MoveInY()
        {
            float t;
            // During the windup, t is 0.3. After it, t blends from -0.65 at 0.3 s to 0.6 at 1.3 s
            // and then holds. For example, at timer 0.8 the blend is 0.5, which gives -0.025.
            if (timer < 0.3f)
            {
                t = 0.3f;
            }
            else
            {
                t = Mathf.Lerp(minY, maxY, Mathf.Clamp(timer - 0.3f, 0, 1));
            }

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

            float v = t * acceleration * Time.deltaTime;

            if (entity.Velocity.y + v > maxSpeed && entity.Velocity.y < maxSpeed)
            {
                entity.SetVelocityY(maxSpeed);
            }
            else if (entity.Velocity.y + v < -maxSpeed && entity.Velocity.y > -maxSpeed)
            {
                entity.SetVelocityY(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(0, v);
            }

            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }
    }
}
