/*
 * Drives a flying mob through a coroutine state machine. FSM clears inputs and starts the routine
 * for currentState: Fly (or Stay for non-Normal behaviour), WanderOnFoot, Aggressive,
 * PursueAttractor or BackToPosition. Each routine writes the x and y axes and the attack and peck
 * flags, loops while its state holds, then calls FSM to hand over. Seeing the player, taking
 * damage or getting a target leads to Aggressive. Aggressive falls back to BackToPosition past
 * maxAgressiveDistance, which returns to Fly after 7 s without a target. An entity in the Waiting
 * state starts nothing until OnEntityStateChanged restarts it in Fly.
 */
using System.Collections;
using UnityEngine;


namespace EntityManager
{
    public class VultureAI : BaseMobAI
    {
        /// <summary>
        /// Seconds between attacks in Aggressive; pecks at an attractor wait a random 0.5 to 1.5
        /// times this.
        /// </summary>
        public float attackDelay;
        /// <summary>
        /// Length of the forward and downward-forward obstacle rays used by Fly and BackToPosition;
        /// the ray that checks for ground below is fixed at 2 units.
        /// </summary>
        public float blockAheadDistance;
        public LayerMask blockAheadLayer;
        private bool attack;
        private bool peck;
        /// <summary>
        /// Time.time before which no new attack or peck starts; Aggressive and PursueAttractor both
        /// use it.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// PursueAttractor's stuck check uses this pair: the position moves on, and its time is
        /// refreshed, only after the mob travels more than 1 unit.
        /// </summary>
        private Vector3 lastPosition;
        private float lastPosTime;
        private State currentState;

        /// <summary>
        /// Replaces the base reset with one that clears the movement axes and both action flags.
        /// </summary>
        protected override void ResetInputs()
        {
            x = 0;
            y = 0;
            attack = false;
            peck = false;
        }

        /// <summary>
        /// Moves the Death subscription to the new target and switches to Aggressive unless it is
        /// already in that state.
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

        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Fly;
            FSM();
        }

        /// <summary>
        /// A mob with Normal behaviour has a 30% chance to start on foot, for example a roll of
        /// 0.25; otherwise it starts flying. There is no start delay, so FSM runs at once.
        /// </summary>
        private void Start()
        {
            if (Random.value < 0.3f && entity.Behavior == AIBehavior.Normal)
                currentState = State.WanderOnFoot;
            else
                currentState = State.Fly;

            vision.PlayerOnSight += WhenSeePlayer;
            entity.Damaged += Damaged;
            entity.StateChange += OnEntityStateChanged;

            FSM();
        }

