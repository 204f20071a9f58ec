using System.Collections;
using UnityEngine;
using Spine;
using System;

namespace EntityManager {
    public class SpineBridgeMammoth : SpineQuadruped, IVisibleRefresh {

        /// <summary>
        /// The mob's attack controller
        /// </summary>
        public MobAttackController attackController;

        /// <summary>
        /// Footstep sound prefab that is played with each footstep
        /// </summary>
        public SFX footstep;

        /// <summary>
        /// If checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.
        /// </summary>
        [Tooltip("If checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.")]
        public bool skidWalking;

        /// <summary>
        /// Overrides SpineQuadruped's Start, so base.Start must run first to keep its setup.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // The state event handler is only reached when the skeleton state is already set up by
            // base.Start.
            skeleton.state.Event += OnEvent;
            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Death;
            entity.RegisterVisibleRefresh(this);
            
            // The trunk loop runs on track 0 alone, so it keeps going under body animations on
            // track 1 and ends only through StopAllCoroutines in Death.
            StartCoroutine(MoveTrunk());
        }

        /// <summary>
        /// Plays an animation that is executed on top of the main animation track (main animation track = 0). The animation is played on track 2.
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
            // Overlays share track 2 with the hit flash, so a hit replaces a running overlay.
            var trackEntry = skeleton.state.SetAnimation(2, animName, loop);

            if (time >= 0f || loop)
            {
                if (time == 0f || (loop && time < 0f)) return 100000f;
                skeleton.state.AddEmptyAnimation(2, 0.001f, time);
                return time;
            }

            var duration = trackEntry.animation.duration + 0.05f;
            skeleton.state.AddEmptyAnimation(2, 0.001f, duration);
            return duration - 0.25f;
        }
        
        /// <summary>
        /// Removes the animation modifier currently placed on track 2.
        /// </summary>
        public override void RemoveAnimation()
        {
            skeleton.state.SetEmptyAnimation(2, 0.2f);
        }

        /// <summary>
        /// Returns true if there currently is an animation modifier placed on track 2.
        /// </summary>
        /// <returns></returns>
        public override bool IsExecutingAnimation()
        {
            return skeleton.state.GetCurrent(2) != null;
        }
        
        /// <summary>
        /// This function handles spine events. It will play footstep and stomp sounds when appropriate. The footsteps also create a camera shake if the
        /// event is near the current player's position.
        /// </summary>
        /// <param name="trackEntry">The track entry that triggered the event.</param>
        /// <param name="e">The spine event.</param>
        void OnEvent(TrackEntry trackEntry, Spine.Event e) {
            var distance = Vector3.Distance(transform.position, GameManager.Instance.player.transform.position);
            // Events farther than 50 units from the player make no shake and no sound.
            if (distance > 50) return;

            if (e.Data.Name.Equals("footstep", StringComparison.InvariantCultureIgnoreCase)) {
                // The distance is passed along so the camera can scale the shake by how far the
                // step is.
                GameManager.Instance.CamTrack.ShakeBigFootstep(distance);
                // Stomps play the same footstep sound as footsteps and differ only in the camera
                // shake.
                AudioManager.Instance.SpawnAndPlay(footstep, transform, false);
            }
            if (e.Data.Name.Equals("stomp", StringComparison.InvariantCultureIgnoreCase)) {
                GameManager.Instance.CamTrack.ShakeStomp(distance);
                AudioManager.Instance.SpawnAndPlay(footstep, transform, false);
            }
        }

        IEnumerator MoveTrunk()
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                skeleton.state.SetAnimation(0, UnityEngine.Random.Range(0, 2) == 0 ? "trunk" : "trunk2", false);
            }
        }

        /// <summary>
        /// This function will always play the damage animation on top of the current animation
        /// </summary>
        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            skeleton.state.SetAnimation(2, "hit bright", false);
        }
        
        /// <summary>
        /// This function will always play the death animation on top of the current animation
        /// </summary>
        protected void Death(object sender, DamageInfoEventArgs args)
        {
            StopAllCoroutines();
            // Track 0 is cleared at once so the trunk animation does not mix into the death pose.
            skeleton.state.SetEmptyAnimation(0, 0f);
            skeleton.state.SetAnimation(1, "death", false);
            skeleton.state.SetAnimation(2, "hit bright", false);
        }

        /// <summary>
        /// This function handles animation changes. The entity always has a "current" animation track that determines which animation
        /// should be played on the body. The PlayAnimation function on the entity can be used to just play a single additive animation
        /// that gets rendered on top of the body's current animation track.
        /// </summary>
        protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
            switch (args.State) {
                case AnimationState.Idle:
                    // Idle replaces the body animation on track 1 unless the entity is already idle.
                    if (args.PreviousState == AnimationState.Idle) break;
                    skeleton.state.SetAnimation(1, "idle", true);
                    break;
                case AnimationState.Walk:
                    skeleton.state.SetAnimation(1, "walk", true);
                    break;
                case AnimationState.Run:
                    skeleton.state.SetAnimation(1, "run", true);
                    break;
                case AnimationState.Airborne:
                    skeleton.state.SetAnimation(1, "idle", false);
                    break;
                case AnimationState.Fall:
                    skeleton.state.SetAnimation(1, "idle", false);
                    break;
                case AnimationState.Hurt:
                    skeleton.state.SetAnimation(1, "hit", false);
                    break;
                case AnimationState.Attack:
                    // The clip name comes from the current mob attack, so that attack must be set
                    // before the Attack state is raised.
                    skeleton.state.SetAnimation(1, attackController.CurrentMobAttack.animationName, false);
                    break;
            }
        }
    }
}
