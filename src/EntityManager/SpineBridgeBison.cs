/*
 * Drives a bison's Spine skeleton from entity events, choosing transition and loop clips from the
 * previous and new animation states. Start runs the quadruped base setup and hooks the state,
 * damage, death and Spine event handlers. It also starts a tail-flick coroutine that runs until
 * Death stops it. Footstep events probe the ground beneath the bison and play the footstep sound
 * of the coverage or block found there. Death clears the tail track, then plays the death clip and
 * the hit flash.
 */
using System.Collections;
using Spine;
using UnityEngine;

namespace EntityManager {
/// <summary>
/// Base motion plays on track 1, so the random tail flicks on track 0 layer under it. Overlays and
/// the hit flash use track 2, and PlayAnimation also writes to track 2, so it layers over the current
/// motion.
/// </summary>
public class SpineBridgeBison : SpineQuadruped, IVisibleRefresh {
    /// <summary>
    /// Read only in the Slide case, where it lets any previous state skid, not only Walk and Run.
    /// </summary>
    [Tooltip("If Checked the skid animation will play after the 'walk' animation too, not only after the 'run' animation.")]
    public bool skidWalking;
    /// <summary>
    /// Optional; the Kick Dirt event plays nothing when this is unassigned.
    /// </summary>
    public SFX kickDirt;

    protected override void Start() {
        base.Start();
        entity.ChangeAnimationState += AnimationStateChanged;
        entity.Damaged += Damaged;
        entity.Death += Death;
        skeleton.state.Event += OnEvent;
        entity.RegisterVisibleRefresh(this);
        StartCoroutine(MoveTail());
    }

    public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f) {
        // Track 2 is shared with the hit flash, so either one replaces the other. A non-looping
        // clip with negative time queues an empty entry after duration plus 0.05 and returns 0.25
        // s less. Time 0, or an untimed loop, returns 100000 with nothing queued. A positive time
        // is queued and returned as given.
        Spine.TrackEntry trackEntry = skeleton.state.SetAnimation(2, animName, loop);
        if (time < 0 && !loop) {
            float newTime = trackEntry.animation.duration + 0.05f;
        	skeleton.state.AddEmptyAnimation(2, 0.001f, newTime);
        	return newTime - 0.25f;
        } else if (time == 0 || (loop && time < 0)) {
        	return 100000f;
        }
    	skeleton.state.AddEmptyAnimation(2, 0.001f, time);
    	return time; 
    }

    public override void RemoveAnimation() {
        skeleton.state.SetEmptyAnimation(2, 0.2f);
    }

    public override bool IsExecutingAnimation() {
        // True while track 2 holds any entry, which includes a hit flash set by Damaged as well as
        // PlayAnimation clips.
        return skeleton.state.GetCurrent(2) != null;
    }

    private void OnEvent(TrackEntry trackEntry, Spine.Event e) {
        if (e.Data.Name.Equals("Footstep", System.StringComparison.OrdinalIgnoreCase)) {
            Vector3 position = transform.position;
            ushort blockId = 0;
            int i = 0;
            // Makes at most two probes, 0.25 and 0.5 below the bison's position; the loop stops
            // once a nonzero id is found or i reaches 2. Each probe checks coverage before the
            // block. blockId is unsigned, so the <= 0 test only catches 0.
            do {
                position.y -= 0.25f;
                ChunkBlock cb = Region.Instance.GetChunkBlock(position);
                blockId = (ushort) Region.Instance.GetCoverage(cb.chunk, cb.x, cb.y);
                if (blockId <= 0)
                    blockId = (ushort) Region.Instance.GetBlock(cb.chunk, cb.x, cb.y);
                i++;
            } while (blockId == 0 && i <= 1);

            // An id with no database entry leaves item null, so no sound plays. Coverage is tested
            // before block, and an item without a footstep SFX stays silent.
            ItemDatabase.Instance.items.TryGetValue(blockId, out Item item);
            if (item != null) {
                if (item is Coverage) {
                    if ((item as Coverage).footstep)
                        AudioManager.Instance.SpawnAndPlay((item as Coverage).footstep, transform);
                } else if (item is Block && (item as Block).footstep) {
                    AudioManager.Instance.SpawnAndPlay((item as Block).footstep, transform);
                }
            }
        } else if (e.Data.Name.Equals("Kick Dirt", System.StringComparison.OrdinalIgnoreCase) && kickDirt) {
            AudioManager.Instance.SpawnAndPlay(kickDirt, transform);
        }
    }

