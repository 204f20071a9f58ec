/*
 * Runs an NPC's behaviour as a state machine of coroutines. FSM stops whatever routine is running
 * and starts the one for currentState: Wander dispatches on the entity's behaviour to Wander, Stay
 * or Patrol, and Aggressive chases the target. Each routine loops while its state holds and calls
 * FSM as its last step, so the next state's routine takes over. FSM does nothing until Start's
 * half-second delay sets allowFSM. Paths come from asynchronous Pathfind requests that are polled
 * through isDone and then followed with FollowPath. The jump, backstep and attack flags the
 * routines set are read back through GetKey and the main-hand properties.
 */
using System.Collections;
using UnityEngine;


namespace EntityManager
{
    public class SpecialNpcAI : NpcAI
    {
        /// <summary>
        /// When set, OnDrawGizmos draws the current path in the scene view.
        /// </summary>
        public bool debugPath;
        private bool backstep;
        private bool attack;
        /// <summary>
        /// Stays false until Start's delay ends, so state changes made earlier are only recorded
        /// and no routine starts for them.
        /// </summary>
        private bool allowFSM;
        /// <summary>
        /// Taken once in Start; every goal RandomPatrol picks is built around it rather than around
        /// the NPC's current cell.
        /// </summary>
        private Vector2i startPosition;
        private State currentState;

        /// <summary>
        /// Unlike a direct write to currentState, which a running routine only notices at its next
        /// loop check, the setter clears inputs and restarts the state machine at once.
        /// </summary>
        public State CurrentState
        {
            get { return currentState; }
            set
            {
                currentState = value;
                ResetInputs();
                FSM();
            }
        }

        public override bool IsAggressive
        {
            get { return currentState == State.Aggressive; }
        }

        /// <summary>
        /// Moves the Death subscription from the old target to the new one, so only the current
        /// target's death reaches OnTargetDeath.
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

            // The check keeps an NPC that is already aggressive from restarting Aggressive, which
            // would repeat its random start delay and drop a pending path request.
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
            CurrentState = State.Wander;
            FSM();
        }

        /// <summary>
        /// Adds this class's jump and backstep flags to the base reset; attack is cleared
        /// separately inside Aggressive.
        /// </summary>
        protected override void ResetInputs()
        {
            base.ResetInputs();
            jump = false;
            backstep = false;
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine. A state set during the delay, for
        /// example Aggressive from SetTarget, is kept, and only None is turned into Wander.
        /// </summary>
        protected virtual IEnumerator Start()
        {
            startPosition = entity.GetStartCoordinates();

            yield return new WaitForSeconds(0.5f);

            if (currentState == State.None)
                currentState = State.Wander;

            allowFSM = true;
            FSM();

            // These handlers are attached after the delay, so damage or sightings in the first
            // half second start no reaction.
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            vision.PlayerOnSight += WhenSeePlayer;
        }

        /// <summary>
        /// Calling StopAllCoroutines first keeps a single routine alive at a time; because it also
        /// ends the routine that calls FSM, each routine calls it as its final step.
        /// </summary>
        protected override void FSM()
        {
            if (!allowFSM)
                return;

            StopAllCoroutines();

            // Unity cannot start coroutines on an inactive GameObject, so nothing is started.
            if (!gameObject.activeInHierarchy)
                return;

            switch (currentState)
            {
                case State.Wander:

                    switch (entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            StartCoroutine(Wander());
                            break;

                        case AIBehavior.Stay:
                            StartCoroutine(Stay());
                            break;

                        case AIBehavior.Patrol:
                            StartCoroutine(Patrol());
                            break;
                    }

                    break;

                case State.Aggressive:
                    StartCoroutine(Aggressive());
                    break;
            }
        }

        /// <summary>
        /// Skips the first frame, then repeats: wait out the entity's Waiting state, find a random
        /// reachable goal, and follow the path until it ends or the NPC is stuck.
        /// </summary>
        protected virtual IEnumerator Wander()
        {
            yield return null;

            while (currentState == State.Wander)
            {
                while (entity.CurrentState == Entity.State.Waiting)
                    yield return new WaitForSeconds(0.5f);

                int pathCounter = 0;

                do
                {
                    // The counter is checked before each attempt: attempts one to four run at
                    // once, and the fifth and every later attempt wait 5 s first (counter 4 > 3).
                    if (pathCounter > 3)
                        yield return new WaitForSeconds(5f);

                    Vector2i start = entity.GetStartCoordinates();
                    Vector2i end = RandomPlaceToGo(start);

                    // RandomPlaceToGo can still return a solid cell once its tries run out, so the
                    // goal is re-rolled once per frame until it is open.
                    while (Region.Instance.IsBlock(end))
                    {
                        yield return null;
                        end = RandomPlaceToGo(start);
                    }

                    yield return null;

                    Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true, true, true);

                    while (!Pathfind.isDone)
                        yield return new WaitForSeconds(0.2f);

                    path = Pathfind.path;
                    pathCounter++;
                } while (path == null || path.Count < 2);

                // A path needs at least two nodes to pass the loop above; following starts from
                // the second node.
                pathIndex = 1;
                stuckTime = 0f;
                jumpRecover = 0;
                newJumpTime = GetJumpTime(false);

                // Steps the path every 0.25 s, passing that interval to FollowPath. The loop ends
                // when the path is cleared, after a 2 to 5 s rest, or when stuckTime reaches
                // maxStuckTime; the outer loop then picks a new goal.
                while (true)
                {
                    ResetInputs();
                    FollowPath(0.25f);

                    if (path == null)
                    {
                        ResetInputs();
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }

                    if (stuckTime >= maxStuckTime)
                        break;

                    yield return new WaitForSeconds(0.25f);
                }
            }

            FSM();
        }

