using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    // The bridge must extend SpineBridge and implement custom animations
    public class SpineBridgeHawk : SpineBridge, IVisibleRefresh
    {
        /// <summary>
        /// Handlers are attached here and never detached, so each subscription lives as long as the
        /// entity that raises these events.
        /// </summary>
        private void Start()
        {
            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Death;
            entity.RegisterVisibleRefresh(this);
        }

        /// <summary>
        /// Checks the flip direction and changes the scaling aspect accordingly
        /// </summary>
        public void Refresh()
        {
            // With invertedDirection the art faces the other way, so a positive facing flips
            // instead of a negative one; a facing of exactly zero never flips.
            if ((entity.invertedDirection) ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0)
            {
                skeleton.skeleton.FlipX = true;
                return;
            }

            skeleton.skeleton.FlipX = false;
        }
        
        /// <summary>
        /// Plays an animation that is executed on top of the main animation track (main animation track = 0). The animation is played on track 1.
        /// Note that this method needs to return the ATTACK DURATION (if attackDuration > 0) because no animation is set as an attack animation.
        /// Therefore the return value is of the highest importance for this method. Otherwise the entity could potentially attack right after each
        /// other and that would look weird.
        /// </summary>
        /// <param name="animName">The animation to be triggered.</param>
        /// <param name="hideMainHand">Whether to hide the main hand item. This should be false for animations that involve weapon animations and it should be true for things like attack smash (weapon gets handled by UI then)</param>
        /// <param name="loop">Whether to loop the animation</param>
        /// <param name="time">The animation duration. This must be higher than 0 when loop is set to true</param>
        /// <returns></returns>
        public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f)
        {
            // Track 1 layers over the body animation on track 0, so the overlay plays without
            // interrupting movement.
            var trackEntry = skeleton.state.SetAnimation(1, animName, loop);

            if (time >= 0f || loop)
            {
                // A zero time or an untimed loop never queues an empty animation, so 100000 stands
                // in as a wait long enough that the caller does not start another attack.
                if (time == 0f || (loop && time < 0f)) return 100000f;
                // The empty animation is queued with a delay of time, so the overlay clears itself
                // after that many seconds with a near-instant 0.001 mix.
                skeleton.state.AddEmptyAnimation(1, 0.001f, time);
                return time;
            }

            // The clip is held 0.05 seconds past its length before clearing, and the caller is
            // told 0.25 seconds less, so for a 1.0 second clip the track clears at 1.05 and 0.8 is
            // returned.
            var duration = trackEntry.animation.duration + 0.05f;
            skeleton.state.AddEmptyAnimation(1, 0.001f, duration);
            return duration - 0.25f;
        }

        /// <summary>
        /// Removes the animation modifier currently placed on track 1.
        /// </summary>
        public override void RemoveAnimation()
        {
            skeleton.state.SetEmptyAnimation(1, 0.2f);
        }
        
        /// <summary>
        /// Returns true if there currently is an animation modifier placed on track 1.
        /// </summary>
        /// <returns></returns>
        public override bool IsExecutingAnimation()
        {
            return skeleton.state.GetCurrent(1) != null;
        }
        
        /// <summary>
        /// This function will always play the damage animation on top of the current animation
        /// </summary>
        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            // Track 1 is shared with PlayAnimation, so a hit flash replaces any overlay running
            // there along with its queued clear.
            skeleton.state.SetAnimation(1, "hit bright", false);
        }
        
        /// <summary>
        /// This function will always play the death animation on top of the current animation
        /// </summary>
        protected void Death(object sender, DamageInfoEventArgs args)
        {
            // Stops the Fly loop so it cannot set track 0 again after the death animation.
            StopAllCoroutines();
            skeleton.state.SetAnimation(0, "death", false);
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        IEnumerator Fly()
        {
            while (true)
            {
                // Each pass restarts one wing flap and then queues the looping glide, so flaps
                // come every 3 to 6 seconds at speeds above 5 and every second otherwise.
                skeleton.state.SetAnimation(0, "flapping wings1", false);
                skeleton.state.AddAnimation(0, "idle fly", true, 0f);
                if (Mathf.Abs(entity.Velocity.x) > 5f)
                {
                    yield return new WaitForSeconds(Random.Range(3f, 6f));
                }
                else
                {
                    yield return new WaitForSeconds(1f);
                }
            }
        }

        /// <summary>
        /// This function handles animation changes. The entity always has a "current" animation track that determines which animation
        /// should be played on the body. The OverrideAnimationState function on the entity can be used to just play a single additive animation
        /// that gets rendered on top of the body's current animation track.
        /// </summary>
        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            // Every state change ends a running Fly loop, so only the Fly state keeps it alive.
            StopAllCoroutines();
            switch (args.State)
            {
                case AnimationState.Idle:
                    if (args.PreviousState == AnimationState.Walk)
                    {
                        skeleton.state.SetAnimation(0, "idle", true);
                    }
                    else if (args.PreviousState == AnimationState.Fall)
                    {
                        skeleton.state.SetAnimation(0, "falling end", false);
                        skeleton.state.AddAnimation(0, "idle", true, 0f);
                    }
                    else
                    {
                        // Queued rather than set, so an unfinished clip on track 0 ends before the
                        // idle loop starts.
                        skeleton.state.AddAnimation(0, "idle", true, 0f);
                    }
                    break;
                case AnimationState.Slide:
                    skeleton.state.SetAnimation(0, "flapping wings2", true);
                    break;
                case AnimationState.Walk:
                    if (args.PreviousState == AnimationState.Fly || args.PreviousState == AnimationState.FlyUp)
                    {
                        skeleton.state.SetAnimation(0, "flapping wings2", false);
                        skeleton.state.AddAnimation(0, "walk", true, 0f);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(0, "walk", true);
                    }
                    break;
                case AnimationState.Fall:
                    // Queued so the current clip, such as an attack or flap, finishes before
                    // falling begins.
                    skeleton.state.AddAnimation(0, "falling", true, 0f);
                    break;
                case AnimationState.FallEnd:
                    if (args.PreviousState == AnimationState.Death)
                    {
                        // After death the landing is queued behind the death clip instead of
                        // cutting it off.
                        skeleton.state.AddAnimation(0, "falling end", false, 0f);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(0, "falling end", false);
                    }
                    break;
                case AnimationState.Hurt:
                    if (entity.Grounded)
                    {
                        skeleton.state.SetAnimation(0, "hit", false);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(0, "fly hit", false);
                    }
                    break;
                case AnimationState.Fly:
                    StartCoroutine(Fly());
                    break;
                case AnimationState.FlyUp:
                    if (args.PreviousState == AnimationState.Attack)
                    {
                        skeleton.state.SetAnimation(0, "attack end", false);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(0, "flapping wings2", true);
                    }
                    break;
                case AnimationState.Attack:
                    skeleton.state.SetAnimation(0, "attack intro", false);
                    // The looping attack is queued after the intro, so it runs until another state
                    // replaces it.
                    skeleton.state.AddAnimation(0, "attack", true, 0f);
                    break;
                case AnimationState.Peck:
                    skeleton.state.SetAnimation(0, "pecking ground", false);
                    break;
            }
        }
    }
}