    IEnumerator MoveTail() {
        while (true) {
            // Pauses a random 2 to 5 s, then picks one of two tail clips with equal odds, since
            // the integer Random.Range excludes its upper bound of 2.
            yield return new WaitForSeconds(Random.Range(2f, 5f));
            skeleton.state.SetAnimation(0, Random.Range(0, 2) == 0 ? "tail" : "tail2", false);
        }
    }

    protected void Damaged(object sender, DamageInfoEventArgs args) {
        skeleton.state.SetAnimation(2, "hit bright", false);
    }

    protected void Death(object sender, DamageInfoEventArgs args) {
        StopAllCoroutines();
        // Empties track 0 with no mix, so no tail flick plays over the death clip.
        skeleton.state.SetEmptyAnimation(0, 0f);
        skeleton.state.SetAnimation(1, "death", false);
        skeleton.state.SetAnimation(2, "hit bright", false);
    }

    protected void AnimationStateChanged(object sender, AnimationEventArgs args) {
        switch (args.State) {
        case AnimationState.Idle:
            // From Walk the idle loop starts at once. From any other state it is queued behind
            // track 1's current entry, after a landing or waking clip when coming from Fall or
            // Sleep.
            if (args.PreviousState == AnimationState.Walk) {
                skeleton.state.SetAnimation(1, "idle", true);
            } else {
                if (args.PreviousState == AnimationState.Fall)
                    skeleton.state.SetAnimation(1, "idle falling end", false);
                else if (args.PreviousState == AnimationState.Sleep)
                    skeleton.state.SetAnimation(1, "sleep up", false);
                skeleton.state.AddAnimation(1, "idle", true, 0f); 
            }
            return;
        case AnimationState.Walk:
            if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(1, "idle falling end", false);
                skeleton.state.AddAnimation(1, "walk", true, 0f);
            } else if (args.PreviousState == AnimationState.Run) {
                skeleton.state.SetAnimation(1, "skid", false);
                skeleton.state.AddAnimation(1, "walk", true, 0f);
            } else {
                skeleton.state.SetAnimation(1, "walk", true);
            }
            return;
        case AnimationState.Run:
            if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(1, "running falling end", false);
                skeleton.state.AddAnimation(1, "run", true, 0f);
            } else {
                skeleton.state.SetAnimation(1, "run", true);
            }
            return;
        case AnimationState.Slide:
            // Without the flag, only Run skids and Fall gets the falling skid; other states leave
            // track 1 unchanged.
            if (skidWalking || args.PreviousState == AnimationState.Run) {
                skeleton.state.SetAnimation(1, "skid", false);
            } else if (args.PreviousState == AnimationState.Fall) {
                skeleton.state.SetAnimation(1, "falling skid", false);
            }
            return;
        case AnimationState.Jump:
            if (args.PreviousState == AnimationState.Run)
                skeleton.state.SetAnimation(1, "running jump", false);
            else
                skeleton.state.SetAnimation(1, "idle jump", false);
            return;
        case AnimationState.Airborne:
            if (args.PreviousState == AnimationState.Jump)
                skeleton.state.AddAnimation(1, "airborne", false, 0f);
            else
                skeleton.state.SetAnimation(1, "airborne", false);
            return;
        case AnimationState.Fall:
            // Falling start is queued only after Airborne; the falling loop always queues behind
            // the current entry.
            if (args.PreviousState == AnimationState.Airborne) {
                skeleton.state.AddAnimation(1, "falling start", false, 0f);
            }
            skeleton.state.AddAnimation(1, "falling", true, 0f);
            return;
        case AnimationState.Preparation:
            skeleton.state.SetAnimation(1, "kick dirt", false);
            return;
        case AnimationState.Hurt:
            // Nothing is queued after the hit clip; the next state change picks the clip that
            // follows.
            skeleton.state.SetAnimation(1, "hit", false);
            return;
        case AnimationState.Sleep:
            skeleton.state.SetAnimation(1, "sleep down", false);
            skeleton.state.AddAnimation(1, "sleep", true, 0f);
            return;
        case AnimationState.Graze:
            // Grazing plays once, with nothing queued after it.
            skeleton.state.SetAnimation(1, "grazing", false);
            return;
        }
    }
}
}
