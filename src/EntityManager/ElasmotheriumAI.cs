/*
 * Drives an animal mob through Wander, SearchPlaceToSleep, Sleeping and Aggressive states, each
 * run as a coroutine that sets input flags read through GetKey and RunButton. FSM stops every
 * coroutine, clears inputs and starts the coroutine for the current state; each coroutine calls
 * FSM again when its state changes. A sleepiness counter is seeded in Start from the hour and
 * raised by IncreaseSleepiness. It pushes Wander into searching for a sleeping spot and is drained
 * while sleeping. Sight, damage and SetTarget switch to Aggressive, where the mob gores nearby
 * targets and charges distant ones with a timed hitbox, turning back from liquid found by
 * IsWaterOn.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class ElasmotheriumAI : BaseMobAI
    {
        private enum State
        {
            Wander, SearchPlaceToSleep, Sleeping, Aggressive
        }

        /// <summary>
        /// Contact hitbox armed only during a charge. Its Hit event sets hit, which ends the charge
        /// early.
        /// </summary>
        public HitBox hitbox;
        public int runDamage;
        public HitPower runHitPower;
        /// <summary>
        /// Activated when a charge slows below 8 units/s.
        /// </summary>
        public BlockDestructor blockDestructor;
        public bool startAgressive;
        public bool shouldSleep;
        public SFX normalSound;
        public SFX runSound;
        private bool hornAttack;
        private bool grazing;
        private bool preparation;
        private bool hit;
        private bool runAttack;
        private bool afterDamaged;

        /// <summary>
        /// Chunk block where to be checked if will grazing. Value setted during the execution
        /// </summary>
        [HideInInspector]
        public Vector3 grassChecker;
        /// <summary>
        /// Offset captured in Start; grassChecker.x is recomputed from it and the facing direction
        /// before each grazing check.
        /// </summary>
        private float grassCheckerX;

        /// <summary>
        /// Kept within 0..100 by IncreaseSleepiness. A value above 70 moves Wander into
        /// SearchPlaceToSleep.
        /// </summary>
        private int sleepiness;
        /// <summary>
        /// Time.time deadline for the current walk in Wander.
        /// </summary>
        private float time;
        /// <summary>
        /// Horizontal gap to the target measured along the facing direction; it is negative when
        /// the target is on the other side.
        /// </summary>
        private float distance;
        public string currentAttack { get; set; }

        private State currentState;

        public bool RunAttack { get { return runAttack; } }
        
        public override bool IsAggressive
        {
            get
            {
                return currentState == State.Aggressive;
            }
        }

        /// <summary>
        /// Moves the Death subscription to the new target, then forces Aggressive and restarts the
        /// FSM if the mob was not already aggressive.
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
        /// Unless DropTargetDeathIfGone handles the event, it clears the target through the base
        /// setter and returns to Wander.
        /// </summary>
        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Wander;
            FSM();
        }

        /// <summary>
        /// Seeds sleepiness from the hour. At night (before 6 or after 20), 60% start at 70 and the
        /// rest at 0. By day, 90% get 0 and 10% get 60 to 79; adding 1 then gives 1 or 61 to 80.
        /// Only values above 70 start in SearchPlaceToSleep, and only with Normal behavior, so the
        /// night seed of 70 starts in Wander.
        /// </summary>
        private void Start()
        {
            grassCheckerX = grassChecker.x;
            float currentHour = TimeManager.Instance.Hour;
            float random = Random.value;
            if (shouldSleep)
            {
                if (currentHour < 6f || currentHour > 20f)
                {
                    if (random < 0.6f)
                        sleepiness = 70;
                    else
                        sleepiness = 0;
                }
                else
                {
                    if (random < 0.9f)
                        sleepiness = 0;
                    else
                        sleepiness = Random.Range(60, 80);

                    sleepiness++;
                }

                currentState = entity.Behavior == AIBehavior.Normal ? (sleepiness > 70 ? State.SearchPlaceToSleep : State.Wander) : State.Wander;
            }
            else
            {
                currentState = State.Wander;
            }

            vision.PlayerOnSight += WhenSeePlayer;
            
            // FSM runs before the damage, death, hurt, behavior, hit and state handlers are
            // subscribed.
            FSM();

            
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            entity.Hurted += OnHurt;
            entity.BehaviorChange += OnBehaviorChange;
            hitbox.Hit += OnHit;
            entity.StateChange += OnEntityStateChanged;
        }

        /// <summary>
        /// A behavior change restarts the current state's coroutine; for example, Normal to Stay
        /// swaps Wander for Stay.
        /// </summary>
        protected void OnBehaviorChange(AIBehavior behavior)
        {
            this.StopAllCoroutines();
            FSM();
        }

        /// <summary>
        /// Clears every input flag, including hit, so a hit left over from a previous charge does
        /// not carry over.
        /// </summary>
        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            jump = false;
            run = false;
            grazing = false;
            preparation = false;
            hit = false;
            hornAttack = false;
            runAttack = false;
        }

        private void FSM()
        {
            // Also stops IncreaseSleepiness. Only Wander with Normal behavior, or OnDamaged,
            // starts it again.
            this.StopAllCoroutines();

            if (!gameObject.activeInHierarchy)
                return;
            
            ResetInputs();

            // Nothing runs while the entity is Waiting; OnEntityStateChanged calls FSM again once
            // it leaves that state.
            if (entity.CurrentState == Entity.State.Waiting)
                return;

            switch (currentState)
            {
                case State.Wander:
                    switch (entity.Behavior)
                    {
                        case AIBehavior.Normal: StartCoroutine(Wander());
                            StartCoroutine(IncreaseSleepiness());
                            break;
                        case AIBehavior.Stay:
                        case AIBehavior.StayWithFlip: StartCoroutine(Stay()); break;
                    }
                    break;
                case State.SearchPlaceToSleep: StartCoroutine(SearchPlaceToSleep()); break;
                case State.Sleeping: StartCoroutine(Sleeping()); break;
                case State.Aggressive: StartCoroutine(Aggressive()); break;
            }
        }

        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
                FSM();
        }

        /// <summary>
        /// Idles while behavior is not Normal, checking once a second. A return to Normal or a
        /// state change hands control back to FSM.
        /// </summary>
        private IEnumerator Stay()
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
        /// Each pass has an 80% chance to walk and a 70% chance to try grazing. It then plays a
        /// call sound and pauses 3 to 9 s, since the int Range excludes 10.
        /// </summary>
        private IEnumerator Wander()
        {
            yield return new WaitForSeconds(0.3f);

            while (currentState == State.Wander)
            {
                if (sleepiness > 70)
                {
                    currentState = State.SearchPlaceToSleep;
                    break;
                }

                if (Random.value > 0.2f)
                {
                    // A walk lasts 1 to 12 s, with a 15% chance of 6 to 14 s more.
                    time = Time.time + Random.Range(1f, 12f);

                    if (Random.value < 0.15f)
                        time += Random.Range(6f, 14f);


                    // Goes left with 50% chance if IsWaterOn(-9) is false, otherwise right if
                    // IsWaterOn(9) is false; if both are true it stays put. The walk stops early
                    // when liquid is found, checked every 0.5 s.
                    if (Random.value < 0.5f && !IsWaterOn(-9))
                    {
                        x = -1;

                        while (Time.time < time)
                        {
                            if (IsWaterOn(-9))
                                break;

                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    else if (!IsWaterOn(9))
                    {
                        x = 1;

                        while (Time.time < time)
                        {
                            if (IsWaterOn(9))
                                break;

                            yield return new WaitForSeconds(0.5f);
                        }
                    }

                    x = 0;
                }

                if (Random.value < 0.7f)
                {
                    // Mirrors the probe offset by facing direction: grassCheckerX 0.5 gives -0.5
                    // when facing 1 and 0.5 when facing -1.
                    grassChecker.x = entity.LastFacedDirection * grassCheckerX * -1;

                    ChunkBlock checker = Region.Instance.GetChunkBlock(transform.position + grassChecker);

                    // Grazes for 5.4 s only when the probed block's coverage is 4001.
                    if (checker.chunk && checker.chunk.GetCoverage(checker.x, checker.y) == 4001)
                    {
                        grazing = true;

                        if (normalSound)
                        {
                            AudioManager.Instance.SpawnAndPlay(normalSound, this.transform);
                        }

                        yield return new WaitForSeconds(5.4f);
                        grazing = false;
                    }
                }

                if (normalSound)
                {
                    AudioManager.Instance.Spawn(normalSound, this.transform, true).PlayDelayed(Random.Range(0f, 2f));
                }

                    yield return new WaitForSeconds(Random.Range(3, 10));
            }

            FSM();
        }

        /// <summary>
        /// Walks one way, avoiding liquid 9 cells off, and every 0.2 s probes blocks 0.1 below its
        /// position. When every probe finds a solid block it switches to Sleeping.
        /// </summary>
        private IEnumerator SearchPlaceToSleep()
        {
            if (Random.value < 0.5f && !IsWaterOn(-9))
            {
                x = -1;
            }
            else if (!IsWaterOn(9))
            {
                x = 1;
            }

            while (currentState == State.SearchPlaceToSleep)
            {
                // Probe x offsets, in order: -0.25, -0.75, -1.25, +0.25, +0.75, then +0.25 again.
                // Each probe runs only if the previous block id is above 0.
                float xInitBase = this.transform.position.x - 0.25f;
                float yInitBase = this.transform.position.y - 0.1f;

                ChunkBlock checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                if (checker.chunk && checker.chunk.GetBlock(checker.x, checker.y) > 0)
                {
                    xInitBase -= 0.5f;
                    checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                    if (checker.chunk.GetBlock(checker.x, checker.y) > 0)
                    {
                        xInitBase -= 0.5f;
                        checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                        if (checker.chunk.GetBlock(checker.x, checker.y) > 0)
                        {
                            xInitBase = this.transform.position.x + 0.25f;
                            checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                            if (checker.chunk.GetBlock(checker.x, checker.y) > 0)
                            {
                                xInitBase += 0.5f;
                                checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                                if (checker.chunk.GetBlock(checker.x, checker.y) > 0)
                                {
                                    xInitBase -= 0.5f;
                                    checker = Region.Instance.GetChunkBlock(new Vector3(xInitBase, yInitBase));

                                    if (checker.chunk.GetBlock(checker.x, checker.y) > 0)
                                    {
                                        xInitBase = 0f;

                                        currentState = State.Sleeping;
                                    }
                                }
                            }
                        }
                    }
                }  

                // Skips the wait once Sleeping is chosen, so FSM starts it at once.
                if(currentState == State.SearchPlaceToSleep)
                    yield return new WaitForSeconds(0.2f);
            }

            FSM();
        }

        /// <summary>
        /// Wake threshold is 0 to 29. Every 10 s sleepiness drops by 10; for example, from 80 with
        /// threshold 25 it wakes at 20 after 60 s. FSM has stopped IncreaseSleepiness, so
        /// sleepiness does not rise during sleep.
        /// </summary>
        private IEnumerator Sleeping()
        {
            int sleepinessToWakeUp = Random.Range(0, 30);

            while (currentState == State.Sleeping)
            {
                y = -1;

                yield return new WaitForSeconds(10);
                sleepiness -= 10;

                if (sleepiness <= sleepinessToWakeUp)
                {
                    currentState = State.Wander;
                }
            }

            FSM();
        }

        private IEnumerator Aggressive()
        {
            // Random 0 to 2 s delay before the first action.
            yield return new WaitForSeconds(Random.value * 2);

            while (currentState == State.Aggressive)
            {
                if (Target != null)
                {
                    x = 0;

                    // Example: facing 1 with the target 4 units to the left gives -4.
                    distance = (Target.TargetablePosition.x - entity.TargetablePosition.x) * entity.LastFacedDirection;

                    // With the target on the other side, it presses toward it for a frame. Within
                    // 6 units it gores at once; farther away it makes distance positive for the
                    // charge branch. After a gore, distance stays negative, so the distance < 3
                    // branch gores again.
                    if (distance < 0)
                    {
                        x = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;

                        yield return null;

                        if (distance > -6)
                        {
                            hornAttack = true;
                            yield return null;
                            hornAttack = false;
                        }
                        else
                            distance *= -1;

                        x = 0;
                    }

                    // Gores at under 3 units, then recovers for 1.6 s.
                    if (distance < 3)
                    {
                        hornAttack = true;
                        yield return null;
                        hornAttack = false;

                        x = 0;
                        yield return new WaitForSeconds(1.6f);
                    }
                    else
                    {
                        x = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;

                        yield return null;
                        // If liquid lies 14 cells ahead, it runs the other way for 1.5 s and
                        // restarts the pass instead of charging.
                        if (((x < 0) && IsWaterOn(-14)) || ((x > 0) && IsWaterOn(14)))
                        {
                            x *= -1;
                            run = true;

                            yield return new WaitForSeconds(1.5f);
                            run = false;
                            continue;
                        }

                        // Wind-up is 1.2 s, or 0.4 s when afterDamaged is set; the flag is cleared
                        // after each wind-up.
                        preparation = true;
                        yield return new WaitForSeconds(afterDamaged ? 0.4f : 1.2f);
                        preparation = false;
                        afterDamaged = false;
                        run = true;

                        runAttack = true;
                        AudioManager.Instance.SpawnAndPlay(runSound, transform);

                        x = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;
                        // A charge lasts distance/14 + 0.15 s, but at least 1 s: distance 7 gives
                        // 0.65 s, raised to 1 s, while distance 28 gives 2.15 s.
                        float movimentTime = Time.time + (distance / 14) + 0.15f;
                        float activeTime = Time.time + 1;

                        if (activeTime > movimentTime)
                        {
                            movimentTime = activeTime;
                        }
                        float xTarget = x;
                        float xUpdated = x;

                        // Continues while time remains, the target stays on the charge side (or it
                        // is still within the first second), and no liquid lies 14 cells ahead.
                        while (Time.time < movimentTime
                        && (xUpdated == xTarget || (Time.time < activeTime))
                        && ((x < 0 && !IsWaterOn(-14)) || (x > 0 && !IsWaterOn(14))))
                        {
                            yield return null;

                            xUpdated = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;

                            // The hitbox arms 0.2 s into the charge and stays active until the
                            // loop ends.
                            if (!hitbox.IsActive() && Time.time > activeTime - 0.8f)
                                hitbox.Activate(DamageInfoFactory.Create(runDamage, DamageType.Physical, entity, runHitPower));

                            if (hit)
                            {
                                hit = false;
                                break;
                            }

                            // After 1.5 s, horizontal speed below 8 activates blockDestructor; its
                            // direction argument depends on facing and invertedDirection.
                            if (Mathf.Abs(entity.Velocity.x) < 8 && Time.time > activeTime+0.5f)
                            {
                                blockDestructor.Activate(entity.invertedDirection ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0);
                            }

                        }

                        // Ending a charge clears inputs and disarms the hitbox, then rests for 2
                        // s.
                        ResetInputs();
                        hitbox.Deactivate();

                        yield return new WaitForSeconds(2f);
                    }
                }
                else
                {
                    // With no target it falls back to Wander.
                    currentState = State.Wander;
                }
            }

            FSM();
        }

        /// <summary>
        /// Every 10 s it adds 10 before hour 4 or after hour 20, otherwise 1, clamped to 0..100. It
        /// runs until FSM or death stops all coroutines.
        /// </summary>
        private IEnumerator IncreaseSleepiness()
        {
            while (true)
            {
                yield return new WaitForSeconds(10);

                float currentHour = TimeManager.Instance.Hour;

                if (currentHour < 4f || currentHour > 20f)
                {
                    sleepiness += 10;
                }
                else
                {
                    sleepiness++;
                }

                sleepiness = Mathf.Clamp(sleepiness, 0, 100);
            }
        }

        /// <summary>
        /// Reacts only while not aggressive, and only to damage with a source entity.
        /// IncreaseSleepiness is started after FSM so that FSM's StopAllCoroutines does not end it.
        /// </summary>
        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            if (currentState != State.Aggressive)
            {
                if (args.DamageInfo.Entity != null)
                {
                    Target = args.DamageInfo.Entity;
                    currentState = State.Aggressive;
                    FSM();

                    if (shouldSleep)
                        StartCoroutine(IncreaseSleepiness());
                }
            }
        }

        /// <summary>
        /// Being hurt restarts the current state's coroutine from its beginning with inputs
        /// cleared.
        /// </summary>
        private void OnHurt(object sender, DamageInfoEventArgs args)
        {
            FSM();
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
            hitbox.Deactivate();
        }

        /// <summary>
        /// A sleeping mob ignores the player.
        /// </summary>
        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive && currentState != State.Sleeping)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        private void OnHit(Collider2D collider, HurtBox hurtbox)
        {
            hit = true;
        }

        /// <summary>
        /// Scans 8 cells in the column distance cells to the side, from one row above the entity's
        /// block down to six rows below it. A cell with no solid block, or with a building, yields
        /// true if its liquid is neither None nor Water, or its mass exceeds 120 (&amp;&amp; binds
        /// first).
        /// </summary>
        private bool IsWaterOn(int distance)
        {
            ChunkBlock checker = Region.Instance.GetChunkBlock(base.transform.position);
            checker.y++;

            for (int i = 0; i <= 7; i++)
            {
                if (Region.Instance.GetBlock(checker.chunk, checker.x + distance, checker.y - i) <= 0 || Region.Instance.GetBuilding(checker.chunk, checker.x + distance, checker.y - i))
                {
                    LiquidBlock liquidBlock = Region.Instance.GetLiquid(checker.chunk, checker.x + distance, checker.y - i);

                    if (liquidBlock.id != LiquidID.None && liquidBlock.id != LiquidID.Water || liquidBlock.mass > 120)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports the run flag, which is set by the charge and by the retreat from liquid.
        /// </summary>
        public override bool RunButton { get { return run; } }

        public override bool GetKey(string key)
        {
            if (key == "Horn Attack")
                return hornAttack;

            if (key == "Jump")
                return jump;

            if (key == "Grazing")
                return grazing;

            if (key == "Preparation")
                return preparation;

            return false;
        }
    }
}
