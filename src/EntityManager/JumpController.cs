/*
 * Performs a timed hop away from the faced side when the JumpMove key is pressed. Action captures
 * the direction, plays the sound, and sets two absolute deadlines. It then starts coroutines: one
 * sets the hop velocity after startDelay, the other spawns a particle after particleDelay. While
 * Time.time is before the duration deadline, the controller wants control and reports the Jump
 * animation. Once past stopTime, DoMove zeroes the X velocity every frame.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace EntityManager
{
    public class JumpController : EntityController, ICustomController
    {
        public Vector2 distance;

        public float startDelay;
        public float duration;
        public float stopTime;

        public SFX sound;

        public Particle particle;
        public float particleDelay;
        public bool particleInverted;

        float timer;
        float stopTimer;
        int direction;

        public override int FacingDirection
        {
            get
            {
                return 0;
            }
        }

        public bool WantsAction
        {
            get
            {
                if (entity.Input.GetKeyDown("JumpMove"))
                {
                    return true;
                }
                return false;
            }
        }

        public void Action()
        {
            // The direction is captured now, so a turn during startDelay does not change the side
            // of the hop.
            direction = entity.LastFacedDirection;

            if (sound)
            {
                AudioManager.Instance.SpawnAndPlay(sound, entity.transform, false);
            }

            // timer and stopTimer hold absolute times. WantsControl and AnimationState compare
            // against timer, and DoMove compares against stopTimer.
            timer = Time.time + duration;
            stopTimer = Time.time + stopTime;

            if (particle)
            {
                StartCoroutine(PlayParticle(particleDelay));
            }

            StartCoroutine(DoAction());
        }

        IEnumerator DoAction()
        {
            yield return new WaitForSeconds(startDelay);
            // The -1 sends the hop opposite the faced direction. For example, facing right (1)
            // with distance.x 4 gives an X velocity of -4.
            entity.Velocity = new Vector2(direction * -1 * distance.x, distance.y);
        }

        IEnumerator PlayParticle(float delay)
        {
            yield return new WaitForSeconds(delay);
            Particle p = ParticleManager.Instance.Spawn(particle, transform.position);
            // This reads LastFacedDirection at spawn time, not the captured direction. A rotation
            // of (180,0,180) equals a 180° turn about Y, which mirrors the particle horizontally.
            // particleInverted swaps which facing receives the mirror.
            if(entity.LastFacedDirection < 0)
            {
                if (particleInverted)
                { 
                    p.transform.eulerAngles = Vector3.zero;
                }
                else
                {
                    p.transform.eulerAngles = new Vector3(180, 0, 180);
                }
            }
            else
            {
                if (particleInverted)
                {
                    p.transform.eulerAngles = new Vector3(180, 0, 180);
                }
                else
                {
                    p.transform.eulerAngles = Vector3.zero;
                }
            }
            p.Play();
        }

        public override AnimationState AnimationState
        {
            get
            {
                if (Time.time > timer)
                {
                    return AnimationState.Idle;
                }
                return AnimationState.Jump;
            }
        }

        public override void DoMove()
        {
            // After stopTime, horizontal travel ends even though control lasts until the duration
            // deadline.
            if (Time.time > stopTimer)
            {
                entity.SetVelocityX(0);
            }

            MoveInX();
            MoveInY();
        }

        protected virtual void MoveInX()
        {
            // With a fixed drag of 2, each frame loses 2*deltaTime of its speed, about 3.3% at 60
            // fps. A result that crosses zero is snapped to 0.
            float drag = 2f;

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

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }

        protected virtual void MoveInY()
        {
            // The vertical position changes only by the current Y velocity; this method alters no
            // velocity itself.
            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }

        public override bool WantsControl
        {
            get
            {
                return Time.time < timer;
            }
        }

        /// <summary>
        /// Clearing X stops the hop's sideways speed from carrying over into the controller that
        /// takes over.
        /// </summary>
        public override void OnLoseControl(EntityController forController)
        {
            entity.SetVelocityX(0);
        }

        public bool CanStopOtherMovement
        {
            get
            {
                return true;
            }
        }
    }
}
