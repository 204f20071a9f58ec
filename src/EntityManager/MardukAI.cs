/*
 * Runs a boss fight for Marduk: it waits in Stay until it sees the player, is hit or is given a
 * target, then runs a scripted attack pattern in Aggressive. FSM stops every coroutine and starts
 * the one for the current state. Inside Aggressive, an AggressiveState loop performs one move per
 * pass. Each move sets x for one frame to face the target, raises an Action for a single frame
 * that GetKey reports, waits out the move, and then picks the next move from the distance and
 * random rolls. Room bounds found at the start of the fight keep steps away from the walls. On
 * death it releases the boss bar, stops the music and drops an item after a delay.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{

    public class MardukAI : NpcAI
    {

        public MobAttackController attackController;
        public DialogueController dialogueController;
        // Musics.
        public Music bossMusic;
        public SFX soundIntro;
        public Item drop;

        // Privates.
        float lastAttackTime;
        /// <summary>
        /// Seconds that must pass before a DoubleBackstep becomes possible again; the timer
        /// restarts after each one.
        /// </summary>
        float waitTime = 10f;
        /// <summary>
        /// Exposed through AllowHurt. It is cleared at the top of every aggressive pass and set
        /// while approaching on foot, after a jump attack and after a double backstep.
        /// </summary>
        bool allowHurt;
        /// <summary>
        /// World-space x of the nearest solid, non-building block to each side, measured by
        /// GetRoomExtremities.
        /// </summary>
        float roomLeftX;
        float roomRightX;

        // Booleans.
        [HideInInspector]
        public bool introPlayed;

        /// <summary>
        /// Starts as None until Start sets Stay, unless a target, sighting or hit has set
        /// Aggressive first.
        /// </summary>
        State currentState;

        /// <summary>
        /// Set to one action for a single frame and then back to None, so GetKey reports each move
        /// exactly once.
        /// </summary>
        Action currentAction;

        public State CurrentState { get { return currentState; } }

        /// <summary>
        /// Same pattern as the other mob AIs: move the Death subscription from the old target to
        /// the new one, then start the fight if it is not already running.
        /// </summary>
        public override void SetTarget(Entity entity)
        {
            if (target != null)
            {
                target.Death -= OnTargetDeath;
            }

            base.SetTarget(entity);

            if (target)
            {
                target.Death += OnTargetDeath;
            }

            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }
        /// <summary>
        /// Unless DropTargetDeathIfGone returns true, clears the target through the base method and
        /// returns to Stay instead of continuing the fight.
        /// </summary>
        void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Stay;
            FSM();
        }

        /// <summary>
        /// Subscribes to events at once but waits 0.5 s before choosing a state. It keeps any state
        /// set during that wait, yet calls FSM regardless, which restarts whichever coroutine that
        /// state selects.
        /// </summary>
        IEnumerator Start()
        {
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            vision.PlayerOnSight += WhenSeePlayer;
            yield return new WaitForSeconds(0.5f);
            if (currentState == State.None)
            {
                currentState = State.Stay;
            }
            FSM();
        }

        public override bool IsAggressive { get { return currentState == State.Aggressive; } }

        /// <summary>
        /// None starts no coroutine.
        /// </summary>
        protected override void FSM()
        {
            StopAllCoroutines();
            if (!gameObject.activeInHierarchy)
                return;
            switch (currentState)
            {
                case State.Stay:
                    StartCoroutine(Stay());
                    break;
                case State.Aggressive:
                    StartCoroutine(Aggressive());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Polls every 5 s; the handlers that set Aggressive also call FSM themselves, so this loop
        /// rarely decides the switch.
        /// </summary>
        IEnumerator Stay()
        {
            ResetInputs();
            while (currentState == State.Stay)
            {
                yield return new WaitForSeconds(5);
            }
            FSM();
        }

        IEnumerator Aggressive()
        {
            // Room bounds are measured once per start of this coroutine; movement during the fight
            // does not update them.
            GetRoomExtremities();
            AggressiveState state = AggressiveState.BattleStart;
            // The first DoubleBackstep cannot happen until waitTime seconds into the fight.
            float lastWait = Time.time + waitTime;
            float dist = 0;
            while (currentState == State.Aggressive)
            {
                currentAction = Action.None;
                allowHurt = false;
                ResetInputs();
                switch (state)
                {
                    // Runs once per start of this coroutine: boss music, intro sound, a forced
                    // animation-state refresh, then 1.5 s before the boss bar appears and the
                    // first Backstep.
                    case AggressiveState.BattleStart:
                        AudioManager.Instance.PlayMusic(bossMusic, Map.AudioSnapshot.Boss);
                        AudioManager.Instance.SpawnAndPlay(soundIntro, transform);
                        entity.ForceOnChangeAnimationState();
                        yield return new WaitForSeconds(1.5f);
                        BossLifeBar.Instance.Register(entity.EntityInfo);
                        state = AggressiveState.Backstep;
                        break;
                    case AggressiveState.NormalAttack:
                        run = true;
                        // The code treats a positive dist as the target lying toward +x, both for
                        // turning and for walking.
                        dist = DistanceFromTarget();
                        // From 30 units away it leaps with a jump attack. Under 5 it turns,
                        // attacks for one frame, waits 0.65 s and then jumps (60%) or backsteps
                        // (40%). In between it walks toward the target with allowHurt set.
                        if (Mathf.Abs(dist) >= 30)
                        {
                            state = AggressiveState.JumpAttack;
                        }
                        else if (Mathf.Abs(dist) < 5)
                        {
                            // When facing away, x is set for a single frame to turn toward the
                            // target and is cleared before the action frame; the same pattern
                            // recurs in the other moves.
                            if (dist < 0 && entity.LastFacedDirection > 0)
                            {
                                x = -1;
                            }
                            else if (dist > 0 && entity.LastFacedDirection < 0)
                            {
                                x = 1;
                            }
                            yield return null;

                            x = 0;
                            currentAction = Action.NormalAttack;
                            yield return null;
                            currentAction = Action.None;
                            yield return new WaitForSeconds(0.65f);
                            if (Random.value < 0.6f)
                            {
                                state = AggressiveState.Jump;
                            }
                            else
                            {
                                state = AggressiveState.Backstep;
                            }
                        }
                        else
                        {
                            // The state stays NormalAttack, so each pass re-measures and keeps
                            // walking. Because allowHurt is reset at the top of the pass with no
                            // yield before this, it stays true on every approach frame.
                            allowHurt = true;
                            if (dist > 0)
                            {
                                x = 1;
                            }
                            else if (dist < 0)
                            {
                                x = -1;
                            }
                        }
                        break;
                    case AggressiveState.Jump:
                        currentAction = Action.Jump;
                        yield return null;

                        currentAction = Action.None;
                        yield return new WaitForSeconds(1.4f);

                        // After the jump, 80% go to Frontstep and 20% to Charge.
                        if (Random.value < 0.8f)
                        {
                            state = AggressiveState.Frontstep;
                        }
                        else
                        {
                            state = AggressiveState.Charge;
                        }
                        break;
                    case AggressiveState.Charge:
                        dist = DistanceFromTarget();
                        if (dist < 0 && entity.LastFacedDirection > 0)
                        {
                            x = -1;
                        }
                        else if (dist > 0 && entity.LastFacedDirection < 0)
                        {
                            x = 1;
                        }
                        yield return null;

                        x = 0;
                        currentAction = Action.Charge;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(2.2f);

                        // A DoubleBackstep needs waitTime to have passed, an 80% roll, and more
                        // than 15 units to both walls. For example, a room from 0 to 40 allows it
                        // at x=20 but not at x=10. Failing that, a fresh roll gives Backstep at
                        // 45%; otherwise there is an extra 0.5 s before NormalAttack.
                        if (Time.time > lastWait && Random.value < 0.8f && transform.position.x - roomLeftX > 15 && roomRightX - transform.position.x > 15)
                        {
                            state = AggressiveState.DoubleBackstep;
                        }
                        else if (Random.value < 0.45f)
                        {
                            state = AggressiveState.Backstep;
                        }
                        else
                        {
                            yield return new WaitForSeconds(0.5f);
                            state = AggressiveState.NormalAttack;
                        }
                        break;
                    case AggressiveState.JumpAttack:
                        dist = DistanceFromTarget();
                        if (dist < 0 && entity.LastFacedDirection > 0)
                        {
                            x = -1;
                        }
                        else if (dist > 0 && entity.LastFacedDirection < 0)
                        {
                            x = 1;
                        }
                        yield return null;

                        x = 0;
                        currentAction = Action.JumpAttack;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(2.6f);
                        // allowHurt is set only after the jump attack's 2.6 s and lasts until the
                        // next pass resets it.
                        allowHurt = true;
                        if (Random.value < 0.25f)
                        {
                            state = AggressiveState.NormalAttack;
                        }
                        else
                        {
                            state = AggressiveState.Backstep;
                        }
                        break;
                    case AggressiveState.Backstep:
                        dist = DistanceFromTarget();
                        // Within 3 units of a wall, it first frontsteps away from it so the
                        // backstep has room.
                        if (transform.position.x - roomLeftX < 3)
                        {
                            x = 1;
                            yield return null;

                            x = 0;
                            currentAction = Action.Frontstep;
                            yield return null;
                            currentAction = Action.None;
                            yield return new WaitForSeconds(0.72f);
                        }
                        else if (roomRightX - transform.position.x < 3)
                        {
                            x = -1;
                            yield return null;

                            x = 0;
                            currentAction = Action.Frontstep;
                            yield return null;
                            currentAction = Action.None;
                            yield return new WaitForSeconds(0.72f);
                        }

                        if (dist < 0 && entity.LastFacedDirection > 0)
                        {
                            x = -1;
                        }
                        else if (dist > 0 && entity.LastFacedDirection < 0)
                        {
                            x = 1;
                        }
                        yield return null;

                        x = 0;
                        currentAction = Action.Backstep;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);
                        dist = DistanceFromTarget();
                        // Far (over 35) leads to a jump attack; 20 to 35 gives Charge 55% or a
                        // jump attack; closer gives Frontstep 27% or Charge.
                        if (Mathf.Abs(dist) > 35)
                        {
                            state = AggressiveState.JumpAttack;
                        }
                        else if (Mathf.Abs(dist) > 20)
                        {
                            if (Random.value < 0.55f)
                            {
                                state = AggressiveState.Charge;
                            }
                            else
                            {
                                state = AggressiveState.JumpAttack;
                            }
                        }
                        else
                        {
                            if (Random.value < 0.27f)
                            {
                                state = AggressiveState.Frontstep;
                            }
                            else
                            {
                                state = AggressiveState.Charge;
                            }
                        }
                        break;
                    // Performs a backstep followed by a jump without turning first. It then picks
                    // a move by distance and restarts the waitTime timer.
                    case AggressiveState.DoubleBackstep:
                        currentAction = Action.Backstep;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);

                        currentAction = Action.Jump;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);
                        allowHurt = true;
                        dist = DistanceFromTarget();
                        if (Mathf.Abs(dist) < 7)
                        {
                            state = AggressiveState.NormalAttack;
                        }
                        else if (Mathf.Abs(dist) > 30)
                        {
                            state = AggressiveState.JumpAttack;
                        }
                        else
                        {
                            state = AggressiveState.Charge;
                        }
                        lastWait = Time.time + waitTime;
                        break;
                    case AggressiveState.Frontstep:
                        dist = DistanceFromTarget();
                        if (dist < 0 && entity.LastFacedDirection > 0)
                        {
                            x = -1;
                        }
                        else if (dist > 0 && entity.LastFacedDirection < 0)
                        {
                            x = 1;
                        }
                        yield return null;

                        x = 0;
                        currentAction = Action.Frontstep;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);
                        dist = DistanceFromTarget();
                        if (Mathf.Abs(dist) < 7)
                        {
                            state = AggressiveState.NormalAttack;
                        }
                        else if (Mathf.Abs(dist) > 20)
                        {
                            state = AggressiveState.JumpAttack;
                        }
                        else
                        {
                            // The two rolls are independent: Backstep 15%, then Charge 25% of the
                            // remaining 85% (about 21%), leaving NormalAttack about 64%.
                            if (Random.value < 0.15f)
                            {
                                state = AggressiveState.Backstep;
                            }
                            else if (Random.value < 0.25f)
                            {
                                state = AggressiveState.Charge;
                            }
                            else
                            {
                                state = AggressiveState.NormalAttack;
                            }
                        }
                        break;
                    default:
                        break;
                }
                yield return null;

                // After every move, if the target is within 5 units and Marduk is within 3 of a
                // wall, it frontsteps away from that wall and forces a Backstep next, overriding
                // the move just chosen.
                dist = DistanceFromTarget();
                if (Mathf.Abs(dist) < 5)
                {
                    if (Mathf.Abs(transform.position.x - roomLeftX) < 3)
                    {
                        x = 1;
                        yield return null;

                        x = 0;
                        currentAction = Action.Frontstep;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);
                        state = AggressiveState.Backstep;
                    }
                    else if (Mathf.Abs(roomRightX - transform.position.x) < 3)
                    {
                        x = -1;
                        yield return null;

                        x = 0;
                        currentAction = Action.Frontstep;
                        yield return null;
                        currentAction = Action.None;
                        yield return new WaitForSeconds(0.72f);
                        state = AggressiveState.Backstep;
                    }
                }
            }
            FSM();
        }

        /// <summary>
        /// Unlike the mammoth, this calls FSM at once, so the fight starts on sight.
        /// </summary>
        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            // Takes the damage source as target on every hit, with no null or self check, even
            // while already aggressive.
            Target = args.DamageInfo.Entity;
            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }

        void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
            BossLifeBar.Instance.Release();
            AudioManager.Instance.PlayMusic("none", Map.AudioSnapshot.Boss, true);

            // Started after StopAllCoroutines, so the delayed drop is not cancelled by it.
            StartCoroutine(DropDelayed(3));
        }

        IEnumerator DropDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Spawns the special pickup at the entity's targetable position and assigns the
            // configured item to it.
            Instantiate(GameManager.Instance.pickupSpecial, entity.TargetablePosition, Quaternion.identity).Item = drop;
        }
        /// <summary>
        /// Starts from the blocks beside Marduk's planet position and steps outward while a cell is
        /// empty (id 0) or holds a building. Each index is then scaled by 0.5 into world x. For
        /// example, the first solid cells at block x 30 and 52 give 15 and 26.
        /// </summary>
        void GetRoomExtremities()
        {
            Vector2i left, right;
            left = right = Region.Instance.GetPlanetPosition(transform.position);
            left.x--;
            right.x++;
            while (Region.Instance.GetBlock(left) == 0 || Region.Instance.GetBuilding(left.x, left.y))
            {
                left.x--;
            }
            roomLeftX = left.x * 0.5f;
            while (Region.Instance.GetBlock(right) == 0 || Region.Instance.GetBuilding(right.x, right.y))
            {
                right.x++;
            }
            roomRightX = right.x * 0.5f;
        }

        public override bool AllowHurt { get { return allowHurt; } }

        /// <summary>
        /// Maps animation or controller input names to the single-frame action.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Normal Attack":
                    return currentAction == Action.NormalAttack;
                case "Charge":
                    return currentAction == Action.Charge;
                case "Jump Attack":
                    return currentAction == Action.JumpAttack;
                case "Backstep":
                    return currentAction == Action.Backstep;
                case "Frontstep":
                    return currentAction == Action.Frontstep;
                case "JumpMove":
                    return currentAction == Action.Jump;
                default:
                    return false;
            }
        }

        public enum State
        {
            None,
            Stay,
            Aggressive
        }
        public enum AggressiveState
        {
            BattleStart,
            Wait,
            NormalAttack,
            Charge,
            JumpAttack,
            Backstep,
            Frontstep,
            DoubleBackstep,
            Jump,
        }

        public enum Action
        {
            None,
            NormalAttack,
            Charge,
            JumpAttack,
            Backstep,
            Frontstep,
            Jump,
        }
    }

}
