/*
 * Drives a bat mob as a coroutine state machine that flies about, perches to sleep, chases a
 * target or an attractor, and returns home after a chase. FSM is the single entry point for every
 * change of state: it stops whatever coroutine is running, clears the inputs and starts the
 * coroutine for currentState. Each coroutine loops while currentState keeps its value and then
 * calls FSM again, so changing the state from inside a loop hands control to the next state. Event
 * handlers for sight, damage, hits, death, target death and perch changes set currentState and
 * call FSM directly. While the entity is in its Waiting state no coroutine runs until
 * OnEntityStateChanged sees it leave Waiting.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager
{
    public class BatAI : BaseMobAI
    {
        /// <summary>
        /// Used both as the pause after a landed hit in Aggressive and as the base of the
        /// randomised attack cooldown in PursueAttractor.
        /// </summary>
        public float attackDelay;
        /// <summary>
        /// Recoil applied after a landed hit: its x is signed away from the target and its y is
        /// used as given.
        /// </summary>
        public Vector2 attackHitSpeed;
        public HurtBox hurtbox;
        public HitBox hitbox;
        public int damage;
        public HitPower hitPower;
        public Vision awakeVision;

        /// <summary>
        /// Time stamp before which PursueAttractor will not start another pause; compared with
        /// Time.time.
        /// </summary>
        float attackTimer;
        /// <summary>
        /// sleeping and wakeup are reported through GetKey; hit is set by OnHit and consumed by
        /// Aggressive; death stops OnHit from restarting the state machine.
        /// </summary>
        bool sleeping, wakeup, hit, death;
        /// <summary>
        /// lastPosition and lastPosTime hold the last place the bat moved at least 1 unit from, and
        /// when that happened, so that PursueAttractor can tell when it is stuck.
        /// </summary>
        Vector3 lastPosition;
        float lastPosTime;
        
        /// <summary>
        /// Chosen perch: sleepPos is its world position, and landingSpot and landing are set only
        /// when the perch belongs to a landable item rather than a solid block.
        /// </summary>
        bool validSleepPos;
        Vector2 sleepPos;
        LandingSpot landingSpot;
        ILanding landing;

        State currentState;
        enum State
        {
            Fly,
            SearchPlaceToSleep,
            Sleeping,
            Aggressive,
            PursueAttractor,
            BackToPosition
        }

        /// <summary>
        /// Also clears the sleeping and wakeup flags, so each FSM transition reports awake until
        /// Sleeping or DoAwakeScreaming sets a flag again.
        /// </summary>
        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            sleeping = false;
            wakeup = false;
        }

        public override bool IsAggressive { get { return currentState == State.Aggressive; } }

        public override void SetTarget(Entity entity)
        {
            // The old target's Death handler is removed before the base call replaces it, so a bat
            // never stays subscribed to a target it no longer has.
            if(target != null)
            {
                target.Death -= OnTargetDeath;
            }
            base.SetTarget(entity);
            
            if (target)
            {
                target.Death += OnTargetDeath;
            }

            // FSM runs only when the state actually changes, so retargeting during a chase does
            // not restart the Aggressive coroutine.
            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }

        void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            // Returns early when DropTargetDeathIfGone returns true; otherwise base.SetTarget is
            // used instead of this override, because the override would force the state back to
            // Aggressive.
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Fly;
            FSM();
        }

        /// <summary>
        /// Underground or on an internal map the bat flies 30% of the time; on the surface it flies
        /// only at hour 6 or earlier, or 22 or later, otherwise it looks for a perch.
        /// </summary>
        void Start()
        {
            float currentHour = TimeManager.Instance.Hour;
            bool tryFly;
            // Internal maps and anything below surface level count as underground, where the hour
            // is ignored and a 30% roll decides.
            if(Region.Instance.MapType == Map.MapType.Internal || Region.Instance.GetPlanetPosition(transform.position).y < Region.Instance.surfaceLevel)
            {
                tryFly = Random.value < 0.3f;
            }
            else
            {
                tryFly = currentHour <= 6 || currentHour >= 22;
            }

            // Only a Normal behaviour may start flying; every other case begins by looking for a
            // perch.
            if (tryFly && entity.Behavior == AIBehavior.Normal) currentState = State.Fly;
            else currentState = State.SearchPlaceToSleep;


            vision.PlayerOnSight += WhenSeePlayer;
            awakeVision.PlayerOnSight += AwakeScreaming;

            entity.Damaged += Damaged;
            entity.Death += OnDeath;
            hitbox.Hit += OnHit;
            // A bat that starts out looking for a perch is put in the Normal entity state, which
            // keeps FSM from returning early on Waiting.
            if (currentState == State.SearchPlaceToSleep)
            {
                entity.CurrentState = Entity.State.Normal;
            }
            // Subscribed last, so the state set above does not reach OnEntityStateChanged.
            entity.StateChange += OnEntityStateChanged;

            FSM();
        }

        void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if(previous == Entity.State.Waiting && current != Entity.State.Waiting)
            {
                FSM();
            }
        }

        void FSM()
        {
            // Stopping all coroutines first ensures that at most one state coroutine runs,
            // including the one that called FSM.
            StopAllCoroutines();
            // Unity cannot start coroutines on an inactive object, so nothing is scheduled then.
            if (!gameObject.activeInHierarchy) return;
            ResetInputs();

            // Waiting is the state Sleeping ends in; FSM starts nothing until OnEntityStateChanged
            // sees the entity leave it.
            if (entity.CurrentState == Entity.State.Waiting)
            {
                return;
            }

            switch (currentState)
            {
                default:
                    return;
                case State.Fly:
                    StartCoroutine(Fly());
                    return;
                case State.SearchPlaceToSleep:
                    StartCoroutine(SearchPlaceToSleep());
                    break;
                case State.Sleeping:
                    StartCoroutine(Sleeping());
                    break;
                case State.Aggressive:
                    StartCoroutine(Aggressive());
                    break;
                case State.PursueAttractor:
                    StartCoroutine(PursueAttractor());
                    break;
                case State.BackToPosition:
                    StartCoroutine(BackToPosition());
                    break;
            }
        }


        IEnumerator Fly()
        {
            // The hitbox is armed while flying, so a bat can damage whatever it bumps into;
            // Sleeping disarms it.
            hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, entity, hitPower, null));
            if (transform.parent)
            {
                transform.SetParent(null);
            }
            // Waits frame by frame until the player entity exists.
            while(GameManager.Instance.player.Entity == null)
            {
                yield return null;
            }
            // The direction is picked once per flight, toward the player's side at that moment.
            x = GameManager.Instance.player.Entity.transform.position.x > transform.position.x ? 1 : -1;
            while (currentState == State.Fly)
            {
                // Roll split: below 0.3 gives 1, 0.3 to 0.6 gives -1, 0.6 to 0.8 gives 0.6, and
                // the rest gives -0.6, so the full values come up 60% of the time.
                float roll = Random.value;
                if (roll < 0.3f)
                {
                    y = 1;
                }
                else if (roll < 0.6f)
                {
                    y = -1;
                }
                else if (roll < 0.8f)
                {
                    y = 0.6f;
                }
                else
                {
                    y = -0.6f;
                }
                
                yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                var pos = Region.Instance.GetPlanetPosition(transform.position);
                bool trySleep = true;

                // Water within 3 cells below, or any solid block 1 to 3 cells below, forces y to 1
                // for 0.25 s, so the bat stays clear of liquid and the ground.
                if (IsWaterBelow())
                {
                    trySleep = false;
                }
                else
                {
                    for (int z = pos.y - 1; z >= pos.y - 3; z--)
                    {
                        if(Region.Instance.GetBlock(new Vector2i(pos.x, z)) > 0)
                        {
                            trySleep = false;
                            break;
                        }
                    }
                }

                if (!trySleep)
                {
                    y = 1;
                    yield return new WaitForSeconds(0.25f);
                }


                float hour = TimeManager.Instance.Hour;
                // Daylight above surface level ends the flight; the hour bounds are the inverse of
                // the test in Start, so the two agree on when flying is allowed.
                if (hour > 6 && hour < 22 && pos.y > Region.Instance.surfaceLevel)
                {
                    currentState = State.SearchPlaceToSleep;
                }

                // An attractor overrides the daylight check because it is tested last.
                CheckAttractor();
                if (attractor)
                    currentState = State.PursueAttractor;
            }
            FSM();
        }


        IEnumerator PursueAttractor()
        {
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            // Drawn once per pursuit, so different bats hover at different distances from the same
            // attractor.
            float minDistance = Random.Range(0.3f, 1.5f);

            while (currentState == State.PursueAttractor)
            {
                if (!attractor)
                {
                    currentState = State.Fly;
                    break;
                }

                // The gap is measured from a point 0.4 ahead of the facing direction and scaled by
                // 0.7; for example, an attractor at 5 and a bat at 3 facing +1 gives (5 - 3.4) ×
                // 0.7 = 1.12, which is clamped to 1.
                x = Mathf.Clamp((attractor.transform.position.x - (entity.transform.position.x + (entity.LastFacedDirection * 0.4f))) * 0.7f, -1, 1);
                y = Mathf.Clamp((attractor.transform.position.y - entity.transform.position.y) * 0.7f, -1, 1);

                float xDiffAbs = Mathf.Abs(attractor.transform.position.x - entity.transform.position.x);

                // lastPosTime advances only after a move of more than 1 unit, so it records when
                // the bat last made real progress.
                if (Vector3.Distance(entity.transform.position, lastPosition) > 1f)
                {
                    lastPosition = entity.transform.position;
                    lastPosTime = Time.time;
                }

                // Within 2.2 units horizontally the bat drops until grounded and then holds its
                // height.
                if (xDiffAbs < 2.2f)
                {
                    if (entity.Grounded)
                    {
                        y = 0;
                    }
                    else
                    {
                        y = -1;
                    }
                }

                // When closer than minDistance, a bat facing away sets x toward the attractor for
                // one frame, which turns it, and a bat already facing it sets x to 0.
                if (xDiffAbs < minDistance)
                {
                    float dif = attractor.transform.position.x - entity.transform.position.x;

                    if (dif < 0f && entity.LastFacedDirection > 0)
                    {
                        x = -1;
                        yield return null;
                        continue;
                    }
                    else if (dif > 0f && entity.LastFacedDirection < 0)
                    {
                        x = 1;
                        yield return null;
                        continue;
                    }

                    else
                    {
                        x = 0f;
                    }
                }

                // Stuck rule: more than 2 units from the attractor with no 1-unit move for 2.5 s
                // makes it jump up in a random direction for 0.35 s.
                if (Vector3.Distance(attractor.transform.position, entity.transform.position) > 2f && Time.time - lastPosTime > 2.5f)
                {
                    x = Random.value < 0.5f ? -1 : 1;
                    y = 1;

                    yield return new WaitForSeconds(0.35f);
                }
                else
                {
                    // When fully still and off cooldown, the next cooldown is drawn from 0.5 to
                    // 1.5 times attackDelay (for example 1 to 3 s for a delay of 2) and the bat
                    // pauses 1.33 s.
                    if (x == 0 && y == 0 && attackTimer < Time.time)
                    {
                        attackTimer = Time.time + (Random.Range(attackDelay * 0.5f, attackDelay * 1.5f));
                        yield return new WaitForSeconds(1.33f);
                    }

                    // Overwritten without touching lastPosTime, so the distance test above
                    // compares against the previous pass.
                    lastPosition = entity.transform.position;
                    yield return new WaitForSeconds(0.5f);
                }
            }

            FSM();
        }


        IEnumerator SearchPlaceToSleep()
        {
            if (transform.parent != null)
            {
                transform.SetParent(null);
            }

            while (currentState == State.SearchPlaceToSleep)
            {
                // Cleared on every pass, so values from the wandering phase do not carry into the
                // approach.
                ResetInputs();
                CheckAttractor();
                if (attractor)
                {
                    currentState = State.PursueAttractor;
                    break;
                }

                if (!validSleepPos)
                {
                    SearchBlockToSleep();
                }

                if (validSleepPos)
                {
                    // The approach to a perch gets 8 seconds; if it has not arrived by then, the
                    // outer loop runs again with the same perch still marked valid.
                    float timer = Time.time + 8;
                    while (Time.time < timer && validSleepPos)
                    {
                        // On arrival, the spot is checked again for other entities within 0.25; if
                        // one is there, the perch is dropped and a new search follows.
                        if (Vector2.Distance(transform.position, sleepPos) < 0.6f)
                        {
                            if (!ValidateSleepPos())
                            {
                                validSleepPos = false;
                                break;
                            }
                            x = 0;
                            y = 0;

                            if (landingSpot)
                            {
                                // The -1.1 offset matches the one SearchBlockToSleep subtracts
                                // from the spot's y when it computes sleepPos.
                                landingSpot.Occupy(transform, new Vector2(0, -1.1f));
                            }
                            else
                            {
                                transform.position = sleepPos;
                            }

                            currentState = State.Sleeping;
                            break;
                        }
                        // x and y are the clamped offsets to the perch (±0.5 and ±0.7), so they
                        // shrink as the bat closes in.
                        y = Mathf.Clamp(sleepPos.y - transform.position.y, -0.7f, 0.7f);
                        x = Mathf.Clamp(sleepPos.x - transform.position.x, -0.5f, 0.5f);

                        yield return new WaitForSeconds(0.2f);
                    }
                }
                else
                {
                    if (Random.value > 0.5f)
                    {
                        x = 1;
                    }
                    else
                    {
                        x = -1;
                    }

                    // No perch was found, so the bat wanders for 2 to 5 seconds in one random
                    // direction before it searches again.
                    var timer = Time.time + Random.Range(2f, 5f);

                    // Resetting to the origin makes the first stuck test compare against the world
                    // origin.
                    lastPosition = Vector3.zero;

                    do
                    {
                        // Stuck handling: while horizontal progress stays under 1 unit, y flips
                        // sign after waits of 0.4, 0.8, 1.2 s and so on until the bat gets past.
                        if (Mathf.Abs(lastPosition.x - transform.position.x) < 1f)
                        {
                            y = -1;
                            float time = 0.4f;
                            do
                            {
                                lastPosition = transform.position;
                                yield return new WaitForSeconds(time);
                                y *= -1;
                                time += 0.4f;
                            } while (Mathf.Abs(lastPosition.x - transform.position.x) < 1f);
                        }
                        else
                        {
                            y = Random.Range(0.3f, 0.6f);
                            yield return new WaitForSeconds(0.4f);
                            var pos = Region.Instance.GetPlanetPosition(transform.position);
                            bool onGround = true;

                            // Despite its name, onGround ends up true only when the 3 cells below
                            // are empty; in that case y is negated to dip, and otherwise y is set
                            // to 1 to climb.
                            for (int z = pos.y - 1; z >= pos.y - 3; z--)
                            {
                                if (Region.Instance.GetBlock(new Vector2i(pos.x, z)) > 0)
                                {
                                    onGround = false;
                                    break;
                                }
                            }

                            if (onGround)
                            {
                                y *= -1;
                            }
                            else
                            {
                                y = 1f;
                            }
                        }

                        lastPosition = transform.position;

                        yield return new WaitForSeconds(0.4f);
                    }
                    while (timer > Time.time);
                }
            }

            FSM();
        }

        IEnumerator Sleeping()
        {
            // The hitbox is turned off so that a perched bat deals no contact damage.
            hitbox.Deactivate();
            sleeping = true;
            yield return new WaitForSeconds(2);
            // After 2 s the entity is parked in Waiting; FSM stays idle until WakeUp, Damaged or
            // DoAwakeScreaming moves it back to Normal.
            entity.CurrentState = Entity.State.Waiting;
        }

        IEnumerator Aggressive()
        {
            // Recorded again each time the coroutine starts, and FSM restarts it after every
            // landed hit, so the leash distance is measured from the latest restart.
            startAgressivePosition = entity.TargetablePosition;

            hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, entity, hitPower, null));
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            while (currentState == State.Aggressive)
            {
                if (!Target)
                {
                    currentState = State.Fly;
                }
                else
                {
                    // A landed hit makes the bat recoil away from the target and pause for
                    // attackDelay before it closes in again.
                    if (hit)
                    {
                        hit = false;
                        if (DistanceFromTarget() < 0)
                        {
                            x = attackHitSpeed.x;
                        }
                        else
                        {
                            x = -attackHitSpeed.x;
                        }
                        y = attackHitSpeed.y;

                        entity.Velocity = Vector2.zero;
                        yield return new WaitForSeconds(attackDelay);
                    }
                    Vector2 pos;
                    pos.x = Target.TargetablePosition.x - entity.TargetablePosition.x;
                    pos.y = Target.TargetablePosition.y - entity.TargetablePosition.y;

                    x = Mathf.Clamp(pos.x, -1, 1);
                    // Upward pursuit is allowed at full strength, but descent is capped at 0.7.
                    y = Mathf.Clamp(pos.y, -0.7f, 1);

                    // Over water, y is replaced by a small random climb, so the bat stays in the
                    // air instead of diving to a target in liquid.
                    if (IsWaterBelow())
                    {
                        y = Random.Range(0.1f, 0.5f);
                    }
                    yield return new WaitForSeconds(0.2f);
                }

                // Leash check: once the bat is more than maxAgressiveDistance from where the chase
                // began, it stops following and unsubscribes from the target's death before
                // clearing Target.
                if (Vector3.Distance(entity.TargetablePosition, startAgressivePosition) > maxAgressiveDistance)
                {
                    currentState = State.BackToPosition;
                    if (target != null)
                        target.Death -= OnTargetDeath;
                    Target = null;
                    break;
                }
            }

            FSM();
        }

        IEnumerator BackToPosition()
        {
            // BackToPosition lasts at most 4 seconds and then falls back to Fly.
            float timer = Time.time + 4f;
            if (transform.parent)
            {
                transform.SetParent(null);
            }
            // The direction toward the start of the chase is chosen once, and only the vertical
            // roll changes after that.
            x = startAgressivePosition.x > entity.TargetablePosition.x ? 1 : -1;
            while (currentState == State.BackToPosition)
            {
                float roll = Random.value;
                if (roll < 0.3f)
                {
                    y = 1;
                }
                else if (roll < 0.6f)
                {
                    y = -1;
                }
                else if (roll < 0.8f)
                {
                    y = 0.6f;
                }
                else
                {
                    y = -0.6f;
                }


                yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                var pos = Region.Instance.GetPlanetPosition(transform.position);
                bool trySleep = true;

                if (IsWaterBelow())
                {
                    trySleep = false;
                }
                else
                {
                    for (int z = pos.y - 1; z >= pos.y - 3; z--)
                    {
                        if (Region.Instance.GetBlock(new Vector2i(pos.x, z)) > 0)
                        {
                            trySleep = false;
                            break;
                        }
                    }
                }

                if (!trySleep)
                {
                    y = 1;
                    yield return new WaitForSeconds(0.25f);
                }

                CheckAttractor();
                if (attractor)
                    currentState = State.PursueAttractor;

                if (Time.time > timer)
                {
                    currentState = State.Fly;
                }
            }

            FSM();
        }

        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            // Only bats that are aggressive and either flying or looking for a perch react to
            // sight; sleeping bats rely on awakeVision through AwakeScreaming.
            if (!entity.aggressive) return;
            if (currentState == State.Fly || currentState == State.SearchPlaceToSleep)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        void Damaged(object sender, DamageInfoEventArgs args)
        {
            // Damage takes effect only when the bat has no target, so a new attacker does not
            // replace an existing target; it also brings a sleeping bat out of Waiting.
            if (Target == null && args.DamageInfo.Entity != null)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                entity.CurrentState = Entity.State.Normal;
                FSM();
            }
        }

        void OnHit(Collider2D collider, HurtBox hurtbox)
        {
            // Setting hit before FSM means the restarted Aggressive coroutine begins with the
            // recoil branch.
            hit = true;
            if (Target == null && hurtbox.entity != null)
            {
                Target = hurtbox.entity;
                currentState = State.Aggressive;
            }
            // Not restarted after death, or while returning home, so a hit cannot pull the bat
            // back into a chase it has left.
            if (!death && currentState != State.BackToPosition)
            {
                FSM();
            }
        }

        void OnDeath(object sender, DamageInfoEventArgs args)
        {
            death = true;
            hitbox.Deactivate();
            ResetInputs();
            // No FSM call follows, so the bat stays inert from here on.
            StopAllCoroutines();
        }

        /// <summary>
        /// Writes only to the perch fields: the local x and y are grid offsets that hide the fields
        /// of the same name.
        /// </summary>
        void SearchBlockToSleep()
        {
            var pos = Region.Instance.GetPlanetPosition(transform.position);
            int x = 0;
            int step = 0;

            while (x >= -6)
            {
                for (int y = 0; y < 15; y++)
                {
                    // A solid cell counts as a ceiling when the cells 1 and 2 below it are empty
                    // in its column and both neighbour columns and no other entity is near the
                    // hanging point; sleepPos is then two cells below the block.
                    if (Region.Instance.GetBlock(new Vector2i(pos.x + x, pos.y + y)) > 0)
                    {
                        bool validated = true;
                        for (int nx = x - 1; nx <= x + 1; nx++)
                        {
                            for (int ny = y - 1; ny >= y - 2; ny--)
                            {
                                if (Region.Instance.GetBlock(new Vector2i(pos.x + nx, pos.y + ny)) > 0)
                                {
                                    validated = false;
                                    break;
                                }
                            }
                            if (!validated) break;

                            if (GameManager.Instance.HaveAnyEntityNearby(Region.Instance.GetWorldCoordinates(pos.x + x, pos.y + y - 2), 0.5f, 1f, entity))
                            {
                                validated = false; 
                                break;
                            }
                        }
                        if (validated)
                        {
                            sleepPos = Region.Instance.GetWorldCoordinates(pos.x + x, pos.y + y - 2);
                            validSleepPos = true;
                            landingSpot = null;
                            return;
                        }
                    }
                    else
                    {
                        // A non-solid cell can still be a perch when its registered item is
                        // landable and has a free spot; the bat then subscribes to the landing's
                        // Changed event so that disturbances wake it.
                        var blockItem = Region.Instance.GetRegisteredBlock(new Vector2i(pos.x + x, pos.y + y));
                        if(blockItem.worldItem != null && blockItem.worldItem.IsLandable && blockItem.worldItem.landing.HaveFreeSpot)
                        {
                            landing = blockItem.worldItem.landing;
                            landingSpot = landing.GetRandomSpot();
                            sleepPos = new Vector2(landingSpot.transform.position.x, landingSpot.transform.position.y - 1.1f);
                            validSleepPos = true;
                            landing.Changed += WakeUp;
                            return;
                        }
                    }
                }

                step++;

                // step goes 1,2,3,...; x steps 0 → -1 → 1 → -2 → 2 → -3 → 3 → -4 → 4 → -5 → 5 → -6
                // → 6 → -7, which ends the loop.
                if (step % 2 == 0)
                {
                    x += step;
                }
                else
                {
                    x -= step;
                }
            }
        }

        bool ValidateSleepPos()
        {
            // Uses a smaller radius than the search (0.25 instead of 0.5 and 1), so the spot is
            // checked only for entities right on it.
            if (GameManager.Instance.HaveAnyEntityNearby(sleepPos, 0.25f, 0.25f, entity))
            {
                return false;
            }
            return true;
        }

        public void WakeUp(string message)
        {
            // The "Chop" message leads to an angry wake-up; any other message just releases the
            // perch and sends the bat flying.
            if(message == "Chop")
            {
                StartCoroutine(DoAwakeScreaming());
                return;
            }

            sleeping = false;

            // Unsubscribing here keeps a later change to the old perch from calling WakeUp again.
            if(landing != null)
            {
                landing.Changed -= WakeUp;
                landing = null;
            }

            landingSpot = null;
            validSleepPos = false;
            currentState = State.Fly;
            entity.CurrentState = Entity.State.Normal;
            FSM();
        }

        void AwakeScreaming(object sender, System.EventArgs args)
        {
            // Only a sleeping bat reacts; in other states sight is handled by WhenSeePlayer.
            if (currentState == State.Sleeping)
            {
                StopAllCoroutines();
                StartCoroutine(DoAwakeScreaming());
            }
        }

        bool IsWaterBelow()
        {
            var pos = Region.Instance.GetChunkBlock(transform.position);

            // Checks the bat's own cell and the 3 cells below it, from the lowest upward.
            for (int i = 3; i >= 0; i--)
            {
                if(Region.Instance.GetLiquid(pos.chunk, pos.x, pos.y - i).id != 0)
                {
                    return true;
                }
            }

            return false;
        }

        IEnumerator DoAwakeScreaming()
        {
            sleeping = false;
            // wakeup is true for 0.3 s, which GetKey reports as "WakingUp" before the bat turns
            // aggressive toward the player.
            wakeup = true;
            yield return new WaitForSeconds(0.3f);
            wakeup = false;

            if (landing != null)
            {
                landing.Changed -= WakeUp;
                landing = null;
            }

            landingSpot = null;
            validSleepPos = false;
            currentState = State.Aggressive;
            Target = GameManager.Instance.player.Entity;
            entity.CurrentState = Entity.State.Normal;

            FSM();
        }

        /// <summary>
        /// "Sleeping" and "WakingUp" return the matching flags, and every other key returns true.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Sleeping": return sleeping;
                case "WakingUp": return wakeup;
                default: return true;
            }
        }
    }
}