        /// <summary>
        /// The random delay of up to one second spreads out NPCs that turn aggressive together.
        /// tracing marks a path request that has been sent but not yet collected.
        /// </summary>
        protected virtual IEnumerator Aggressive()
        {
            yield return new WaitForSeconds(Random.value);

            bool tracing = false;
            run = true;
            path = null;

            OnStartAggressiveness();

            while (currentState == State.Aggressive)
            {
                while (entity.CurrentState == Entity.State.Waiting)
                    yield return new WaitForSeconds(0.5f);

                // Inputs are cleared every frame, so any input lasts only as long as this pass
                // keeps setting it.
                ResetInputs();
                attack = false;

                if (Target != null)
                {
                    float distance = Vector3.Distance(Target.TargetablePosition, entity.TargetablePosition);
                    float attackDistance = 2f;

                    if (distance < attackDistance)
                    {
                        // attack stays true for exactly one frame, so each swing reads as a single
                        // press, followed by a half-second pause.
                        attack = true;
                        yield return null;
                        attack = false;
                        yield return new WaitForSeconds(0.5f);
                    }
                    else
                    {
                        // a requested path is ready
                        if (tracing && Pathfind.isDone)
                        {
                            pathIndex = 1;
                            stuckTime = 0f;
                            jumpRecover = 0;
                            tracing = false;
                            path = Pathfind.path;
                        }

                        // ask for a new path if there is none, if stuck or if the target moved away
                        if (Pathfind.isDone)
                        {
                            // Asks again when there is no path, the NPC is stuck, or the target
                            // has moved more than 3 units from where it stood at the last request;
                            // for example, from x 10 to x 13.5 is 3.5 and triggers a new path.
                            if (Pathfind.path == null || stuckTime >= maxStuckTime ||
                                Vector3.Distance(Target.TargetablePosition, lastTargetPosition) > 3f)
                            {
                                lastTargetPosition = Target.TargetablePosition;

                                Vector2i start = entity.GetStartCoordinates();
                                Vector2i end = Region.Instance.GetPlanetPosition(Target.TargetablePosition);

                                pathIndex = 1;
                                stuckTime = 0f;

                                Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true, true, true);
                                tracing = true;
                            }
                        }

                        // Guards FollowPath against a missing, too-short or finished path while a
                        // request is pending; here it advances by the frame time.
                        if (path != null && path.Count > 1 && pathIndex < path.Count)
                            FollowPath(Time.deltaTime);
                    }

                    yield return null;
                }
                else
                {
                    // With no target the loop ends and the FSM call below starts the wander
                    // routine.
                    currentState = State.Wander;
                }
            }

