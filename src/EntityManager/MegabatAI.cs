/*
 * Runs a flying mob's behaviour as a coroutine state machine: random flight, searching for and
 * settling into a sleep spot, sleeping, chasing a target, following an attractor, and flying back
 * when a chase goes too far. FSM stops every running coroutine and starts the one that matches
 * currentState. Each state coroutine loops while its state still holds, so setting currentState
 * inside a loop hands control over on the next pass, when the loop ends and calls FSM again.
 * Handlers for vision, damage, hits, death, entity state and landing spot changes set currentState
 * and call FSM to switch at once. The coroutines steer by writing x and y.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class MegabatAI : BaseMobAI
    {
        /// <summary>
        /// Each value selects the coroutine that FSM starts.
        /// </summary>
        private enum State
        {
            Fly = 0,
            SearchPlaceToSleep = 1,
            Sleeping = 2,
            Aggressive = 3,
            PursueAttractor = 4,
            BackToPosition = 5
        }

        [Header("Cientific Specifications")]
        [ReadOnlyInspector] public float attackDelay;
        /// <summary>
        /// Recoil after a hit: x becomes this x value, signed against the current x direction, and
        /// y becomes this y value.
        /// </summary>
        public Vector2 attackHitSpeed;
        public HurtBox hurtbox;
        public HitBox hitbox;
        public int damage;
        public HitPower hitPower;

        /// <summary>
        /// Time before which PursueAttractor will not make another 1.33 second attack pause.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// Reported through GetKey as "Sleeping" and "WakingUp"; ResetInputs clears both, so every
        /// FSM switch clears them before the new state sets them again.
        /// </summary>
        private bool sleeping, wakeup;
        /// <summary>
        /// Set by OnHit and consumed by the Aggressive loop, which turns it into one recoil.
        /// </summary>
        private bool hit;
        /// <summary>
        /// FSM calls this before it starts any state, and SearchPlaceToSleep calls it on every
        /// pass, so steering never carries over from a previous state.
        /// </summary>
        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            sleeping = false;
            wakeup = false;
        }

        /// <summary>
        /// Once set, OnHit no longer restarts FSM.
        /// </summary>
        private bool death;

        /// <summary>
        /// A second vision whose sightings only matter while the bat is in the Sleeping state.
        /// </summary>
        public Vision awakeVision;
        /// <summary>
        /// PursueAttractor uses this pair to detect a lack of progress; SearchPlaceToSleep reuses
        /// lastPosition to detect blocked sideways movement.
        /// </summary>
        private Vector3 lastPosition;
        private float lastPosTime;
        
        public override bool IsAggressive => currentState == State.Aggressive; 

        private State currentState;
        /// <summary>
        /// True once sleepPos holds a chosen target. It is cleared when validation fails or the bat
        /// wakes.
        /// </summary>
        private bool validSleepPos;
        /// <summary>
        /// World point 4 blocks below a solid block, or 1.9 units below a landing spot.
        /// </summary>
        private Vector2 sleepPos;
        /// <summary>
        /// Null when the sleep spot hangs under a block rather than on a landable item.
        /// </summary>
        private LandingSpot landingSpot;
        private ILanding landing;

        /// <summary>
        /// Moves the Death subscription from the old target to the new one, so only the current
        /// target's death is handled. Switching only when not already Aggressive keeps repeated
        /// calls from restarting a running chase.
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
        /// When DropTargetDeathIfGone returns true, the handler stops there. Otherwise it clears
        /// the target through the base method, which skips this override's resubscription and state
        /// switch, and then returns to flight.
        /// </summary>
        void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Fly;
            FSM();
        }

        /// <summary>
        /// On internal maps or below the surface level, Random.value &lt; 0 is never true, so the
        /// bat always starts by looking for a place to sleep. Above ground it can fly only when the
        /// hour is at most 6 or at least 22, and only if its behavior is Normal.
        /// </summary>
        void Start()
        {
            float hour = TimeManager.Instance.Hour;
            bool canFly;
            if (Region.Instance.MapType == Map.MapType.Internal || Region.Instance.GetPlanetPosition(transform.position).y < Region.Instance.surfaceLevel)
            {
                canFly = Random.value < 0;
            }
            else
            {
                canFly = hour <= 6f || hour >= 22f;
            }

            if (canFly && entity.Behavior == AIBehavior.Normal)
            {
                currentState = State.Fly;
            }
            else
            {
                currentState = State.SearchPlaceToSleep;
            }

            // These subscriptions are made once, here.
            vision.PlayerOnSight += WhenSeePlayer;
            awakeVision.PlayerOnSight += AwakeScreaming;
            entity.Damaged += Damaged;
            entity.Death += OnDeath;
            hitbox.Hit += OnHit;
            // A bat that starts out searching for a sleep spot is forced to Normal, so the FSM
            // call below does not stop early on a Waiting entity state.
            if (currentState == State.SearchPlaceToSleep)
            {
                entity.CurrentState = Entity.State.Normal;
            }
            // Subscribed after the assignment above, so any StateChange that assignment raises
            // does not reach OnEntityStateChanged.
            entity.StateChange += OnEntityStateChanged;
            FSM();
        }

        /// <summary>
        /// Only a move out of Waiting restarts the machine. Sleeping leaves the entity Waiting, and
        /// FSM does nothing while the entity is Waiting, so this is what resumes a bat whose state
        /// is changed from outside.
        /// </summary>
        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            {
                FSM();
            }
        }
        
        private void FSM()
        {
            // Stopping first ensures that no earlier state loop keeps writing x and y once the new
            // state begins.
            StopAllCoroutines();

            // Coroutines cannot be started on an inactive GameObject, so the switch is skipped.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Runs before the Waiting check, so a waiting bat also ends up with zero input.
            ResetInputs();

            if (entity.CurrentState == Entity.State.Waiting)
            {
                return;
            }

            switch (currentState)
            {
                case State.Fly:
                    StartCoroutine(Fly());
                    break;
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


        private IEnumerator Fly()
        {
            // The hitbox is active while flying, so contact deals damage; Sleeping turns it off.
            hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, entity, hitPower, null));
            // Each moving state detaches the bat from any parent transform before it steers.
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            // Waits frame by frame until the player entity exists.
            while (GameManager.Instance.player.Entity == null)
            {
                yield return null;
            }

            // Heads horizontally toward the player's side.
            x = GameManager.Instance.player.Entity.transform.position.x > transform.position.x ? 1 : -1;
            while (currentState == State.Fly)
            {
                // Odds: 30% full climb, 30% full dive, 20% climb at 0.6, 20% dive at 0.6.
                float direction = Random.value;

                if (direction < 0.3f)
                {
                    y = 1;
                }
                else if (direction < 0.6f)
                {
                    y = -1;
                }
                else if (direction < 0.8f)
                {
                    y = 0.6f;
                }
                else
                {
                    y = -0.6f;
                }

                yield return new WaitForSeconds(Random.Range(0.2f, 0.6f));

                // 10% chance per step. It only happens on steps that also drew a full climb, since
                // 0.1 is below the 0.3 threshold.
                if (direction < 0.1f)
                {
                    x *= -1;
                }

                // Looks at the three cells directly below the bat's cell. Liquid, or any block id
                // above 0, forces a one-second climb, so the bat keeps clear of ground and water.
                Vector2i position = Region.Instance.GetPlanetPosition(transform.position);
                bool moveDown = true;
                
                if (IsWaterBelow())
                {
                    moveDown = false;
                }
                else
                {
                    for (int i = position.y - 1; i >= position.y - 3; i--)
                    {
                        if (Region.Instance.GetBlock(new Vector2i(position.x, i)) > 0)
                        {
                            moveDown = false;
                            break;
                        }
                    }
                }
                
                if (!moveDown)
                {
                    y = 1;
                    yield return new WaitForSeconds(1);
                }

                // Uses the daytime window (6 to 22 exclusive), outside which Start lets the bat
                // fly, to send the bat to sleep.
                float hour = TimeManager.Instance.Hour;

                if (hour > 6f && hour < 22f)
                {
                    currentState = State.SearchPlaceToSleep;
                }

                // Checked after the sleep check, so an attractor wins when both apply on the same
                // pass.
                CheckAttractor();
                if (attractor)
                {
                    currentState = State.PursueAttractor;
                }
            }

            FSM();
        }

        private IEnumerator PursueAttractor()
        {
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            x = 0;
            y = 0;
            // Drawn once for each time this state starts. Inside this horizontal range the bat
            // stops moving sideways once it faces the attractor.
            float minDistance = Random.Range(0.3f, 1.5f);
            
            while (currentState == State.PursueAttractor)
            {
                if (!attractor)
                {
                    currentState = State.Fly;
                    break;
                }

                // Aims at a point 0.4 units ahead in the facing direction with a gain of 0.7.
                // Example: attractor at x 5, bat at x 3 facing +1 gives (5 - 3.4) * 0.7 = 1.12,
                // clamped to 1.
                x = Mathf.Clamp((attractor.transform.position.x - (entity.transform.position.x + entity.LastFacedDirection * 0.4f)) * 0.7f, -1, 1);
                y = Mathf.Clamp((attractor.transform.position.y - entity.transform.position.y) * 0.7f, -1, 1);
                
                float xDistance = Mathf.Abs(attractor.transform.position.x - entity.transform.position.x);
                
                // lastPosTime only advances when the bat has moved more than 1 unit since
                // lastPosition. The calm branch below refreshes lastPosition each pass without
                // touching the time.
                if (Vector3.Distance(entity.transform.position, lastPosition) > 1)
                {
                    lastPosition = entity.transform.position;
                    lastPosTime = Time.time;
                }

                // Within 2.2 units horizontally, the bat descends until it is grounded and then
                // holds its height.
                if (xDistance < 2.2f)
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

                if (xDistance < minDistance)
                {
                    float direction = attractor.transform.position.x - entity.transform.position.x;
                    
                    // A bat facing away steers toward the attractor for one frame and restarts the
                    // loop, skipping the checks below, so it turns before it stops.
                    if (direction < 0 && entity.LastFacedDirection > 0)
                    {
                        x = -1;
                        yield return null;
                        continue;
                    }
                    
                    if (direction > 0 && entity.LastFacedDirection < 0)
                    {
                        x = 1;
                        yield return null;
                        continue;
                    }
                    
                    x = 0;
                }

                // Stuck: more than 2 units away with no recorded progress for 2.5 seconds. The bat
                // then bursts upward to a random side for 0.35 seconds.
                if (Vector3.Distance(attractor.transform.position, entity.transform.position) > 2 && Time.time - lastPosTime > 2.5f)
                {
                    x = Random.value < 0.5f ? -1 : 1;
                    y = 1;
                    yield return new WaitForSeconds(0.35f);
                }
                else
                {
                    // With both inputs at zero and the cooldown over, the next cooldown is
                    // scheduled and the bat holds still for 1.33 seconds. Example: attackDelay 2
                    // gives a next attack between 1 and 3 seconds later.
                    if (x == 0 && y == 0 && attackTimer < Time.time)
                    {
                        attackTimer = Time.time + Random.Range(attackDelay * 0.5f, attackDelay * 1.5f);
                        yield return new WaitForSeconds(1.33f);
                    }
                    lastPosition = entity.transform.position;
                    yield return new WaitForSeconds(0.5f);
                }
            }

            FSM();
        }

        private IEnumerator SearchPlaceToSleep()
        {
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            while (currentState == State.SearchPlaceToSleep)
            {
                ResetInputs();
                CheckAttractor();
                if (attractor)
                {
                    currentState = State.PursueAttractor;
                    // The loop condition now fails, so the loop ends and FSM starts
                    // PursueAttractor.
                    continue;
                }
                
                if (!validSleepPos)
                {
                    SearchBlockToSleep();
                }

                if (validSleepPos)
                {
                    // 8 seconds to reach sleepPos. If they run out, validSleepPos stays true and
                    // the next pass heads for the same spot again.
                    float timer = Time.time + 8;
                    while (Time.time < timer && validSleepPos)
                    {
                        // On arrival the spot is checked again, since another entity may have
                        // taken it in the meantime.
                        if (Vector2.Distance(transform.position, sleepPos) < 0.6f)
                        {
                            validSleepPos = ValidateSleepPos();
                            if (!validSleepPos)
                            {
                                break;
                            }

                            x = 0;
                            y = 0;
                            if (landingSpot)
                            {
                                // The -1.9 offset matches the one used when sleepPos was taken
                                // from this spot.
                                landingSpot.Occupy(transform, new Vector2(0, -1.9f));
                            }
                            else
                            {
                                transform.position = sleepPos;
                            }
                            currentState = State.Sleeping;
                            break;
                        }
                        
                        // Clamped below full speed, so the final approach is slower than flight.
                        y = Mathf.Clamp(sleepPos.y - transform.position.y, -0.7f, 0.7f);
                        x = Mathf.Clamp(sleepPos.x - transform.position.x, -0.5f, 0.5f);
                        yield return new WaitForSeconds(0.2f);
                    }
                }
                else
                {
                    // No spot was found, so the bat wanders to a random side for 2 to 5 seconds
                    // before searching again.
                    if (Random.value > 0.5f)
                    {
                        x = 1;
                    }
                    else
                    {
                        x = -1;
                    }
                    float searchtimer = Time.time + Random.Range(2f, 5f);
                    // Zero makes the first check compare against the world origin, so the first
                    // step usually takes the climbing branch.
                    lastPosition = Vector3.zero;
                    do
                    {
                        // Less than 1 unit of sideways progress counts as blocked. The bat then
                        // alternates diving and climbing with waits of 0.4, 0.8, 1.2 seconds and
                        // so on, until it has moved 1 unit sideways.
                        if (Mathf.Abs(lastPosition.x - transform.position.x) < 1)
                        {
                            y = -1;
                            float time = 0.4f;
                            do
                            {
                                lastPosition = transform.position;
                                yield return new WaitForSeconds(time);
                                y *= -1;
                                time += 0.4f;
                            } while (Mathf.Abs(lastPosition.x - transform.position.x) < 1);
                        }
                        else
                        {
                            // Rises a little, then mirrors the climb into a descent when the three
                            // cells below are empty, or climbs at full speed over ground.
                            y = Random.Range(0.3f, 0.6f);
                            yield return new WaitForSeconds(0.4f);
                            Vector2i position = Region.Instance.GetPlanetPosition(transform.position);
                            bool moveDown = true;
                            for (int i = position.y - 1; i >= position.y - 3; i--)
                            {
                                if (Region.Instance.GetBlock(new Vector2i(position.x, i)) > 0)
                                {
                                    moveDown = false;
                                    break;
                                }
                            }

                            if (moveDown)
                            {
                                y *= -1;
                            }
                            else
                            {
                                y = 1;
                            }
                        }

                        lastPosition = transform.position;
                        yield return new WaitForSeconds(0.4f);
                    } while (searchtimer > Time.time);
                }
            }

            FSM();
        }

        /// <summary>
        /// The Waiting state set after 3 seconds makes FSM idle. The bat stays asleep until vision,
        /// damage, a landing change or an entity state change wakes it.
        /// </summary>
        private IEnumerator Sleeping()
        {
            hitbox.Deactivate();
            sleeping = true;
            yield return new WaitForSeconds(3);
            entity.CurrentState = Entity.State.Waiting;
        }
        
        private IEnumerator Aggressive()
        {
            // Start point of the leash. Each hit restarts FSM and therefore this coroutine, so a
            // hit also resets the point.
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
                    // The recoil direction is the opposite of the current x sign. Velocity is
                    // zeroed so the recoil starts from rest, then the bat pauses for attackDelay.
                    if (hit)
                    {
                        hit = false;
                        if (x < 0)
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

                    Vector2 dir;
                    dir.x = Target.TargetablePosition.x - entity.TargetablePosition.x;
                    dir.y = Target.TargetablePosition.y - entity.TargetablePosition.y;
                    x = Mathf.Clamp(dir.x, -1, 1);
                    // Dives are capped at 0.7 while climbs reach 1.
                    y = Mathf.Clamp(dir.y, -0.7f, 1);

                    // Over water the chase is replaced by a gentle climb.
                    if (IsWaterBelow())
                    {
                        y = Random.Range(0.1f, 0.5f);
                    }
                    yield return new WaitForSeconds(0.2f);
                }

                // Runs even on the pass where the target was lost, so leaving the leash range
                // still sends the bat back instead of into free flight.
                if (Vector3.Distance(entity.TargetablePosition, startAgressivePosition) > maxAgressiveDistance)
                {
                    currentState = State.BackToPosition;
                    if (target != null)
                        target.Death -= OnTargetDeath;
                    Target = null;
                }
            }

            FSM();
        }

        private IEnumerator BackToPosition()
        {

            // The return lasts 4 seconds, after which the bat flies freely again.
            float timer = Time.time + 4;
            if (transform.parent)
            {
                transform.SetParent(null);
            }

            // Same random flight as Fly, but with shorter steps and climbs, headed horizontally
            // toward where the chase began.
            x = startAgressivePosition.x > entity.TargetablePosition.x ? 1 : -1;
            while (currentState == State.BackToPosition)
            {
                float direction = Random.value;

                if (direction < 0.3f)
                {
                    y = 1;
                }
                else if (direction < 0.6f)
                {
                    y = -1;
                }
                else if (direction < 0.8f)
                {
                    y = 0.6f;
                }
                else
                {
                    y = -0.6f;
                }

                yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
                
                Vector2i position = Region.Instance.GetPlanetPosition(transform.position);
                bool moveDown = true;
                if (IsWaterBelow())
                {
                    moveDown = false;
                }
                else
                {
                    for (int i = position.y - 1; i >= position.y - 3; i--)
                    {
                        if (Region.Instance.GetBlock(new Vector2i(position.x, i)) > 0)
                        {
                            moveDown = false;
                            break;
                        }
                    }
                }
                
                if (!moveDown)
                {
                    y = 1;
                    yield return new WaitForSeconds(0.25f);
                }
                
                CheckAttractor();
                if (attractor)
                {
                    currentState = State.PursueAttractor;
                }

                if (Time.time > timer)
                {
                    currentState = State.Fly;
                }
            }

            FSM();
        }

        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            // Only flying or searching bats react to this vision; sleeping bats are woken through
            // awakeVision.
            if (entity.aggressive)
            {
                if (currentState == State.Fly || currentState == State.SearchPlaceToSleep)
                {
                    Target = GameManager.Instance.player.Entity;
                    currentState = State.Aggressive;
                    FSM();
                }
            }
        }

        private void Damaged(object sender, DamageInfoEventArgs args)
        {
            // Reacts only when the bat has no target and the damage has a known source entity.
            // Forcing Normal lets FSM run even for a bat that was sleeping in the Waiting state.
            if (Target == null && args.DamageInfo.Entity != null)
            {
                StopAllCoroutines();
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                entity.CurrentState = Entity.State.Normal;
                FSM();
            }
        }

        private void OnHit(Collider2D collider, HurtBox hurtbox)
        {
            hit = true;
            if (Target == null && hurtbox.entity != null)
            {
                Target = hurtbox.entity;
                currentState = State.Aggressive;
            }

            // A bat that is flying back does not restart on hits, so its return timer keeps
            // running.
            if (!death && currentState != State.BackToPosition)
            {
                FSM();
            }
        }

        /// <summary>
        /// FSM is not called, so no state runs after death.
        /// </summary>
        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            death = true;
            hitbox.Deactivate();
            ResetInputs();
            StopAllCoroutines();
        }

        /// <summary>
        /// Scans columns at offsets 0, -1, 1, -2, 2 … -6, 6 (13 in all) and, in each, the 15 cells
        /// from the bat's row upward. A solid block qualifies if the 3 columns around it are empty
        /// for 4 rows below and no entity sits at the point 4 rows below. Otherwise the scan keeps
        /// going up. An empty cell qualifies if it holds a landable item with a free spot. The
        /// first match wins.
        /// </summary>
        void SearchBlockToSleep()
        {
            Vector2i position = Region.Instance.GetPlanetPosition(transform.position);

            int xPos = 0, attempt = 0;
            while (xPos >= -6)
            {
                for (int y = 0; y < 15; y++)
                {
                    if (Region.Instance.GetBlock(new Vector2i(position.x + xPos, position.y + y)) > 0)
                    {
                        bool valid = true;
                        for (int x = xPos - 1; x <= xPos + 1; x++)
                        {
                            for (int i = y - 1; i >= y - 4; i--)
                            {
                                if (Region.Instance.GetBlock(new Vector2i(position.x + x, position.y + i)) > 0)
                                {
                                    valid = false;
                                    break;
                                }
                            }

                            if (!valid)
                            {
                                break;
                            }

                            // This point is the same on every pass of the column loop; it is the
                            // sleep point under the candidate block.
                            if (GameManager.Instance.HaveAnyEntityNearby(Region.Instance.GetWorldCoordinates(position.x + xPos, position.y + y - 4), 0.5f, 1, entity))
                            {
                                valid = false;
                                break;
                            }
                        }

                        if (valid)
                        {
                            sleepPos = Region.Instance.GetWorldCoordinates(position.x + xPos, position.y + y - 4);
                            validSleepPos = true;
                            landingSpot = null;
                            return;
                        }
                    }
                    else
                    {
                        BlockItemMarked worldBlock = Region.Instance.GetRegisteredBlock(new Vector2i(position.x + xPos, position.y + y));
                        if (worldBlock.worldItem != null && worldBlock.worldItem.IsLandable && worldBlock.worldItem.landing.HaveFreeSpot)
                        {
                            landing = worldBlock.worldItem.landing;
                            landingSpot = landing.GetRandomSpot();
                            sleepPos = new Vector2(landingSpot.transform.position.x, landingSpot.transform.position.y - 1.9f);
                            validSleepPos = true;
                            // Subscribes to changes on the item, so they can wake the bat; WakeUp
                            // and DoAwakeScreaming remove this subscription again.
                            landing.Changed += WakeUp;
                            return;
                        }
                    }
                }

                // xPos moves by an alternating, growing step: -1, +2, -3, +4 … After 6 it reaches
                // -7 and the scan ends.
                attempt++;
                if (attempt % 2 == 0)
                {
                    xPos += attempt;
                }
                else
                {
                    xPos -= attempt;
                }
            }
        }

        /// <summary>
        /// Returns false when HaveAnyEntityNearby reports an entity at sleepPos.
        /// </summary>
        bool ValidateSleepPos()
        {
            if (GameManager.Instance.HaveAnyEntityNearby(sleepPos, 0.25f, 0.25f, entity))
            {
                return false;
            }

            return true;
        }

        public void WakeUp(string message)
        {
            // A "Chop" message wakes the bat screaming, ready to attack. Any other message sends
            // it back to calm flight and releases the landing spot.
            if (message == "Chop")
            {
                StartCoroutine(DoAwakeScreaming());
                return;
            }
            sleeping = false;
            if (landing != null)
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

        /// <summary>
        /// Stops the Sleeping coroutine before the wake-up begins.
        /// </summary>
        void AwakeScreaming(object sender, System.EventArgs args)
        {
            if (currentState == State.Sleeping)
            {
                StopAllCoroutines();
                StartCoroutine(DoAwakeScreaming());
            }
        }

        IEnumerator DoAwakeScreaming()
        {
            entity.CurrentState = Entity.State.Normal;
            sleeping = false;
            wakeup = true;
            // wakeup stays true for 3 seconds; after that the sleep spot is released and the bat
            // attacks the player.
            yield return new WaitForSeconds(3);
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
            FSM();
        }

        private bool IsWaterBelow()
        {
            ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(transform.position);
            // Checks the bat's own cell and the 3 cells below it; any liquid id other than 0
            // counts as water.
            for (int i = 3; i >= 0; i--)
            {
                if (Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y - i).id != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Sleeping":
                    return sleeping;
                case "WakingUp":
                    return wakeup;

            }

            // Any key other than these two reports true.
            return true;
        }
    }
}
