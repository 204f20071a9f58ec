using UnityEngine;

namespace EntityManager
{
    // The bridge must extend SpineBridge and implement custom animations
    public class SpineBridgeMarduk : SpineBridge, IVisibleRefresh
    {
        /// <summary>
        /// The mob's attack controller
        /// </summary>
        public MobAttackController attackController;
        
        /// <summary>
        /// This script provides the current ai state.
        /// </summary>
        public MardukAI ai;

        /// <summary>
        /// Unlike the mammoth, no base Start is called here.
        /// </summary>
        protected void Start()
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
            // Bones are reset to the setup pose before the facing is set, so leftover pose values
            // do not carry into the next frame's animation.
            skeleton.skeleton.SetBonesToSetupPose();
            if ((entity.invertedDirection) ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0) {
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
            var trackEntry = skeleton.state.SetAnimation(1, animName, loop);

            if (time >= 0f || loop)
            {
                if (time == 0f || (loop && time < 0f)) return 100000f;
                skeleton.state.AddEmptyAnimation(1, 0.001f, time);
                return time;
            }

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
            skeleton.state.SetAnimation(1, "hit bright", false);
        }
        
        /// <summary>
        /// This function will always play the death animation on top of the current animation
        /// </summary>
        protected void Death(object sender, DamageInfoEventArgs args)
        {
            skeleton.state.SetAnimation(0, "death", false);
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        /// <summary>
        /// This function handles animation changes. The entity always has a "current" animation track that determines which animation
        /// should be played on the body. The OverrideAnimationState function on the entity can be used to just play a single additive animation
        /// that gets rendered on top of the body's current animation track.
        /// </summary>
        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            // Once HP is zero, state changes are ignored so nothing replaces the death animation
            // on track 0.
            if (entity.EntityInfo.CurrentHp <= 0) return;
            switch (args.State)
            {
                case AnimationState.Idle:
                    if (args.PreviousState == AnimationState.Slide)
                    {
                        // After a slide the aggressive idle is queued so the slide clip can
                        // finish; the calm idle cuts in at once.
                        if (ai.CurrentState == MardukAI.State.Aggressive) skeleton.state.AddAnimation(0, "battle idle", true, 0f);
                        else skeleton.state.SetAnimation(0, "idle", true); 
                    }
                    else
                    {
                        if (ai.CurrentState == MardukAI.State.Aggressive)
                        {
                            // The intro plays only once per AI; introPlayed is set here on the AI,
                            // so later aggressive idles go straight to the battle loop.
                            if (!ai.introPlayed)
                            {
                                ai.introPlayed = true;
                                skeleton.state.SetAnimation(0, "intro battle idle", false);
                                skeleton.state.AddAnimation(0, "battle idle", true, 0f);
                            }
                            else
                            {
                                skeleton.state.SetAnimation(0, "battle idle", true);
                            }
                        }
                        else skeleton.state.SetAnimation(0, "idle", true);
                        
                    }
                    break;
                case AnimationState.Walk:
                    skeleton.state.SetAnimation(0, "walk two handed weapon", true);
                    break;
                case AnimationState.Run:
                    skeleton.state.SetAnimation(0, "run", true);
                    break;
                case AnimationState.BackRun:
                    skeleton.state.SetAnimation(0, "run back", true);
                    break;
                case AnimationState.Jump:
                    skeleton.state.SetAnimation(0, "jump", false);
                    break;
                case AnimationState.Hurt:
                    skeleton.state.SetAnimation(0, "hit", false);
                    break;
                case AnimationState.Attack:            
                    // Needs CurrentMobAttack to be set on the attack controller when the Attack
                    // state arrives.
                    skeleton.state.SetAnimation(0,attackController.CurrentMobAttack.animationName, false);
                    break;
                case AnimationState.Backstep:
                    skeleton.state.SetAnimation(0, "backstep", false);
                    break;
                case AnimationState.Frontstep:
                    skeleton.state.SetAnimation(0, "frontstep", false);
                    break;
                case AnimationState.Knockback:
                    skeleton.state.SetAnimation(0, "knock back intro one handed weapon", false);
                    // The knockback hold is queued without a loop after the intro, so it stays on
                    // its last frame until KnockbackEnd sets the end clip.
                    skeleton.state.AddAnimation(0, "knock back one handed weapon", false, 0f);
                    break;
                case AnimationState.KnockbackEnd:
                    skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
                    break;
            }
        }
    }
}
