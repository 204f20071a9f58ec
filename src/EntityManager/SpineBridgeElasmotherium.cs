/*
 * Drives the Elasmotherium's Spine skeleton on three tracks: track 0 for random tail flicks from a
 * coroutine, track 1 for movement chosen on entity state changes, and track 2 for overlay clips
 * and the damage flash. Start calls base.Start before subscribing handlers and starting the tail
 * coroutine. Animation events play footstep sounds, with a camera shake scaled by distance to the
 * player, and a kick dirt sound. Death stops the tail coroutine and clears track 0, so only the
 * death clip and the flash remain.
 */
using Spine;
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class SpineBridgeElasmotherium : SpineQuadruped, IVisibleRefresh
    {
        /// <summary>
        /// RunAttack picks "run2" over "run" in the Run state.
        /// </summary>
        public ElasmotheriumAI ai;
        public MobAttackController attackController;

        /// <summary>
        /// Played on footstep events only within 50 units of the player.
        /// </summary>
        public SFX footstep;

        [Tooltip("If Checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.")]
        public bool skidWalking = false;

        public SFX kickDirt;

        protected override void Start()
        {
            base.Start();

            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Death;
            skeleton.state.Event += OnEvent;
            entity.RegisterVisibleRefresh(this);

            StartCoroutine(MoveTail());
        }

        /// <summary>
        /// Plays on track 2, the track RemoveAnimation and IsExecutingAnimation use, over the
        /// movement on track 1. Returns the busy time: clip length plus 0.05 s, minus 0.25 s.
        /// </summary>
        public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1)
        {
            TrackEntry currentAnimationTrack = skeleton.state.SetAnimation(2, animName, loop);

            if (time < 0 && !loop)
            {
                float duration = currentAnimationTrack.animation.duration + 0.05f;
                skeleton.state.AddEmptyAnimation(2, 0.001f, duration);
                return duration - 0.25f;
            }
            else if (time == 0 || (loop == true && time < 0))
                return 100000f;
            else
            {
                // A positive time queues the clear after that many seconds, whether or not the
                // clip loops. Time 0, or a loop with no time, queues nothing and returns 100000,
                // leaving the clip until RemoveAnimation.
                skeleton.state.AddEmptyAnimation(2, 0.001f, time);
                return time;
            }
        }

        public override void RemoveAnimation()
        {
            skeleton.state.SetEmptyAnimation(2, 0.2f);
        }

        public override bool IsExecutingAnimation()
        {
            return skeleton.state.GetCurrent(2) != null;
        }

        private void OnEvent(TrackEntry trackEntry, global::Spine.Event e)
        {
            // Measured for every event, so GameManager.Instance.player must exist while events
            // fire.
            float distance = Vector3.Distance(transform.position, GameManager.Instance.player.transform.position);

            // A footstep more than 50 units away fails this test and also fails the name test
            // below, so it is silent. At 30 units, for example, the shake receives 30.
            if (distance <= 50 && e.Data.Name.Equals("footstep", System.StringComparison.OrdinalIgnoreCase))
            {
                GameManager.Instance.CamTrack.ShakeBigFootstep(distance);
                AudioManager.Instance.SpawnAndPlay(footstep, transform);
            }
            else if (e.Data.Name.Equals("Kick Dirt", System.StringComparison.OrdinalIgnoreCase) && kickDirt)
            {
                // Kick Dirt has no distance limit.
                AudioManager.Instance.SpawnAndPlay(kickDirt, transform);
            }
        }

        private IEnumerator MoveTail()
        {
            while (true)
            {
                // Waits 2 to 5 s between flicks.
                yield return new WaitForSeconds(Random.Range(2.0f, 5.0f));
                // The int overload of Range excludes 2, so "tail" and "tail2" each have a one in
                // two chance.
                skeleton.state.SetAnimation(0, Random.Range(0, 2) == 0 ? "tail" : "tail2", false);
            }
        }

        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            skeleton.state.SetAnimation(2, "hit bright", false);
        }

        protected void Death(object sender, DamageInfoEventArgs args)
        {
            // Stops MoveTail along with any other coroutine on this component, so no tail flick
            // can start after death. Track 0 is then emptied with no mix.
            StopAllCoroutines();
            skeleton.state.SetEmptyAnimation(0, 0.0f);
            skeleton.state.SetAnimation(1, "death", false);
            skeleton.state.SetAnimation(2, "hit bright", false);
        }

        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            switch (args.State)
            {
                case AnimationState.Idle:
                    {
                        // Walk to Idle switches at once. From Fall or Sleep, a landing or wake-up
                        // clip plays first. For any other previous state, the loop is queued
                        // behind the clip already on track 1, such as a skid or an attack.
                        if (args.PreviousState == AnimationState.Walk)
                        {
                            skeleton.state.SetAnimation(1, "idle", true);
                        }
                        else
                        {
                            if (args.PreviousState == AnimationState.Fall)
                                skeleton.state.SetAnimation(1, "idle falling end", false);
                            else if (args.PreviousState == AnimationState.Sleep)
                                skeleton.state.SetAnimation(1, "sleep up", false);

                            skeleton.state.AddAnimation(1, "idle", true, 0);
                        }
                    }
                    break;

                case AnimationState.Walk:
                    {
                        if (args.PreviousState == AnimationState.Fall)
                        {
                            skeleton.state.SetAnimation(1, "idle falling end", false);
                            skeleton.state.AddAnimation(1, "walk", true, 0);
                        }
                        else if (args.PreviousState == AnimationState.Run)
                        {
                            // Slowing from Run plays a skid before the walk loop.
                            skeleton.state.SetAnimation(1, "skid", false);
                            skeleton.state.AddAnimation(1, "walk", true, 0);
                        }
                        else
                            skeleton.state.SetAnimation(1, "walk", true);
                    }
                    break;

                case AnimationState.Run:
                    if (args.PreviousState == AnimationState.Fall)
                    {
                        skeleton.state.SetAnimation(1, "running falling end", false);
                        // ai.RunAttack is read only on entering Run, so a later change takes
                        // effect on the next Run.
                        skeleton.state.AddAnimation(1, ai.RunAttack ? "run2" : "run", true, 0);
                    }
                    else
                        skeleton.state.SetAnimation(1, ai.RunAttack ? "run2" : "run", true);

                    break;

                case AnimationState.Slide:
                    {
                        // With skidWalking set, skid plays from any previous state, Fall included,
                        // so "falling skid" is chosen only when it is off. If neither branch
                        // matches, track 1 keeps its current clip.
                        if (skidWalking || args.PreviousState == AnimationState.Run)
                            skeleton.state.SetAnimation(1, "skid", false);
                        else if (args.PreviousState == AnimationState.Fall)
                            skeleton.state.SetAnimation(1, "falling skid", false);
                    }
                    break;

                case AnimationState.Jump:
                    if (args.PreviousState == AnimationState.Run)
                        skeleton.state.SetAnimation(1, "running jump", false);
                    else
                        skeleton.state.SetAnimation(1, "idle jump", false);
                    break;

                case AnimationState.Airborne:
                    if (args.PreviousState == AnimationState.Jump)
                    {
                        skeleton.state.AddAnimation(1, "airborne", false, 0);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(1, "airborne", false);
                    }
                    break;

                case AnimationState.Fall:
                    if (args.PreviousState == AnimationState.Airborne)
                        skeleton.state.AddAnimation(1, "falling start", false, 0);
                    // "falling" is always queued: after "falling start" when coming from Airborne,
                    // otherwise after the current clip.
                    skeleton.state.AddAnimation(1, "falling", true, 0);
                    break;

                case AnimationState.Preparation:
                    skeleton.state.SetAnimation(1, "kick dirt", false);
                    break;

                case AnimationState.Hurt:
                    skeleton.state.SetAnimation(1, "hit", false);
                    break;

                case AnimationState.Sleep:
                    // "sleep down" plays once, then "sleep" loops; leaving to Idle plays "sleep
                    // up" first.
                    skeleton.state.SetAnimation(1, "sleep down", false);
                    skeleton.state.AddAnimation(1, "sleep", true, 0);
                    break;

                case AnimationState.Graze:
                    skeleton.state.SetAnimation(1, "grazing", false);
                    break;

                case AnimationState.Attack:
                    // The clip name comes from the attack controller, so CurrentMobAttack must be
                    // set before the entity enters Attack.
                    skeleton.state.SetAnimation(1, attackController.CurrentMobAttack.animationName, false);
                    break;
            }
        }
    }
}
