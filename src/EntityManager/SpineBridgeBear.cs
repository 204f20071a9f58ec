/*
 * Chooses the bear's Spine clips from the previous and new animation states. Where the change
 * calls for it, a transition clip such as a landing, skid or stand-up plays before the matching
 * loop is queued on track 0. Idle and walk pick an aggressive variant from the AI's state at the
 * moment of the change, and they do not update if the AI state changes later. PlayAnimation,
 * RemoveAnimation and the hit flash all share track 1, so a hit replaces any action clip. The last
 * state is kept so Death can choose the standing death clip.
 */
using UnityEngine;

namespace EntityManager {
public class SpineBridgeBear : SpineQuadruped, IVisibleRefresh {
    public MobAttackController attackController;
    public BearAI ai;
    /// <summary>
    /// Last state received, read by Death to pick between the standing and the normal death clip.
    /// </summary>
    private AnimationState state;

    protected override void Start() {
        // The quadruped base setup runs before this class's handlers are hooked.
        base.Start();
        entity.ChangeAnimationState += AnimationStateChanged;
        entity.Damaged += Damaged;
        entity.Death += Death;
        entity.RegisterVisibleRefresh(this);
    }

    /// <summary>
    /// Follows the same track 1 rule as the bat. A non-looping clip with negative time clears after
    /// duration plus 0.05 and returns 0.25 s less: a 2.0 s clip queues the empty entry at 2.05 and
    /// returns 1.80. Time 0, or an untimed loop, returns 100000 with nothing queued. A positive
    /// time is queued and returned as given.
    /// </summary>
    public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f) {
        Spine.TrackEntry trackEntry = skeleton.state.SetAnimation(1, animName, loop);
        if (time < 0 && !loop) {
            float newTime = trackEntry.animation.duration + 0.05f;
        	skeleton.state.AddEmptyAnimation(1, 0.001f, newTime);
        	return newTime - 0.25f;
        } else if (time == 0 || (loop && time < 0)) {
        	return 100000f;
        }
    	skeleton.state.AddEmptyAnimation(1, 0.001f, time);
    	return time; 
    }

    public override void RemoveAnimation() {
        skeleton.state.SetEmptyAnimation(1, 0.2f);
    }

    public override bool IsExecutingAnimation() {
        return skeleton.state.GetCurrent(1) != null;
    }

    protected void Damaged(object sender, DamageInfoEventArgs args) {
        // Shares track 1 with PlayAnimation, so the flash replaces any action clip running there.
        skeleton.state.SetAnimation(1, "hit bright", false);
    }

    protected void Death(object sender, DamageInfoEventArgs args) {
        StopAllCoroutines();
        // A bear killed while standing on its hind legs gets its own death clip.
        if (state == AnimationState.Stand)
            skeleton.state.SetAnimation(0, "stand up death", false);
        else
            skeleton.state.SetAnimation(0, "death", false);
        skeleton.state.SetAnimation(1, "hit bright", false);
    }

    protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
    	state = args.State;
        switch (args.State) {
        case AnimationState.Idle:
            // Coming from Walk, the idle loop replaces the walk at once with no transition clip.
            if (args.PreviousState == AnimationState.Walk) {
                if(ai.CurrentState == BearAI.State.Aggressive)
                    skeleton.state.SetAnimation(0, "idle agressive", true);
                else
                    skeleton.state.SetAnimation(0, "idle", true);
            } else {
                // From states not listed here no transition clip is set, so the idle queues behind
                // whatever track 0 is playing; after Hurt, for example, it follows the hit clip.
                if (args.PreviousState == AnimationState.Stand)
                    skeleton.state.SetAnimation(0, "stand up end", false);
                else if (args.PreviousState == AnimationState.Fall)
                    skeleton.state.SetAnimation(0, "idle falling end", false);
                else if (args.PreviousState == AnimationState.Sleep)
                    skeleton.state.SetAnimation(0, "sleep up", false);
                if (ai.CurrentState == BearAI.State.Aggressive)
                    skeleton.state.AddAnimation(0, "idle agressive", true, 0f);
                else
                    skeleton.state.AddAnimation(0, "idle", true, 0f);
            }      
            return;
        case AnimationState.Walk:
            // Landing from a fall and stopping from a run each play a one-shot clip first, then
            // queue the walk loop.
            if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(0, "idle falling end", false);
                if(ai.CurrentState == BearAI.State.Aggressive)
                    skeleton.state.AddAnimation(0, "walk agressive", true, 0f);
                else
                    skeleton.state.AddAnimation(0, "walk", true, 0f);
            } else if (args.PreviousState == AnimationState.Run) {
                skeleton.state.SetAnimation(0, "skid", false);
                if(ai.CurrentState == BearAI.State.Aggressive)
                    skeleton.state.AddAnimation(0, "walk agressive", true, 0f);
                else
                    skeleton.state.AddAnimation(0, "walk", true, 0f);
            } else {
                if(ai.CurrentState == BearAI.State.Aggressive)
                    skeleton.state.SetAnimation(0, "walk agressive", true);
                else
                    skeleton.state.SetAnimation(0, "walk", true);
            }
            return;
        case AnimationState.BackWalk:
            skeleton.state.SetAnimation(0, "walk back", true);
            return;
        case AnimationState.Run:
            if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(0, "running falling end", false);
                skeleton.state.AddAnimation(0, "run", true, 0f);
            } else {
                skeleton.state.SetAnimation(0, "run", true);
            }
            return;
        case AnimationState.Slide:
            // Only Run and Fall have skid clips; sliding from any other state leaves track 0
            // unchanged.
            if (args.PreviousState == AnimationState.Run) {
                skeleton.state.SetAnimation(0, "skid", false);
            } else if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(0, "falling skid", false);
            }
            return;
        case AnimationState.Jump:
            if (args.PreviousState == AnimationState.Run)
                skeleton.state.SetAnimation(0, "running jump", false);
            else
                skeleton.state.SetAnimation(0, "idle jump", false);
            return;
        case AnimationState.Airborne:
            // After Jump, the airborne clip waits for the jump clip to finish; from any other
            // state it starts at once.
            if (args.PreviousState == AnimationState.Jump)
                skeleton.state.AddAnimation(0, "airborne", false, 0f);
            else
                skeleton.state.SetAnimation(0, "airborne", false);
            return;
        case AnimationState.Fall:
            // The falling loop is always queued, with falling start before it only when the bear
            // comes from Airborne.
            if (args.PreviousState == AnimationState.Airborne)
                skeleton.state.AddAnimation(0, "falling start", false, 0f);
            skeleton.state.AddAnimation(0, "falling", true, 0f);
            return;
        case AnimationState.Preparation:
            skeleton.state.SetAnimation(0, "kick dirt", false);
            return;
        case AnimationState.Hurt:
            // A hit while standing up uses the standing hit clip; nothing is queued after either
            // hit clip.
            if (args.PreviousState == AnimationState.Stand) {
                skeleton.state.SetAnimation(0, "stand up hit", false);
            } else {
                skeleton.state.SetAnimation(0, "hit", false);
            }
            return;
        case AnimationState.Sleep:
            skeleton.state.SetAnimation(0, "sleep down", false);
            skeleton.state.AddAnimation(0, "sleep", true, 0f);
            return;
        case AnimationState.Attack:
            skeleton.state.SetAnimation(0, attackController.CurrentMobAttack.animationName, false);
            return;
        case AnimationState.Stand:
            // After a hit, the standing loop is queued behind the hit clip without replaying the
            // intro.
            if (args.PreviousState == AnimationState.Hurt) {
                skeleton.state.AddAnimation(0, "stand up", true, 0f);
            } else {
                skeleton.state.SetAnimation(0, "stand up intro", false);
                skeleton.state.AddAnimation(0, "stand up", true, 0f);
            }
            return;
        }
    }
}
}
