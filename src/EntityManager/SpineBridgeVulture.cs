/*
 * Drives a vulture's Spine skeleton from its entity's events. Animation-state changes pick body
 * clips on track 0, while damage and death layer a hit flash on track 1. Attack clips play on
 * track 1 through PlayAnimation, which also reports how long the caller should wait. Refresh
 * mirrors the skeleton to the facing direction. Idle and flight run coroutines that keep queueing
 * clips until the next state change stops them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    public class SpineBridgeVulture : SpineBridge, IVisibleRefresh
    {
        /// <summary>
        /// Supplies the clip name for the Attack state, so it must be assigned before that state
        /// arrives.
        /// </summary>
        public MobAttackController attackController;
        private void Start()
        {
            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Death;

            entity.RegisterVisibleRefresh(this);
        }

        public void Refresh()
        {
            // invertedDirection swaps which sign of LastFacedDirection flips the skeleton.
            // Normally facing below zero flips it; when inverted, facing above zero does. A
            // direction of 0 never flips.
            if ((entity.invertedDirection) ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0)
                skeleton.skeleton.FlipX = true;
            else
                skeleton.skeleton.FlipX = false;
        }

        /// <summary>
        /// A negative time on a non-looping clip queues an empty clip 0.05 s after the clip ends
        /// and returns 0.25 s less. For example, a 0.8 s clip is cleared at 0.85 s and the method
        /// returns 0.6. A time of 0, or a loop with negative time, queues nothing and returns
        /// 100000. Any other time, loops included, is cleared after time and returned as is.
        /// </summary>
        public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f)
        {
            Spine.TrackEntry attackAnimTrack = skeleton.state.SetAnimation(1, animName, loop);

            if (time < 0 && !loop)
            {
                float attackTime = attackAnimTrack.animation.duration + 0.05f;
                // The empty clip mixes out over 0.001 s and empties track 1, which lets
                // IsExecutingAnimation fall back to false.
                skeleton.state.AddEmptyAnimation(1, 0.001f, attackTime);

                return attackTime - 0.25f;
            }
            else if (time == 0 || (loop && time < 0))
                return 100000;
            else
            {
                skeleton.state.AddEmptyAnimation(1, 0.001f, time);
                return time;
            }
        }

        public override void RemoveAnimation()
        {
            skeleton.state.SetEmptyAnimation(1, 0.2f);
        }

        public override bool IsExecutingAnimation()
        {
            // True while track 1 holds any entry, including a queued empty one that Spine has not
            // yet cleared.
            return skeleton.state.GetCurrent(1) != null ;
        }

        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            // A one-shot flash over the body track; it replaces any attack clip on track 1.
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        protected void Death(object sender, DamageInfoEventArgs args)
        {
            skeleton.state.SetAnimation(0, "death", false);
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        /// <summary>
        /// Random.Range(4, 6) is the int overload, so the wait is 4 or 5 s. With 60% chance idle2
        /// plays once, and looping idle is queued 4 s later.
        /// </summary>
        IEnumerator Idle()
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(4, 6));
                if (UnityEngine.Random.value < 0.6f)
                {
                    skeleton.state.AddAnimation(0, "idle2", false, 0f);
                    yield return new WaitForSeconds(4f);
                    skeleton.state.AddAnimation(0, "idle", true, 0f);
                }
            }
        }

        /// <summary>
        /// Restarts a flap and then loops idle fly. The next flap comes after 3–6 s when horizontal
        /// speed exceeds 5, otherwise after 1 s.
        /// </summary>
        IEnumerator Fly()
        {
            while (true)
            {
                skeleton.state.SetAnimation(0, "flapping wings", false);
                skeleton.state.AddAnimation(0, "idle fly", true, 0f);
                if (Mathf.Abs(entity.Velocity.x) > 5f)
                    yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 6f));
                else
                    yield return new WaitForSeconds(1f);
            }
        }

        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            // Ends the Idle or Fly loop of the previous state so it stops queueing clips over the
            // new one. Idle and Fly restart their own below.
            StopAllCoroutines();
            switch (args.State)
            {
                case AnimationState.Idle:
                    {
                        // After walking, idle cuts in at once; after a fall the landing plays and
                        // idle is queued behind it; otherwise idle waits for the
                        // current clip.
                        if (args.PreviousState == AnimationState.Walk)
                            skeleton.state.SetAnimation(0, "idle", true);
                        else if (args.PreviousState == AnimationState.Fall)
                        {
                            skeleton.state.SetAnimation(0, "falling end", false);
                            skeleton.state.AddAnimation(0, "idle", true, 0f);
                        }
                        else
                            skeleton.state.AddAnimation(0, "idle", true, 0f);

                        StartCoroutine(Idle());

                        break;
                    }

                case AnimationState.Slide:
                    {
                        skeleton.state.SetAnimation(0, "flapping wings2", true);

                        break;
                    }

                case AnimationState.Walk:
                    {
                        // Coming out of flight, one flap plays before the walk loop.
                        if (args.PreviousState == AnimationState.Fly || args.PreviousState == AnimationState.FlyUp)
                        {
                            skeleton.state.SetAnimation(0, "flapping wings2", false);
                            skeleton.state.AddAnimation(0, "walk", true, 0f);
                        }
                        else
                            skeleton.state.SetAnimation(0, "walk", true);

                        break;
                    }

                case AnimationState.Fall:
                    {
                        // Queued, so falling starts only after the current clip ends.
                        skeleton.state.AddAnimation(0, "falling", true, 0f);

                        break;
                    }

                case AnimationState.FallEnd:
                    {
                        // After death the landing waits for the death clip; otherwise it cuts in
                        // at once.
                        if (args.PreviousState == AnimationState.Death)
                            skeleton.state.AddAnimation(0, "falling end", false, 0f);
                        else
                            skeleton.state.SetAnimation(0, "falling end", false);

                        break;
                    }

                case AnimationState.Hurt:
                    {
                        if (entity.Grounded)
                            skeleton.state.SetAnimation(0, "hit", false);
                        else
                            skeleton.state.SetAnimation(0, "fly hit", false);

                        break;
                    }

                case AnimationState.Fly:
                    {
                        StartCoroutine(Fly());

                        break;
                    }

                case AnimationState.FlyUp:
                    {
                        // After an attack the flap waits for the attack clip to finish.
                        if (args.PreviousState == AnimationState.Attack)
                            skeleton.state.AddAnimation(0, "flapping wings2", true, 0f);
                        else
                            skeleton.state.SetAnimation(0, "flapping wings2", true);

                        break;
                    }

                case AnimationState.Attack:
                    {
                        // Uses the controller's current attack clip, played once.
                        skeleton.state.SetAnimation(0, attackController.CurrentMobAttack.animationName, false);

                        break;
                    }

                case AnimationState.Peck:
                    {
                        skeleton.state.SetAnimation(0, "pecking ground", false);

                        break;
                    }
            }
        }
    }
}
