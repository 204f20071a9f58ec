/*
 * Maps a bat entity's animation states onto its Spine skeleton. Base motion plays on track 0,
 * action and scream clips on track 1, and the hit flash on track 2. While the bat flies, a
 * coroutine screams at random intervals. Each state change stops that coroutine first, so at most
 * one runs at a time. The last state is remembered so that a hitbox hit plays the bite sound and
 * scream only during flight.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager {
public class SpineBridgeBat : SpineBridge, IVisibleRefresh {
    public HitBox hitbox;
    public SFX bite;
    public SFX scream;

    /// <summary>
    /// Last state received, set on every state change, including states the switch does not handle.
    /// </summary>
    private AnimationState lastState;

    private void Start() {
        entity.ChangeAnimationState += AnimationStateChanged;
        entity.Damaged += Damaged;
        entity.Death += Death;
        entity.RegisterVisibleRefresh(this);
        // Bite sounds need an assigned hitbox; without one, no handler is subscribed.
        if (hitbox)
            hitbox.Hit += BiteOnHit;
    }

    public void Refresh() {
        if (entity.invertedDirection? (entity.LastFacedDirection > 0) : (entity.LastFacedDirection < 0)) {
        	skeleton.skeleton.FlipX = true;
        	return;
        }
        skeleton.skeleton.FlipX = false;
    }

    /// <summary>
    /// Uses track 1 only. A non-looping clip with negative time queues an empty entry after
    /// duration plus 0.05, and the caller gets 0.25 s less: a 1.0 s clip clears at 1.05 and returns
    /// 0.80. Time 0, or a loop with negative time, queues nothing and returns 100000. Any positive
    /// time queues the empty entry after that time and returns it.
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
        skeleton.state.SetAnimation(2, "hit bright", false);
    }

    protected void Death(object sender, DamageInfoEventArgs args) {
        // Ends the scream loop that flight states start.
        StopAllCoroutines();
        skeleton.state.SetAnimation(0, "death", false);
        skeleton.state.SetAnimation(2, "hit bright", false);
    }

    IEnumerator Bite() {
        while (true) {
            // Waits 0 to 4 seconds each round. The scream sets track 1, so it replaces any clip
            // PlayAnimation left there.
            yield return new WaitForSeconds(Random.value*4f);
            AudioManager.Instance.SpawnAndPlay(scream, transform);
            skeleton.state.SetAnimation(1, "scream", false);
        }
    }

    private void BiteOnHit(Collider2D collider, HurtBox hurtbox) {
        if (lastState == AnimationState.Fly || lastState == AnimationState.FlyUp) {
            AudioManager.Instance.SpawnAndPlay(bite, transform);
            skeleton.state.SetAnimation(1, "scream", false);
        }
    }

    protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
    	// Stops the previous flight's scream loop before a new state can start another one.
    	StopAllCoroutines();
        lastState = args.State;
        switch (args.State) {
        case AnimationState.Sleep:
            // Track 1 is emptied at once with no mix, so any scream or action clip stops as the
            // bat lands.
            skeleton.state.SetEmptyAnimation(1, 0);
            skeleton.state.SetAnimation(0, "landing", false);
            skeleton.state.AddAnimation(0, "idle", true, 0f);
            return;
        case AnimationState.Fall:
            // Queued behind the current track 0 entry instead of cutting it off.
            skeleton.state.AddAnimation(0, "falling", true, 0f);
            return;
        case AnimationState.FallEnd:
            // After death the landing clip waits for the death clip to finish; otherwise it
            // replaces the current motion at once.
            if (args.PreviousState == AnimationState.Death)
                skeleton.state.AddAnimation(0, "falling end", false, 0f);
            else
                skeleton.state.SetAnimation(0, "falling end", false);
            return;
        case AnimationState.Hurt:
            skeleton.state.SetAnimation(0, "hit", false);
            skeleton.state.AddAnimation(0, "flapping wings2", true, 0f);
            return;
        case AnimationState.Fly:
            skeleton.state.SetAnimation(0, "flapping wings", true);
            StartCoroutine(Bite());
            return;
        case AnimationState.FlyUp:
            skeleton.state.SetAnimation(0, "flapping wings2", true);
            StartCoroutine(Bite());
            return;
        case AnimationState.Preparation:
            skeleton.state.SetAnimation(0, "wake Up", false);
            return;
        }
    }
}
}