        /// <summary>
        /// Because FSM starts nothing while the entity is Waiting, leaving that state restarts the
        /// mob in Fly; all other transitions are ignored.
        /// </summary>
        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            {
                currentState = State.Fly;
                FSM();
            }
        }

        /// <summary>
        /// Inputs are cleared before the Waiting check, so a waiting mob is left with no input and
        /// no routine.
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

                    switch (entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            StartCoroutine(Fly());
                            break;

                        // Stay and Patrol behaviours both hover in place.
                        case AIBehavior.Stay:
                        case AIBehavior.Patrol:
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
        /// Clears inputs and checks once a second, leaving when the state changes or the behaviour
        /// becomes Normal.
        /// </summary>
        private IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1);

            ResetInputs();
            while (currentState == State.Fly && entity.Behavior != AIBehavior.Normal)
                yield return time;

            FSM();
        }

        /// <summary>
        /// Flying lasts at least 10 s before a landing can happen. Every half second the routine
        /// picks a vertical direction from obstacle and water checks, then rolls for landing and
        /// looks for an attractor.
        /// </summary>
        private IEnumerator Fly()
        {
            float minTimeFlying = Time.time + 10;

            // wait for player to spawn
            while (GameManager.Instance.player.Entity == null)
                yield return null;

            // The first heading is toward the player, whose entity exists once the wait above ends.
            x = GameManager.Instance.player.Entity.transform.position.x > transform.position.x ? 1 : -1;

            while (currentState == State.Fly)
            {
                // if for some reason x is 0, set a new direction
                if (x == 0)
                    x = Random.value < 0.5f ? -1 : 1;

                y = 0;

                // check for a block in front
                RaycastHit hit;

                // If x is 0 here, the mob's last facing direction is used for the rays instead.
                int faceDir = x == 0 ? entity.LastFacedDirection : (int) x;

                if (Physics.Raycast(
                    new Vector3(entity.invertedDirection ? eyePos.x * faceDir * -1 : eyePos.x * faceDir, eyePos.y,
                        eyePos.z), new Vector3(faceDir, 0), out hit, blockAheadDistance, blockAheadLayer.value))
                {
                    // An obstacle closer than 2 units stops horizontal movement; the check above
                    // picks a random heading on the next tick.
                    if (hit.distance < 2) x = 0;

                    // if water below, must swim up
                    if (IsWaterBelow() || Physics.Raycast(
                        new Vector3(entity.invertedDirection ? eyePos.x * faceDir : eyePos.x * faceDir, eyePos.y,
                            eyePos.z), new Vector3(faceDir, -0.25f), blockAheadDistance, blockAheadLayer.value))
                    {
                        y = 1;
                    }
                    else
                    {
                        y = -1;
                    }
                }

                // there is no block in front, check for water
                else
                {
                    // With the way ahead clear, the mob rises over water or over ground within 2
                    // units below. Otherwise it climbs on a roll under 0.2, dives under 0.4 (for
                    // example 0.3) and stays level for the remaining 60%.
                    if (IsWaterBelow() || Physics.Raycast(
                        new Vector3(entity.invertedDirection ? eyePos.x * faceDir * -1 : eyePos.x * faceDir, eyePos.y,
                            eyePos.z), Vector2.down, 2f, blockAheadLayer.value))
                    {
                        y = 1;
                    }
                    else
                    {
                        float roll = Random.value;

                        // decide to go up
                        if (roll < 0.2f)
                            y = 1;

                        // decide to go down
                        else if (roll < 0.4f)
                            y = -1;
                    }
                }

                yield return new WaitForSeconds(0.5f);

                // switch to "mode": walking
                if (Time.time > minTimeFlying)
                {
                    // After the minimum time, each half-second tick has a 10% chance to land.
                    if (Random.value < 0.1f)
                        currentState = State.WanderOnFoot;
                }

                // The attractor check runs after the landing roll, so a found attractor overrides
                // a landing.
                CheckAttractor();

                if (attractor)
                    currentState = State.PursueAttractor;
            }

            FSM();
        }

        /// <summary>
        /// Each pursuit picks its own stand-off distance of 0.3 to 1.5 units. Both axes steer
        /// proportionally and are clamped to [-1, 1]: an attractor 1 unit beyond the point 0.4
        /// ahead of the beak gives x = 0.7.
        /// </summary>
        private IEnumerator PursueAttractor()
        {
            float minDistance = UnityEngine.Random.Range(0.3f, 1.5f);

            // go to peck

            while (currentState == State.PursueAttractor)
            {
                if (!attractor)
                {
                    currentState = State.Fly;
                    break;
                }

                peck = false;

                x = Mathf.Clamp((attractor.transform.position.x -
                                 (entity.transform.position.x + entity.LastFacedDirection * 0.4f)) * 0.7f, -1, 1);
                y = Mathf.Clamp((attractor.transform.position.y - entity.transform.position.y) * 0.7f, -1, 1);

                float xDist = Mathf.Abs(attractor.transform.position.x - entity.transform.position.x);

                // if is stuck
                if (Vector3.Distance(entity.transform.position, lastPosition) > 1)
                {
                    lastPosition = entity.transform.position;
                    lastPosTime = Time.time;
                }

                // Within 2.2 units horizontally, the mob descends until grounded, then keeps its
                // height.
                if (xDist < 2.2f)
                {
                    if (entity.Grounded)
                        y = 0;
                    else
                        y = -1;
                }

                // if too close, must not peck but move away from attractor
                if (xDist < minDistance)
                {
                    float dxToAttractor = attractor.transform.position.x - entity.transform.position.x;

                    // If the attractor is behind, the mob steps toward it one frame at a time
                    // until it faces it, skipping the pecking below.
                    if (dxToAttractor < 0 && entity.LastFacedDirection > 0)
                    {
                        x = -1;
                        yield return null;
                        continue;
                    }

                    if (dxToAttractor > 0 && entity.LastFacedDirection < 0)
                    {
                        x = 1;
                        yield return null;
                        continue;
                    }

                    // The mob is close enough and facing the attractor, so it stands still to
                    // peck.
                    x = 0; // peck front of attractor
                }


                // Far away with no real progress for 2.5 s, it hops up in a random direction for
                // 0.35 s to get unstuck.
                if (Vector3.Distance(attractor.transform.position, entity.transform.position) > 2 &&
                    Time.time - lastPosTime > 2.5f)
                {
                    x = UnityEngine.Random.value < 0.5f ? -1 : 1;
                    y = 1;

                    yield return new WaitForSeconds(.35f);
                }
                else
                {
                    // A peck needs both axes at exactly zero, which happens on the ground in front
                    // of the attractor. With attackDelay 2, the next peck comes 1 to 3 s later,
                    // and each peck holds for 1.33 s.
                    if (x == 0 && y == 0 && attackTimer < Time.time)
                    {
                        attackTimer = Time.time + UnityEngine.Random.Range(attackDelay * .5f, attackDelay * 1.5f);
                        peck = true;

                        yield return new WaitForSeconds(1.33f);
                    }

                    peck = false;

                    lastPosition = entity.transform.position;
                    yield return new WaitForSeconds(.5f);
                }
            }

            FSM();
        }

        /// <summary>
        /// The mob stays on foot for at least 30 s. While airborne it descends with a slight random
        /// drift; on the ground it sometimes stops, may peck, and turns.
        /// </summary>
        private IEnumerator WanderOnFoot()
        {
            float minTimeWandering = Time.time + 30;
            
            yield return new WaitForSeconds(0.2f);

            while (currentState == State.WanderOnFoot)
            {
                if (!entity.Grounded)
                {
                    y = -1;
                    x = UnityEngine.Random.Range(-0.5f, 0.5f);
                }
                else
                {
                    y = 0;

                    // A fresh direction is drawn each tick. Only when it differs from the current
                    // x does the mob stop for 4 to 10 s, peck with a 40% chance, and then walk the
                    // new way; a fractional drift value always differs.
                    int newX = UnityEngine.Random.value < 0.5f ? 1 : -1;

                    if (x != newX)
                    {
                        x = 0;
                        yield return new WaitForSeconds(UnityEngine.Random.Range(4f, 10f));

                        if (UnityEngine.Random.value < 0.4f)
                        {
                            peck = true;
                            yield return new WaitForSeconds(1.33f); // 24 fps for 32 frames, 1.33 seconds
                        }

                        peck = false;

                        x = newX;
                    }
                }

                // Decisions come every 1 to 3 s; after the minimum time each tick has a 10% chance
                // to take off again.
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));

                // switch to "mode": flying
                if (Time.time > minTimeWandering)
                {
                    if (UnityEngine.Random.value < 0.1f)
                        currentState = State.Fly;
                }

                CheckAttractor();

                if (attractor)
                    currentState = State.PursueAttractor;
            }

            FSM();
        }

        /// <summary>
        /// The position where the attack starts becomes the leash anchor for the distance check and
        /// for BackToPosition.
        /// </summary>
        private IEnumerator Aggressive()
        {
            x = 0;
            y = 0;

            startAgressivePosition = entity.TargetablePosition;

            while (currentState == State.Aggressive)
            {
                attack = false;

                if (Target == null)
                {
                    currentState = State.Fly;
                }
                else
                {
                    // Steers toward a point 1.6 units above the target and 0.4 units ahead of the
                    // mob's own facing, scaled by 0.7 and clamped.
                    x = Mathf.Clamp(
                        (Target.TargetablePosition.x - (entity.TargetablePosition.x + entity.LastFacedDirection * 0.4f)) *
                        0.7f, -1, 1);
                    y = Mathf.Clamp((Target.TargetablePosition.y + 1.6f - entity.TargetablePosition.y) * 0.7f, -1, 1);

                    // Over water, a small random climb replaces the vertical steering.
                    if (IsWaterBelow())
                        y = UnityEngine.Random.Range(0.1f, 0.5f);

                    // Check if target is on water
                    var chunkBlock = Region.Instance.GetChunkBlock(Target.TargetablePosition);
                    // While the target's cell holds liquid, the mob hovers in 0.2 s steps, rising
                    // when above water and never descending faster than -0.5. The continue then
                    // skips the attack and the leash check for that round.
                    if (Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y).id != 0)
                    {
                        var timer = 0f;
                        while (timer < Random.Range(0.5f, 1.5f))
                        {
                            y = Mathf.Clamp((Target.TargetablePosition.y + 1.6f - entity.TargetablePosition.y) * 0.7f,
                                -1, 1);

                            if (y < 0)
                            {
                                if (IsWaterBelow())
                                    y = UnityEngine.Random.Range(0.3f, 0.7f);
                                else if (y < -0.5f)
                                    y = -0.5f;
                            }

                            timer += 0.2f;
                            yield return new WaitForSeconds(0.2f);
                        }

                        continue;
                    }

                    // attack is close
                    if (Mathf.Abs(x) < 0.2f && Mathf.Abs(y) < 0.3f && attackTimer < Time.time)
                    {
                        attackTimer = Time.time + attackDelay;
                        attack = true; // it will be false next time
                    }

                    yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.06f)); // wait for the can see time

                    if (attack)
                    {
                        // attack pass by
                        if (UnityEngine.Random.value < 0.35f)
                        {
                            attack = false;

                            x = UnityEngine.Random.Range(0.5f, 1f);
                            y = UnityEngine.Random.Range(0.2f, 0.7f);

                            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));

                            // back here next round
                        }
                    }
                }
                
                // if too far, back to position
                if (Vector3.Distance(entity.TargetablePosition, startAgressivePosition) > maxAgressiveDistance)
                {
                    currentState = State.BackToPosition;
                }
            }

            FSM();
        }

        /// <summary>
        /// Flies horizontally toward the anchor with the same obstacle logic as Fly. An attractor
        /// can interrupt the return, and after 7 s the mob gives up, drops its target and goes back
        /// to flying.
        /// </summary>
        private IEnumerator BackToPosition()
        {
            // if stuck on the way, give up after 7 seconds
            float timer = Time.time + 7;

            x = startAgressivePosition.x > entity.TargetablePosition.x ? 1 : -1;

            while (currentState == State.BackToPosition)
            {
                y = 0;

                // check for a block in front
                RaycastHit hit;

                int faceDir = x == 0 ? entity.LastFacedDirection : (int) x;

                if (Physics.Raycast(
                    new Vector3(entity.invertedDirection ? eyePos.x * faceDir * -1 : eyePos.x * faceDir, eyePos.y,
                        eyePos.z), new Vector3(faceDir, 0), out hit, blockAheadDistance, blockAheadLayer.value))
                {
                    // if water below, must swim up
                    if (IsWaterBelow() || Physics.Raycast(
                        new Vector3(entity.invertedDirection ? eyePos.x * faceDir : eyePos.x * faceDir, eyePos.y,
                            eyePos.z), new Vector3(faceDir, -0.25f), blockAheadDistance, blockAheadLayer.value))
                    {
                        y = 1;
                    }
                    else
                    {
                        y = -1;
                    }
                }

                // there is no block in front, check for water
                else
                {
                    if (IsWaterBelow() || Physics.Raycast(
                        new Vector3(entity.invertedDirection ? eyePos.x * faceDir * -1 : eyePos.x * faceDir, eyePos.y,
                            eyePos.z), Vector2.down, 2f, blockAheadLayer.value))
                    {
                        y = 1;
                    }
                    else
                    {
                        float roll = Random.value;

                        // decide to go up
                        if (roll < 0.2f)
                            y = 1;

                        // decide to go down
                        else if (roll < 0.4f)
                            y = -1;
                    }
                }

                yield return new WaitForSeconds(0.5f);
                
                CheckAttractor();
                if (attractor)
                    currentState = State.PursueAttractor;
                
                if (Time.time > timer)
                {
                    currentState = State.Fly;
                    // The death subscription is removed before the target is cleared.
                    if (target != null)
                        target.Death -= OnTargetDeath;
                    Target = null;
                }
            }
            
            FSM();
        }

        /// <summary>
        /// Sightings are ignored while the mob is returning, so it does not turn around as soon as
        /// it is pulled back.
        /// </summary>
        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive && currentState != State.BackToPosition)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }
        
        /// <summary>
        /// Unlike sighting, damage leads to Aggressive only when the mob has no target yet,
        /// whatever its current state.
        /// </summary>
        private void Damaged(object sender, DamageInfoEventArgs args)
        {
            if (Target == null && args.DamageInfo.Entity != null)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Checks the mob's own cell and the four cells below it (offsets 4 down to 0) for a
        /// nonzero liquid id.
        /// </summary>
        private bool IsWaterBelow()
        {
            ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(transform.position);

            for (int y = 4; y >= 0; y--)
            {
                if (Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y - y).id != 0)
                {
                    return true;
                }
            }

            return false;
        }

        //////
        // interface

        public override bool GetKey(string key)
        {
            // Maps named inputs to this AI's flags; any other name reads as not pressed.
            switch (key)
            {
                case "Attack":
                    return attack;
                case "Pecking":
                    return peck;
                default:
                    return false;
            }
        }

        private enum State
        {
            Fly,
            WanderOnFoot,
            Aggressive,
            PursueAttractor,
            SearchAttractor,
            BackToPosition
        }
    }
}
