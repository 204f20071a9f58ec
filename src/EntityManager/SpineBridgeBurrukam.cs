/*
 * Drives the Burrukam's Spine skeleton from its entity's events. State changes pick movement clips
 * on track 0, damage and death add a "hit bright" clip on track 1, and animation events play
 * surface sounds. Start must run first, since it subscribes the handlers and registers the
 * component for visible refreshes. PlayAnimation, RemoveAnimation and IsExecutingAnimation share
 * track 1, so an overlay clip, a damage flash and the busy check all use the same track, and a
 * later SetAnimation there replaces an earlier one. The AI state decides between battle and calm
 * idles.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace EntityManager
{
    public class SpineBridgeBurrukam : SpineBridge, IVisibleRefresh
    {
        /// <summary>
        /// Read only in the Attack case, where its current attack supplies the clip name.
        /// </summary>
        public MobAttackController attackController;
        /// <summary>
        /// Its CurrentState chooses between battle and calm idle clips when returning to Idle.
        /// </summary>
        public BurrukamAI ai;

        protected void Start()
        {
            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Death;
            entity.RegisterVisibleRefresh(this);
            skeleton.state.Event += OnEvent;
        }

        private void OnEvent(TrackEntry trackEntry, global::Spine.Event e)
        {
            // 0 means the event is not a sound event; 1, 2 and 3 select footstep, jump and fall
            // sounds below. Event names are matched case-sensitively.
            int footstepType = 0;

            switch (e.Data.Name)
            {
                case "Footstep":
                    footstepType = 1;
                    break;
                case "Jump":
                    footstepType = 2;
                    break;
                case "Fall":
                    footstepType = 3;
                    break;
            }

            if (footstepType > 0)
            {
                Vector3 cur = transform.position;
                ushort adjacentBlock = 0;
                int i = 0;

                // Probes at most two points, 0.25 and 0.5 below the entity. i becomes 1 after the
                // first pass, so a second pass runs only if the first found 0, and i = 2 ends the
                // loop.
                do
                {
                    cur.y -= 0.25f;
                    ChunkBlock adjacent = Region.Instance.GetChunkBlock(cur);
                    // Coverage on a cell wins over the block under it; the block id is read only
                    // when the coverage id is 0.
                    adjacentBlock = (ushort)Region.Instance.GetCoverage(adjacent.chunk, adjacent.x, adjacent.y);

                    if (adjacentBlock <= 0)
                    {
                        adjacentBlock = (ushort)Region.Instance.GetBlock(adjacent.chunk, adjacent.x, adjacent.y);
                    }

                    ++i;
                }
                while (adjacentBlock == 0 && i <= 1);

                // If both probes found nothing, the id stays 0 and a sound plays only if the
                // database holds an item under 0.
                if (ItemDatabase.Instance.items.TryGetValue(adjacentBlock, out Item item))
                {
                    // Coverage is tested first, so an item matching both types uses its Coverage
                    // sounds. Each sound field is null-checked, so a surface without one stays
                    // silent.
                    if (item is Coverage)
                    {
                        switch (footstepType)
                        {
                            case 1:
                                if ((item as Coverage).footstep != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Coverage).footstep, transform);
                                break;

                            case 2:
                                if ((item as Coverage).jump != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Coverage).jump, transform);
                                break;

                            case 3:
                                if ((item as Coverage).fall != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Coverage).fall, transform);
                                break;
                        }
                    }
                    else if (item is Block)
                    {
                        switch (footstepType)
                        {
                            case 1:
                                if ((item as Block).footstep != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Block).footstep, transform);
                                break;

                            case 2:
                                if ((item as Block).jump != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Block).jump, transform);
                                break;

                            case 3:
                                if ((item as Block).fall != null)
                                    AudioManager.Instance.SpawnAndPlay((item as Block).fall, transform);
                                break;
                        }
                    }
                }
            }
        }

        public void Refresh()
        {
            // Bones return to the setup pose before the flip. The flip follows the facing:
            // normally a negative LastFacedDirection flips, so -1 gives FlipX true; with
            // invertedDirection a positive value flips instead.
            skeleton.skeleton.SetBonesToSetupPose();

            if (entity.invertedDirection ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0)
            {
                skeleton.skeleton.FlipX = true;
            }
            else
            {
                skeleton.skeleton.FlipX = false;
            }
        }

        /// <summary>
        /// Plays animName on track 1 and returns how long it occupies that track. For a one-shot
        /// with no time, a 1.2 s clip gives a duration of 1.25; an empty entry queued 1.25 s later
        /// clears the track, and 1.0 is returned so the caller resumes slightly before the end.
        /// Time 0, or a loop with no time, queues nothing and returns 100000, leaving the clip
        /// until RemoveAnimation. Any other time queues the clear after that many seconds and
        /// returns it.
        /// </summary>
        public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1)
        {
            TrackEntry currentAnimationTrack = skeleton.state.SetAnimation(1, animName, loop);

            if (time < 0 && !loop)
            {
                float duration = currentAnimationTrack.animation.duration + 0.05f;
                skeleton.state.AddEmptyAnimation(1, 0.001f, duration);
                return duration - 0.25f;
            }
            else if (time == 0 || (loop == true && time < 0))
                return 100000;
            else
            {
                skeleton.state.AddEmptyAnimation(1, 0.001f, time);
                return time;
            }
        }

        public override void RemoveAnimation()
        {
            // Mixes track 1 out over 0.2 s; IsExecutingAnimation keeps reporting true while the
            // track still holds an entry.
            skeleton.state.SetEmptyAnimation(1, 0.2f);
        }

        public override bool IsExecutingAnimation()
        {
            // Busy means any entry on track 1, including a damage flash from Damaged or an empty
            // entry that is still mixing out.
            return skeleton.state.GetCurrent(1) != null;
        }

        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            // The flash plays on track 1 over whatever track 0 plays. It also replaces any
            // PlayAnimation clip there, together with that clip's queued clear.
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        protected void Death(object sender, DamageInfoEventArgs args)
        {
            // The death clip replaces movement on track 0 while track 1 flashes.
            skeleton.state.SetAnimation(0, "death", false);
            skeleton.state.SetAnimation(1, "hit bright", false);
        }

        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            switch (args.State)
            {
                case AnimationState.Idle:
                    {
                        // Landing from a fall plays the landing clip first, then queues the idle
                        // behind it.
                        if (args.PreviousState == AnimationState.Fall)
                        {
                            skeleton.state.SetAnimation(0, "falling end two handed weapon", false);

                            if (ai.CurrentState == BurrukamAI.State.Aggressive)
                            {
                                // "intro battle idle" plays once, then "battle idle" loops.
                                skeleton.state.AddAnimation(0, "intro battle idle", false, 0);
                                skeleton.state.AddAnimation(0, "battle idle", true, 0);
                            }
                            else
                                skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
                        }
                        else if (args.PreviousState == AnimationState.Slide || args.PreviousState == AnimationState.Attack)
                        {
                            // After a skid or attack the idle is queued, not set, so the skid or
                            // attack clip finishes first.
                            if (ai.CurrentState == BurrukamAI.State.Aggressive)
                            {
                                skeleton.state.AddAnimation(0, "intro battle idle", false, 0);
                                skeleton.state.AddAnimation(0, "battle idle", true, 0);
                            }
                            else
                                skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
                        }
                        else
                        {
                            // From any other state the idle starts at once, replacing the current
                            // clip.
                            if (ai.CurrentState == BurrukamAI.State.Aggressive)
                            {
                                skeleton.state.SetAnimation(0, "intro battle idle", false);
                                skeleton.state.AddAnimation(0, "battle idle", true, 0);
                            }
                            else
                            {
                                skeleton.state.SetAnimation(0, "idle two handed weapon", true);
                            }
                        }
                    }
                    break;

                case AnimationState.Walk:
                    skeleton.state.SetAnimation(0, "walk two handed weapon", true);
                    break;

                case AnimationState.Run:
                    // TimeScale on the returned entry plays the run 25% faster than authored.
                    skeleton.state.SetAnimation(0, "run two handed weapon", true).TimeScale = 1.25f;
                    break;

                case AnimationState.BackRun:
                    skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                    break;

                case AnimationState.Slide:
                    skeleton.state.SetAnimation(0, "skid two handed weapon", false);
                    break;

                case AnimationState.Jump:
                    skeleton.state.SetAnimation(0, "jump two handed weapon", false);
                    break;

                case AnimationState.Airborne:
                    // After a jump, the airborne clip waits for the jump clip to end; from any
                    // other state it starts immediately.
                    if (args.PreviousState == AnimationState.Jump)
                    {
                        skeleton.state.AddAnimation(0, "airborne two handed weapon", false, 0);
                    }
                    else
                    {
                        skeleton.state.SetAnimation(0, "airborne two handed weapon", false);
                    }
                    break;

                case AnimationState.Fall:
                    // From Airborne, the start clip and the loop are queued in order; otherwise
                    // only the loop is queued, with a 0.2 s delay.
                    if (args.PreviousState == AnimationState.Airborne)
                    {
                        skeleton.state.AddAnimation(0, "falling start two handed weapon", false, 0);
                        skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0);
                    }
                    else
                    {
                        skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0.2f);
                    }
                    break;

                case AnimationState.Hurt:
                    skeleton.state.SetAnimation(0, "hit", false);
                    break;

                case AnimationState.Attack:
                    // The clip name comes from the attack controller, so CurrentMobAttack must be
                    // set before the entity enters Attack.
                    skeleton.state.SetAnimation(0, attackController.CurrentMobAttack.animationName, false);
                    break;

                case AnimationState.Backstep:
                    // The intro plays once, then the backstep loop continues until another state
                    // replaces it.
                    skeleton.state.SetAnimation(0, "backstep intro two handed weapon", false);
                    skeleton.state.AddAnimation(0, "backstep two handed weapon", true, 0);
                    break;

                case AnimationState.BackStepEnd:
                    skeleton.state.SetAnimation(0, "backstep end two handed weapon", false);
                    break;
            }
        }
    }
}
