/*
 * Drives a mammoth mob by setting virtual inputs (x, run and a chosen attack) that other code
 * reads through RunButton and GetKey. It has two states, Wander and Aggressive. FSM stops every
 * coroutine and starts the one that matches the state. Each coroutine loops while its state holds
 * and calls FSM when it ends, so a state change made elsewhere takes effect once the running loop
 * next checks it. Seeing the player, taking a hit or a call to SetTarget moves the mammoth to
 * Aggressive. The target's death or a lost target sends it back to Wander.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{

    public class MammothAI : BaseMobAI
    {

        public HitPower tuskHitPower;
        public HitPower stompHitPower;
        /// <summary>
        /// Seconds added to Time.time when an attack is chosen. From half this long before
        /// cooldownTimer ends, the mammoth may approach and stomp again; tusk and stone attacks
        /// wait for the full cooldown. For example, with 4 and an attack at t=10, cooldownTimer is
        /// 14: stomps are allowed from t=12 and tusk or stone attacks from t=14.
        /// </summary>
        public float attackCooldoown;
        [Space]
        public SFX sound;

        // Privates.
        enum State
        {
            Wander,
            Aggressive
        }

        /// <summary>
        /// The attack requested during the current 0.2 s aggressive tick. It is reset to None at
        /// the top of every tick, so GetKey reports an attack for one tick only.
        /// </summary>
        enum MammothAttack
        {
            None,
            TuskAttack,
            Stomp1,
            Stomp2,
            Stomp3,
            StoneAttack,
        }

        /// <summary>
        /// Stall detection: while the mammoth walks toward the target but stays within 1.5 units of
        /// lastPosition, timeInPlace accumulates elapsed seconds, and past 0.45 s it forces a tusk
        /// attack.
        /// </summary>
        Vector3 lastPosition;
        float timeInPlace;
        MammothAttack currentAttack;

        /// <summary>
        /// Time.time at which the current wander walk ends.
        /// </summary>
        float time;
        float cooldownTimer;
        /// <summary>
        /// Horizontal distance to the target only; height differences are ignored.
        /// </summary>
        float distance;

        State currentState;

        public override bool IsAggressive { get { return currentState == State.Aggressive; } }

        /// <summary>
        /// Unsubscribes from the old target's Death before the base class replaces it, then
        /// subscribes to the new target. The FSM restarts only when the mammoth was not already
        /// aggressive; otherwise the running Aggressive loop simply reads the new target on its
        /// next tick.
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
        /// When DropTargetDeathIfGone returns true, the handler does nothing more. Otherwise it
        /// clears the target through the base method, which skips this override's subscription and
        /// its switch to Aggressive, and resumes wandering.
        /// </summary>
        void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Wander;
            FSM();
        }

        /// <summary>
        /// Starts wandering first, then subscribes to the entity, vision and state events that can
        /// move it into Aggressive or restart the FSM.
        /// </summary>
        void Start()
        {
            currentState = State.Wander;
            FSM();
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            vision.PlayerOnSight += WhenSeePlayer;
            entity.StateChange += OnEntityStateChanged;
        }

        /// <summary>
        /// Restarts the current state's coroutine whenever the entity leaves the Waiting state.
        /// </summary>
        void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            {
                FSM();
            }
        }

        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            run = false;
        }

        /// <summary>
        /// A simple finite state machine with the boss behavior.
        /// </summary>
        void FSM()
        {
            // Stopping everything first keeps a single behavior coroutine running; it also stops
            // any other coroutine on this component. Unity cannot start coroutines on an inactive
            // object, hence the early return.
            StopAllCoroutines();
            if (!gameObject.activeInHierarchy)
                return;

            ResetInputs();

            switch (currentState)
            {
                case State.Wander:
                    // Any other behavior starts no coroutine, so the mammoth idles until something
                    // calls FSM again.
                    switch (entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            StartCoroutine(Wander());
                            break;
                        case AIBehavior.Stay:
                        case AIBehavior.StayWithFlip:
                            StartCoroutine(Stay());
                            break;
                        default:
                            break;
                    }
                    break;
                case State.Aggressive:
                    StartCoroutine(Aggressive());
                    break;
                default:
                    break;
            }
        }

        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
            }
        }

        /// <summary>
        /// Polls once a second, reusing one WaitForSeconds, until the behavior becomes Normal or
        /// the state leaves Wander; FSM then picks the matching coroutine.
        /// </summary>
        IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1);

            ResetInputs();
            while (currentState == State.Wander && entity.Behavior != AIBehavior.Normal)
            {
                yield return time;
            }
            FSM();
        }

        /// <summary>
        /// Each cycle has an 80% chance to walk for 1 to 12 s, with a 15% chance of 6 to 14 s more.
        /// The walk goes left on a 50% roll when the column 12 blocks left passes IsWaterOn.
        /// Otherwise it goes right if the right column is clear, or it stands still this cycle. The
        /// walk is rechecked every 0.5 s and stops early when IsWaterOn turns true ahead.
        /// </summary>
        IEnumerator Wander()
        {
            yield return new WaitForSeconds(2);
            while (currentState == State.Wander)
            {
                if (Random.value > 0.2f)
                {
                    time = Time.time + Random.Range(1f, 12f);
                    if (Random.value < 0.15f)
                    {
                        time += Random.Range(6, 14f);
                    }

                    if (Random.value < 0.5f && !IsWaterOn(-12))
                    {
                        x = -1;
                        while (Time.time < time)
                        {
                            if (IsWaterOn(-12))
                            {
                                break;
                            }
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    else if (!IsWaterOn(12))
                    {
                        x = 1;
                        while (Time.time < time)
                        {
                            if (IsWaterOn(12))
                            {
                                break;
                            }
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    x = 0;
                }

                if (Random.value < 0.3f)
                {
                    AudioManager.Instance.SpawnAndPlay(sound, transform);
                }

                // The integer overload of Random.Range excludes its maximum, so the pause lasts 3
                // to 9 whole seconds.
                yield return new WaitForSeconds(Random.Range(3, 10));
            }
            FSM();
        }

        IEnumerator Aggressive()
        {
            // A random 0 to 2 s delay before the first tick.
            yield return new WaitForSeconds(Random.value * 2);

            lastPosition = transform.position;
            timeInPlace = 0;

            float lastTime = Time.time;
            while (currentState == State.Aggressive)
            {
                currentAttack = MammothAttack.None;

                x = 0;
                if (Target != null)
                {
                    run = true;

                    distance = Mathf.Abs(Target.TargetablePosition.x - entity.TargetablePosition.x);
                    int direction = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;

                    // Approaches only when the target is more than 6 units away, or more than 2.5
                    // away while the mammoth faces the other way. At distance 4 and facing the
                    // target it stands still; facing away, it steps toward the target, which turns
                    // it around.
                    if (Time.time > cooldownTimer - attackCooldoown / 2)
                    {
                        if (distance > 6 || (distance > 2.5f && direction != entity.LastFacedDirection))
                        {
                            x = direction;
                            if (Vector3.Distance(lastPosition, transform.position) < 1.5f)
                            {
                                timeInPlace += (Time.time - lastTime);
                            }
                            else
                            {
                                timeInPlace = 0;
                                lastPosition = transform.position;
                            }
                        }
                    }

                    if (distance < 2.5f && Time.time > cooldownTimer - attackCooldoown / 2)
                    {
                        entity.SetVelocityX(0);
                        // The integer Random.Range returns 1, 2 or 3, so each stomp variant has a
                        // one-in-three chance.
                        switch (Random.Range(1, 4))
                        {
                            case 1:
                                currentAttack = MammothAttack.Stomp1;
                                break;
                            case 2:
                                currentAttack = MammothAttack.Stomp2;
                                break;
                            case 3:
                                currentAttack = MammothAttack.Stomp3;
                                break;
                        }

                        if (Random.value < 0.5f)
                        {
                            AudioManager.Instance.SpawnAndPlay(sound, transform);
                        }

                        timeInPlace = 0;
                        cooldownTimer = Time.time + attackCooldoown;
                    }
                    else if (timeInPlace > 0.45f || distance < 7 && Time.time > cooldownTimer)
                    {
                        entity.SetVelocityX(0);
                        currentAttack = MammothAttack.TuskAttack;
                        timeInPlace = 0;
                        cooldownTimer = Time.time + attackCooldoown;
                    }
                    else if (distance > 10 && Time.time > cooldownTimer && UnityEngine.Random.value < 0.25f)
                    {
                        entity.SetVelocityX(0);
                        currentAttack = MammothAttack.StoneAttack;
                        timeInPlace = 0;
                        cooldownTimer = Time.time + attackCooldoown;
                    }

                    lastTime = Time.time;
                    yield return new WaitForSeconds(0.2f);
                }
                else
                {
                    // With no target the loop ends on its next check, and FSM then starts
                    // wandering.
                    currentState = State.Wander;
                }
            }
            FSM();
        }

        void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            // A first hit from another entity makes the mammoth aggressive toward it; hits with no
            // source entity, or from the mammoth itself, are ignored.
            if (currentState != State.Aggressive && args.DamageInfo.Entity != null && args.DamageInfo.Entity != entity && currentState != State.Aggressive)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                AudioManager.Instance.SpawnAndPlay(sound, transform);
                FSM();
            }
        }

        /// <summary>
        /// Clears the inputs and stops all behavior coroutines, so the dead mammoth no longer moves
        /// or attacks.
        /// </summary>
        void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
        }

        /// <summary>
        /// Scans the column `distance` blocks to the side, from one block above the mammoth's block
        /// down to 8 below it (9 cells). In cells that are empty (id 0 or less) or hold a building,
        /// it returns true for any liquid other than None or Water, or for any liquid whose mass
        /// exceeds 130. For example, water of mass 100 gives false, water of mass 200 gives true,
        /// and any other liquid gives true.
        /// </summary>
        bool IsWaterOn(int distance)
        {
            ChunkBlock cBlock = Region.Instance.GetChunkBlock(transform.position);

            cBlock.y++;
            for (int i = 0; i <= 8; i++)
            {
                if (Region.Instance.GetBlock(cBlock.chunk, cBlock.x + distance, cBlock.y - i, false) <= 0 || Region.Instance.GetBuilding(cBlock.chunk, cBlock.x + distance, cBlock.y - i))
                {
                    LiquidBlock current = Region.Instance.GetLiquid(cBlock.chunk, cBlock.x + distance, cBlock.y - i);
                    if ((current.id != LiquidID.None && current.id != LiquidID.Water) || current.mass > 130)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool RunButton { get { return run; } }

        /// <summary>
        /// Maps input names to the current flags; each attack name is true only for the tick in
        /// which that attack was chosen.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Run":
                    return run;
                case "Tusk Attack":
                    return currentAttack == MammothAttack.TuskAttack;
                case "Stomp Attack":
                    return currentAttack == MammothAttack.Stomp1;
                case "Stomp2 Attack":
                    return currentAttack == MammothAttack.Stomp2;
                case "Stomp3 Attack":
                    return currentAttack == MammothAttack.Stomp3;
                case "Stone Attack":
                    return currentAttack == MammothAttack.StoneAttack;
                default:
                    return false;
            }
        }
    }

}