            FSM();
        }

        /// <summary>
        /// Holds still, checking once a second with one cached wait object, until the state leaves
        /// Wander.
        /// </summary>
        protected virtual IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1);

            ResetInputs();
            while (currentState == State.Wander)
                yield return time;

            FSM();
        }

        /// <summary>
        /// Works like Wander, but its goals come from RandomPatrol around the fixed startPosition
        /// and pathfinding is polled every 0.4 s.
        /// </summary>
        protected virtual IEnumerator Patrol()
        {
            yield return null;

            while (currentState == State.Wander)
            {
                while (entity.CurrentState == Entity.State.Waiting)
                    yield return new WaitForSeconds(0.5f);

                int pathCounter = 0;

                do
                {
                    if (pathCounter > 3)
                        yield return new WaitForSeconds(5f);

                    Vector2i end = RandomPatrol(startPosition);

                    yield return null;

                    Pathfind.DoRequest(entity.GetStartCoordinates(), end, entity.Width, entity.Height, entity.JumpHeight, true, true, true);

                    while (!Pathfind.isDone)
                        yield return new WaitForSeconds(0.4f);

                    path = Pathfind.path;
                    pathCounter++;
                } while (path == null || path.Count < 2);

                pathIndex = 1;
                stuckTime = 0f;
                jumpRecover = 0;
                newJumpTime = GetJumpTime(false);

                while (true)
                {
                    ResetInputs();
                    FollowPath(0.25f);

                    if (path == null)
                    {
                        ResetInputs();
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }

                    if (stuckTime >= maxStuckTime)
                        break;

                    yield return new WaitForSeconds(0.25f);
                }
            }

            FSM();
        }

        /// <summary>
        /// Only entities marked aggressive react to seeing the player.
        /// </summary>
        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive)
            {
                BecomeAgressive();
            }
        }

        /// <summary>
        /// Makes the player the target from outside this class; the state machine restarts only if
        /// the NPC was not already aggressive.
        /// </summary>
        public void BecomeAgressive()
        {
            // Stops coroutines only once the FSM is running and the character is not yet aggressive.
            if (allowFSM && currentState != State.Aggressive)
                StopAllCoroutines();

            Target = GameManager.Instance.player.Entity;

            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Chooses a goal on start's row up to 10 cells left or right, lifts it out of solid cells,
        /// then walks back to start column by column, climbing wherever it meets a block. A column
        /// that uses all ten climbs marks the goal unreachable and falls back to start.
        /// </summary>
        protected virtual Vector2i RandomPatrol(Vector2i start)
        {
            Vector2i destination;
            int tries = 10;

            while (true)
            {
                // The integer overload of Random.Range excludes its maximum, so the offset is -10
                // to 9.
                destination = new Vector2i(start.x + Random.Range(-10, 10), start.y);

                // climb out of blocks
                int climb = 10;
                for (; Region.Instance.IsBlock(destination.x, destination.y) && climb > 0; climb--)
                    destination.y++;

                tries--;

                // walk back to the start and check the way can be climbed
                bool reachable = true;
                Vector2i step = destination;

                while (step.x != start.x && reachable)
                {
                    if (start.x < step.x)
                        step.x--;
                    else
                        step.x++;

                    if (Region.Instance.IsBlock(step.x, step.y))
                    {
                        climb = 10;
                        for (; Region.Instance.IsBlock(step.x, step.y) && climb > 0; climb--)
                            step.y++;

                        if (climb == 0)
                        {
                            reachable = false;
                            destination = start;
                        }
                    }
                }

                // A goal still inside a block is redrawn while tries remain.
                if (tries > 0 && Region.Instance.IsBlock(destination.x, destination.y))
                    continue;

                // A goal must be at least 2 cells away on some axis. A fallback to start never
                // meets this, so the loop draws again until the tries run out.
                if (tries <= 0 || Mathf.Abs(start.x - destination.x) >= 2 || Mathf.Abs(start.y - destination.y) >= 2)
                    break;
            }

            return destination;
        }

        /// <summary>
        /// Draws goals up to 60 cells sideways and from 10 below to 49 above (the maxima are
        /// exclusive). A solid goal is redrawn only while tries remain; after that a solid goal can
        /// be returned, and a goal within one cell on both axes is always redrawn.
        /// </summary>
        protected virtual Vector2i RandomPlaceToGo(Vector2i start)
        {
            Vector2i destination;
            int tries = 10;

            while (true)
            {
                destination = new Vector2i(start.x + Random.Range(-60, 60), start.y + Random.Range(-10, 50));

                tries--;

                if (tries > 0 && Region.Instance.IsBlock(destination.x, destination.y))
                    continue;

                if (Mathf.Abs(start.x - destination.x) >= 2 || Mathf.Abs(start.y - destination.y) >= 2)
                    break;
            }

            return destination;
        }

        /// <summary>
        /// Takes the attacker as target only when not already aggressive; damage without a source
        /// entity is ignored.
        /// </summary>
        protected virtual void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            if (currentState != State.Aggressive && args.DamageInfo.Entity != null)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Freezes the NPC by clearing its inputs and ending the active routine.
        /// </summary>
        protected virtual void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
        }

        //////
        // interface

        public override bool MainHandButton
        {
            get { return attack; }
        }

        /// <summary>
        /// Held and pressed both read attack, which Aggressive keeps true for a single frame per
        /// swing.
        /// </summary>
        public override bool MainHandButtonDown
        {
            get { return attack; }
        }

        /// <summary>
        /// Maps named inputs to this AI's flags; any other name reads as not pressed.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return jump;
                case "SpecialMove":
                    return backstep;
                case "Attack":
                    return attack;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Draws every path node as a small wire cube and links neighbouring nodes with lines; the
        /// node at pathIndex, which is the one being followed, is drawn in red.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (debugPath && path != null && path.Count > 0)
            {
                Vector2i previous = path[0];

                Gizmos.color = new Color(0f, 1f, 0f);
                Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(previous), new Vector3(0.15f, 0.15f));

                for (int i = 1; i < path.Count; i++)
                {
                    Vector2i current = path[i];

                    if (i == pathIndex)
                        Gizmos.color = Color.red;
                    else
                        Gizmos.color = new Color(0f, 1f, 0f);

                    Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(current), new Vector3(0.15f, 0.15f));

                    Gizmos.color = new Color(0f, 0.8f, 0f);
                    Gizmos.DrawLine(Region.Instance.GetWorldCoordinates(previous), Region.Instance.GetWorldCoordinates(current));

                    previous = current;
                }
            }
        }

        /// <summary>
        /// None is the default value before Start assigns a state.
        /// </summary>
        public enum State
        {
            None,
            Wander,
            Aggressive
        }
    }
}
