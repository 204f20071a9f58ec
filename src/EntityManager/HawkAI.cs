/*
 * Drives a flying mob through a small state machine by setting the movement inputs x and y and the
 * attack and peck flags, which GetKey reports by name. Each State value has one coroutine. FSM
 * stops whatever is running and starts the coroutine for currentState. Each coroutine loops while
 * its state holds, changes currentState when it decides to move on, and then calls FSM. Event
 * handlers for sight, damage, death, target death and waking from Waiting also set currentState
 * and call FSM, so only one behavior coroutine runs at a time.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager
{
    public class HawkAI : BaseMobAI
    {


        /// <summary>
        /// The mob's own behavior state, separate from Entity.State; FSM uses it to pick which
        /// coroutine to run.
        /// </summary>
        private enum State
        {
            Fly,
            WanderOnFoot,
            Aggressive,
            PursueAttractor,
            BackToPosition
        }

        /// <summary>
        /// Seconds between attacks in Aggressive. PursueAttractor scales it randomly between 0.5x
        /// and 1.5x, so the default 0.2 gives 0.1 to 0.3 seconds between pecks.
        /// </summary>
        public float attackDelay = 0.2f;
        /// <summary>
        /// Length of the forward and diagonal obstacle raycasts in Fly and BackToPosition.
        /// </summary>
        public float blockAheadDistance = 1.5f;
        public LayerMask blockAheadLayer;
        private bool attack = false;
        private bool peck = false;
        /// <summary>
        /// Time.time after which the next attack or peck may start; Aggressive and PursueAttractor
        /// both use it.
        /// </summary>
        private float attackTimer = 0;
        /// <summary>
        /// Together with lastPosTime, records when the mob last made real progress, so
        /// PursueAttractor can tell when it is stuck.
        /// </summary>
        private Vector3 lastPosition;
        private float lastPosTime;
        private State currentState;

        /// <summary>
        /// Clears every input. FSM calls this before starting a new coroutine so no input from the
        /// previous state carries over.
        /// </summary>
        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            attack = false;
            peck = false;
        }

        /// <summary>
        /// Moves the death subscription from the old target to the new one, so this mob stops
        /// reacting to a target it has let go. It only restarts the machine when not already
        /// Aggressive, so re-targeting mid-attack keeps the running coroutine.
        /// </summary>
        public override void SetTarget(Entity entity)
        {
            if (target != null)
                target.Death -= OnTargetDeath;
            base.SetTarget(entity);

            if (target)
                target.Death += OnTargetDeath;

            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }


        /// <summary>
        /// Clears the target through base.SetTarget rather than this override, because the override
        /// would force the state back to Aggressive.
        /// </summary>
        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Fly;
            FSM();
        }


        /// <summary>
        /// Stopping the coroutines halts any further changes to the inputs once the mob dies.
        /// </summary>
        private void Death(object sender, DamageInfoEventArgs e)
        {
            StopAllCoroutines();
        }


        private void Start()
        {
            // Only mobs with Normal behavior can start on foot, with a 35% chance; every other
            // case starts in Fly.
            if (Random.value < 0.35f && entity.Behavior == AIBehavior.Normal)
            {
                currentState = State.WanderOnFoot;
            }
            else
            {
                currentState = State.Fly;
            }

            vision.PlayerOnSight += WhenSeePlayer;
            entity.Damaged += Damaged;
            entity.Death += Death;
            entity.StateChange += OnEntityStateChanged;

            FSM();
        }

        /// <summary>
        /// FSM starts nothing while the entity is Waiting, so leaving Waiting has to restart the
        /// machine or the mob would stay idle.
        /// </summary>
        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            {
                // When waking from sleep, go back to flying so the state machine restarts.
                currentState = State.Fly;
                FSM();
            }
        }

        /// <summary>
        /// Stopping all coroutines first keeps exactly one state coroutine alive. Unity cannot
        /// start coroutines on an inactive GameObject, so FSM returns early in that case.
        /// </summary>
        private void FSM()
        {
            StopAllCoroutines();

            if (!gameObject.activeInHierarchy)
                return;

            ResetInputs();

            if (entity.CurrentState == Entity.State.Waiting)
                return;

            switch (currentState)
            {
                case State.Fly:
                    // A Fly state with a behavior other than these three starts no coroutine.
                    switch (entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            StartCoroutine(Fly());
                            break;
                        case AIBehavior.Stay:
                        case AIBehavior.StayWithFlip:
                            StartCoroutine(Stay());
                            break;
                    }
                    break;
                case State.WanderOnFoot:
                    StartCoroutine(WanderOnFoot());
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

        /// <summary>
        /// Holds still and checks once per second until the state leaves Fly or the behavior
        /// becomes Normal; FSM then picks the matching coroutine.
        /// </summary>
        private IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1f);
            ResetInputs();

            while (currentState == State.Fly && entity.Behavior != AIBehavior.Normal)
            {
                yield return time;
            }
            FSM();
        }


        private IEnumerator Fly()
        {
            // The mob must fly for at least 10 seconds before it may land to wander.
            float minTimeFlying = Time.time + 10f;

            // The first heading points toward the player, so this waits until the player entity
            // exists.
            while (GameManager.Instance.player.Entity == null)
                yield return null;

            x = GameManager.Instance.player.Entity.transform.position.x > transform.position.x ? 1 : -1;

            while (currentState == State.Fly)
            {
                // Entity can't fly aggressive, only forward and down when near a wall
                RaycastHit ray;

                // When x is 0 after stopping at a wall, the last faced direction keeps the rays
                // pointing ahead.
                int dir = x == 0 ? entity.LastFacedDirection : (int)x;

                // Casts forward from the eye position, mirrored when invertedDirection is set.
                // With the default blockAheadDistance of 1.5, every hit is closer than 2, so a hit
                // always stops horizontal movement.
                if (Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir * -1 : eyePos.x * dir, eyePos.y, eyePos.z), new Vector3(dir, 0), out ray, blockAheadDistance, blockAheadLayer.value))
                {
                    //wall ahead
                    if (ray.distance < 2f)
                        x = 0;

                    // A second ray, angled slightly downward, decides whether to go over or under
                    // the wall: if it hits, or there is water below, the mob climbs; if it is
                    // clear, the mob descends.
                    if (IsWaterBelow() || Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir : eyePos.x * dir, eyePos.y, eyePos.z), new Vector3(dir, -0.25f), blockAheadDistance, blockAheadLayer.value))
                    {
                        y = 1f;
                    }
                    else
                    {
                        y = -1f;
                    }
                }
                else if (IsWaterBelow() || Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir * -1 : eyePos.x * dir, eyePos.y, eyePos.z), Vector2.down, 2f, blockAheadLayer.value))
                {
                    y = 1f;
                }
                else
                {
                    // Otherwise there is a 20% chance to go up and a 20% chance to go down; the
                    // remaining 60% keeps the previous y.
                    var v = Random.value;
                    if (v < 0.2f)
                        y = 1;
                    else if (v < 0.4f)
                        y = -1;
                }

                // The mob decides every half second. After the minimum flight time it has a 10%
                // chance per tick to land. The attractor check runs afterward, so an attractor
                // overrides landing.
                yield return new WaitForSeconds(0.5f);

                if (Time.time > minTimeFlying && Random.value < 0.1f)
                {
                    currentState = State.WanderOnFoot;
                }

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
            // A new stopping distance between 0.3 and 1.5 is drawn each time pursuit starts.
            float minDistance = UnityEngine.Random.Range(0.3f, 1.5f);

            while (currentState == State.PursueAttractor)
            {
                peck = false;
                if (attractor == null)
                {
                    currentState = State.Fly;
                    break;
                }

                // Aims 0.4 units ahead of the facing side and scales the gap by 0.7. For example,
                // with the attractor 2 units to the right and the mob facing right, (2 - 0.4) *
                // 0.7 = 1.12, which clamps to 1.
                x = Mathf.Clamp((attractor.transform.position.x - (entity.transform.position.x + (entity.LastFacedDirection * 0.4f))) * 0.7f, -1, 1);
                y = Mathf.Clamp((attractor.transform.position.y - entity.transform.position.y) * 0.7f, -1, 1);


                var xPos = Mathf.Abs(attractor.transform.position.x - entity.transform.position.x);
                // lastPosTime only advances when the mob has moved more than one unit from
                // lastPosition.
                if (Vector3.Distance(entity.transform.position, lastPosition) > 1)
                {
                    lastPosition = entity.transform.position;
                    lastPosTime = Time.time;
                }

                // Within 2.2 units horizontally the mob drops until grounded and then stops moving
                // vertically.
                if (xPos < 2.2f)
                {
                    //Attractor is horizontally close, stop vertical movement or descend
                    if (entity.Grounded)
                        y = 0f;
                    else
                        y = -1;
                }

                // Inside the stopping distance, a mob facing away steps one frame toward the
                // attractor to turn around and then re-evaluates. A mob already facing it stops.
                if (xPos < minDistance)
                {
                    var posDiff = attractor.transform.position.x - entity.transform.position.x;

                    if (posDiff < 0 && entity.LastFacedDirection > 0)
                    {
                        x = -1;
                        yield return null;
                        continue;
                    }
                    else if (posDiff > 0 && entity.LastFacedDirection < 0)
                    {
                        x = 1;
                        yield return null;
                        continue;
                    }
                    else
                        x = 0;
                }

                // The mob counts as stuck when it is more than 2 units away and has made no
                // one-unit progress for 2.5 seconds. It then climbs in a random horizontal
                // direction for 0.35 seconds.
                if (Vector3.Distance(attractor.transform.position, entity.transform.position) > 2f && Time.time - lastPosTime > 2.5f)
                {
                    //entity is flying near attractor, stuck. Move around it to get a new approach
                    x = Random.value < 0.5f ? -1 : 1;
                    y = 1;
                    yield return new WaitForSeconds(0.35f);
                }
                else
                {
                    // Pecks only once it has come to rest. The flag stays set for 1.33 seconds and
                    // is then cleared.
                    if (x == 0 && y == 0)
                    {
                        if (attackTimer < Time.time)
                        {
                            attackTimer = Time.time + Random.Range(attackDelay * 0.5f, attackDelay * 1.5f);
                            // Do animation
                            peck = true;
                            yield return new WaitForSeconds(1.33f);
                        }
                    }
                    peck = false;
                    // Resetting lastPosition on this path means the check above measures movement
                    // over about one tick, so progress must be more than one unit within that
                    // interval.
                    lastPosition = entity.transform.position;
                    yield return new WaitForSeconds(0.5f);
                }
            }

            FSM();
        }

        private IEnumerator WanderOnFoot()
        {
            // The mob wanders for at least 30 seconds before it may take off.
            float minTimeWandering = Time.time + 30f;
            yield return new WaitForSeconds(0.2f);
            while (currentState == State.WanderOnFoot)
            {
                // Water under the mob's feet sends it back to flying.
                if (IsWaterBelow())
                {
                    //Entity went in the water :S
                    currentState = State.Fly;
                    break;
                }
                else if (!entity.Grounded)
                {
                    //Entity is walking above a cliff, make it fall using fly method
                    y = -1;
                    x = Random.Range(-0.5f, 0.5f);
                }
                else
                {
                    y = 0;

                    // On a coin flip the mob either keeps its direction or pauses 4 to 10 seconds,
                    // with a 40% chance to peck for 1.33 seconds, before walking the new way.
                    float newX = Random.value < 0.5f ? 1 : -1;
                    if (x != newX)
                    {
                        //Prevents change to opposite direction on consecutive times
                        x = 0;
                        //Stay still
                        yield return new WaitForSeconds(Random.Range(4f, 10f));
                        //give entity the option to peck around
                        if (Random.value < 0.4f)
                        {
                            //Do animation
                            peck = true;
                            yield return new WaitForSeconds(1.33f);
                        }
                        peck = false;
                        x = newX;
                    }
                }

                // Decisions come every 1 to 3 seconds. After the minimum time, each tick has a 10%
                // chance to switch to Fly, and an attractor overrides both.
                yield return new WaitForSeconds(Random.Range(1f, 3f));

                if (Time.time > minTimeWandering && Random.value < 0.1f)
                {
                    currentState = State.Fly;
                }

                CheckAttractor();
                if (attractor)
                {
                    currentState = State.PursueAttractor;
                }
            }
            FSM();
        }

        private IEnumerator Aggressive()
        {
            // Records where the chase began, so the mob can give up once it strays more than
            // maxAgressiveDistance from here.
            startAgressivePosition = entity.TargetablePosition;

            while (currentState == State.Aggressive)
            {
                attack = false;
                if (!Target)
                {
                    currentState = State.Fly;
                }
                else
                {
                    // toPlayer is 1 when the target is left of the mob. The goal point is 3 units
                    // to the mob's side of the target and 1.5 above it. For example, with the
                    // target at x 10 and the mob at x 14, the goal is x 13, so pos.x is -1 and x
                    // is -1.
                    var toPlayer = Target.TargetablePosition.x < entity.TargetablePosition.x ? 1 : -1;
                    Vector2 pos = new Vector2((Target.TargetablePosition.x + toPlayer * 3) - entity.TargetablePosition.x, Target.TargetablePosition.y + 1.5f - entity.TargetablePosition.y);
                    x = Mathf.Clamp(pos.x, -1f, 1f);
                    y = Mathf.Clamp(pos.y, -1, 1);

                    if (IsWaterBelow())
                    {
                        //Force entity to go above water, in order to avoid blockage
                        y = Random.Range(0.1f, 0.5f);
                    }

                    var chunkBlock = Region.Instance.GetChunkBlock(Target.TargetablePosition);
                    // While the target stands in liquid, the mob hovers in 0.2-second steps until
                    // timer passes a bound redrawn each pass between 0.5 and 1.5. The continue
                    // skips the range check below for that pass.
                    if (Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y).id != 0)
                    {
                        //Player/Target is under the water, stay above it
                        float timer = 0f;
                        while (timer < Random.Range(0.5f, 1.5f))
                        {
                            pos.y = Target.TargetablePosition.y + 1.5f - entity.TargetablePosition.y;
                            y = Mathf.Clamp(pos.y, -1, 1);

                            // A pos.y above -1 means the mob is less than 2.5 units above the
                            // target, so it climbs. Otherwise descent is limited to -0.5.
                            if (pos.y > -1 || IsWaterBelow())
                                y = Random.Range(0.3f, 0.7f);
                            else if (y < -0.5f)
                                y = -0.5f; //don't let it go lower when pursuing player
                            timer += 0.2f;
                            yield return new WaitForSeconds(0.2f);
                        }
                        continue;
                    }
                    else if (Mathf.Abs(pos.x) < 0.5f && Mathf.Abs(pos.y) < 0.5f && attackTimer < Time.time)
                    {
                        attackTimer = Time.time + attackDelay;

                        //Attack target
                        attack = true;
                        x = Target.TargetablePosition.x < entity.TargetablePosition.x ? -1 : 1;
                        yield return null;
                        attack = false;

                        //No invincibility, allow target to damage entity at least once
                        yield return new WaitForSeconds(1.5f);
                    }
                    yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
                    if (attack && Random.value < 0.35f)
                    {
                        //Entity failed to hit, strafe around for a bit
                        attack = false;
                        x = Random.Range(0.5f, 1f);
                        y = Random.Range(0.2f, 0.7f);
                        yield return new WaitForSeconds(Random.Range(0.9f, 1.5f));
                    }
                }

                // Past the range limit the mob drops its target and heads back. It unsubscribes
                // and clears through base.SetTarget so that the override does not set Aggressive
                // again.
                if (Vector3.Distance(entity.TargetablePosition, startAgressivePosition) > maxAgressiveDistance)
                {
                    currentState = State.BackToPosition;
                    if (target != null)
                        target.Death -= OnTargetDeath;
                    base.SetTarget(null);
                }
            }
            FSM();
        }

        private IEnumerator BackToPosition()
        {
            // The mob flies home for at most 6 seconds. The timeout is checked after the attractor
            // check, so when both apply, Fly wins.
            float timer = Time.time + 6f;

            // Heads horizontally toward the point where the chase began, then uses the same
            // obstacle handling as Fly.
            x = startAgressivePosition.x > entity.TargetablePosition.x ? 1 : -1;

            while (currentState == State.BackToPosition)
            {
                // Entity can't fly aggressive, only forward and down when near a wall
                RaycastHit ray;

                int dir = x == 0 ? entity.LastFacedDirection : (int)x;

                if (Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir * -1 : eyePos.x * dir, eyePos.y, eyePos.z), new Vector3(dir, 0), out ray, blockAheadDistance, blockAheadLayer.value))
                {
                    //wall ahead
                    if (ray.distance < 2f)
                        x = 0;

                    if (IsWaterBelow() || Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir : eyePos.x * dir, eyePos.y, eyePos.z), new Vector3(dir, -0.25f), blockAheadDistance, blockAheadLayer.value))
                    {
                        y = 1f;
                    }
                    else
                    {
                        y = -1f;
                    }
                }
                else if (IsWaterBelow() || Physics.Raycast(new Vector3(entity.invertedDirection ? eyePos.x * dir * -1 : eyePos.x * dir, eyePos.y, eyePos.z), Vector2.down, 2f, blockAheadLayer.value))
                {
                    y = 1f;
                }
                else
                {
                    var v = Random.value;
                    if (v < 0.2f)
                        y = 1;
                    else if (v < 0.4f)
                        y = -1;
                }

                yield return new WaitForSeconds(0.5f);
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
            // Sighting the player only starts a chase for aggressive entities that are neither
            // already chasing nor returning from a chase.
            if (entity.aggressive && currentState != State.Aggressive && currentState != State.BackToPosition)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Reports liquid in the mob's own block or in any of the four blocks below it; any nonzero
        /// liquid id counts.
        /// </summary>
        private bool IsWaterBelow()
        {
            //Simple check, if entity's feet are in the water then take him out of it
            var chunkBlock = Region.Instance.GetChunkBlock(transform.position);
            for (int i = 4; i >= 0; i--)
            {
                if (Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y - i).id != 0)
                    return true;
            }
            return false;
        }

        private void Damaged(object sender, DamageInfoEventArgs args)
        {
            // Retaliates only when the mob has no target and the damage names a source entity.
            if (Target == null && args.DamageInfo.Entity != null)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Maps "Attack" and "Pecking" to their flags; every other key reads as not pressed.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Attack": return attack;
                case "Pecking": return peck;
                default: return false;
            }
        }

    }

}
