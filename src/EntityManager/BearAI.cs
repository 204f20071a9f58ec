/*
 * Drives a bear mob through three modes (Wander, Aggressive and BackToPosition), each run as its
 * own coroutine. FSM stops every running coroutine, clears the inputs and starts the one that
 * matches currentState. Each coroutine loops while its state holds and calls FSM on exit, so
 * setting currentState and calling FSM (or letting the loop end) is how the mode changes. Sighting
 * the player, taking damage, the target's death and leaving the Waiting state all re-enter FSM.
 * The coroutines only write input fields (x, run, attack, backwalk and others), and GetKey and the
 * base class expose these to the entity. Paths come from a Pathfind request, which is polled with
 * isDone before its path is read.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class BearAI : BaseMobAI
    {
        public enum State
        {
            Wander,
            Aggressive,
            BackToPosition
        }

        /// <summary>
        /// Passed as the jump-height limit to every path request this bear makes.
        /// </summary>
        public short maxJumpHeight;
        public bool debugPath;
        public bool useJumpRecover;
        public MobAttackController attackController;
        public DamageController damageController;
        public RotateWithGround rotateWithGround;
        [HideInInspector]
        public Vector3 standPosition;

        /// <summary>
        /// Set when a chase path request starts. If that request finishes with no path, the bear
        /// steps backwards once and the flag clears.
        /// </summary>
        private bool backwalkBeforePath;
        /// <summary>
        /// True while a chase path request is outstanding; cleared once its result has been copied
        /// into path.
        /// </summary>
        private bool tracing;
        private bool backwalk;
        private bool attack;
        /// <summary>
        /// The two stand-up flags are held for one frame, like attack, and read through GetKey.
        /// </summary>
        private bool standUpAttack;
        private bool standUpRoarAttack;
        /// <summary>
        /// Both are Time.time deadlines; a move is allowed only once Time.time passes the value.
        /// </summary>
        private float standCooldown, walkBackCooldown;
        private float time;
        private float lastAttackTime;
        private State currentState;

        public override bool IsAggressive
        {
            get
            {
                return currentState == State.Aggressive;
            }
        }

        public State CurrentState
        {
            get
            {
                return currentState;
            }
        }

        /// <summary>
        /// Unsubscribes from the old target's Death before replacing it, so a dropped target's
        /// death can't reset this bear. The machine is restarted only when not already Aggressive,
        /// so retargeting mid-chase keeps the running Aggressive coroutine.
        /// </summary>
        public override void SetTarget(Entity entity)
        {
            if (this.target != null)
            {
                this.target.Death -= new System.EventHandler<DamageInfoEventArgs>(OnTargetDeath);
            }
            base.SetTarget(entity);
            if (this.target)
            {
                this.target.Death += new System.EventHandler<DamageInfoEventArgs>(OnTargetDeath);
            }
            if (this.currentState != State.Aggressive)
            {
                this.currentState = State.Aggressive;
                this.FSM();
            }
        }

        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            // When the helper returns true, the death is ignored here.
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            // base.SetTarget is used because the override would force the state back to
            // Aggressive.
            base.SetTarget(null);
            this.currentState = State.Wander;
            this.FSM();
        }

        private void Start()
        {
            this.currentState = State.Wander;
            // FSM runs before the handlers are attached, so the first coroutine starts even if no
            // event ever fires.
            this.FSM();
            this.entity.Damaged += new System.EventHandler<DamageInfoEventArgs>(this.OnDamaged);
            this.entity.Death += new System.EventHandler<DamageInfoEventArgs>(this.OnDeath);
            this.vision.PlayerOnSight += new System.EventHandler(this.WhenSeePlayer);
            this.entity.StateChange += OnEntityStateChanged;
        }

        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            // FSM starts nothing while the entity is Waiting, so leaving that state must restart
            // it.
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            { // When spawn
                FSM();
            }
        }

        protected override void ResetInputs()
        {
            base.ResetInputs();
            // backwalk is the one input this class adds, so it is cleared along with the base
            // inputs.
            this.backwalk = false;
        }

        private void FSM()
        {
            // Stopping first keeps only one behavior coroutine alive; the started coroutine is the
            // only thing that moves the bear.
            this.StopAllCoroutines();
            // Unity cannot start a coroutine on an inactive object, so nothing is started then.
            if (!this.gameObject.activeInHierarchy)
                return;

            this.ResetInputs();
            if (this.entity.CurrentState == Entity.State.Waiting)
                return;
            
            switch (this.currentState)
            {
                case State.Wander:
                    // Any behavior other than Normal, Stay and StayWithFlip starts no coroutine,
                    // which leaves the bear idle.
                    switch (this.entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            this.StartCoroutine(this.Wander());
                            break;
                        case AIBehavior.Stay:
                        case AIBehavior.StayWithFlip:
                            this.StartCoroutine(this.Stay());
                            break;
                    }
                    break;
                case State.Aggressive:
                    this.StartCoroutine(this.Aggressive());
                    break;
                case State.BackToPosition:
                    this.StartCoroutine(this.BackToPosition());
                    break;
            }
        }

        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            // Reacts only from Wander, so a bear that is chasing or heading home ignores new
            // sightings.
            if (this.entity.aggressive && this.currentState == State.Wander && this.currentState != State.BackToPosition)
            {
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                this.FSM();
            }
        }

        private IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1f);
            this.ResetInputs();
            // Polls once a second and lets FSM choose again once the state or behavior changes.
            while (this.currentState == State.Wander && this.entity.Behavior != AIBehavior.Normal)
            {
                yield return time;
            }
            this.FSM();
        }

        private IEnumerator Wander()
        {
            while (this.currentState == State.Wander)
            {
                int pathCounter = 0;
                // Retries until a path of at least two nodes comes back. pathCounter reaches 4
                // after four failed tries, so from the fifth try on each retry first waits 5 s.
                do
                {
                    if (pathCounter > 3)
                        yield return new WaitForSeconds(5f);

                    Vector2i start = this.entity.GetStartCoordinates();
                    Vector2i end = this.RandomPlaceToGo(start);
                    // RandomPlaceToGo can still return a block cell once its attempts run out, so
                    // the goal is rerolled each frame until it is open.
                    while (Region.Instance.IsBlock(end))
                    { // Don't search a block
                        yield return null;
                        end = this.RandomPlaceToGo(start);
                    }
                    // Node 0 is the start cell, so following begins at node 1.
                    this.pathIndex = 1;
                    this.stuckTime = 0;
                    yield return null;
                    Pathfind.DoRequest(start, end, this.entity.Width, this.entity.Height, this.maxJumpHeight);
                    while (!Pathfind.isDone)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    this.path = Pathfind.path;
                    pathCounter++;
                } while (this.path == null || this.path.Count < 2);
                // Computed for the first segment, which requires a path of at least two nodes, as
                // the loop above ensures.
                this.newJumpTime = this.GetJumpTime();

                while (true)
                {
                    this.ResetInputs();
                    this.FollowPath(0.25f);

                    // A null path ends this trip; the bear pauses 2 to 5 s before the outer loop
                    // picks a new goal.
                    if (this.path == null)
                    {
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }

                    // When stuck, a new goal is picked at once with no pause.
                    if (this.stuckTime >= this.maxStuckTime)
                    {
                        break;
                    }

                    yield return new WaitForSeconds(0.25f);
                }
            }
            this.FSM();
        }

        private IEnumerator Aggressive()
        {
            // The leash check near the loop's end measures from this point, and BackToPosition
            // walks back to it.
            this.startAgressivePosition = this.entity.TargetablePosition;
            this.run = true;
            this.path = null;
            while (this.currentState == State.Aggressive)
            {
                this.ResetInputs();
                float horizontalDistance = HorizontalDistance();
                // A target moving faster than 1.5 horizontally gets a reach of 2.5 when
                // approaching and 1 when moving away; otherwise the reach is 1.5. Example: bear at
                // x 10, target at 12 with velocity -3 gives 2.5, so distance 2 attacks.
                float attackDistance = Mathf.Abs(this.Target.Velocity.x) > 1.5f ? (WalkingToMe() ? 2.5f : 1f) : 1.5f;
                if (horizontalDistance < attackDistance)
                {
                    // If the target is more than 0.1 behind the facing side, one frame of opposite
                    // input turns the bear before it swings.
                    if ((this.entity.LastFacedDirection == 1 && this.Target.TargetablePosition.x + 0.1f < this.entity.TargetablePosition.x) ||
                        (this.entity.LastFacedDirection == -1 && this.Target.TargetablePosition.x - 0.1f > this.entity.TargetablePosition.x))
                    {
                        x = this.entity.LastFacedDirection * -1;
                        yield return null;
                        x = 0f;
                    }

                    // The attack flag is held for a single frame, then 1 s passes before the next
                    // decision.
                    this.attack = true;
                    yield return null;
                    this.attack = false;

                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    // The 12 s cooldown is spent whether or not the 35% roll succeeds, so at most
                    // one try happens per 12 s in the 5 to 9 range.
                    if (horizontalDistance > 5f && horizontalDistance < 9f && Time.time > this.walkBackCooldown)
                    {
                        this.walkBackCooldown = Time.time + 12f;

                        if (Random.value < 0.35f)
                        {
                            this.backwalk = true;
                            this.run = false;
                            ((this.entity.GroundController as GroundController)).BoostWalkSpeed = true;

                            // x points away from the target. The retreat lasts 1.5 to 3 s, is
                            // checked every 0.3 s and stops early once within 2.5.
                            if (Target.TargetablePosition.x < entity.TargetablePosition.x)
                            {
                                x = 1f;
                            }
                            else
                            {
                                x = -1f;
                            }

                            float time = Time.time + Random.Range(1.5f, 3f);
                            while (Time.time < time)
                            {
                                yield return new WaitForSeconds(0.3f);

                                horizontalDistance = HorizontalDistance();
                                if (horizontalDistance < 2.5f)
                                    break;
                            }
                            x = 0f;
                        }
                    }

                    // backwalk stays set for one more frame after a retreat, then clears.
                    if (backwalk)
                    {
                        backwalk = false;
                        yield return null;
                    }

                    horizontalDistance = HorizontalDistance();
                    bool solidBlock = false;
                    // The probe x is negated when facing positive, so standPosition.x is measured
                    // against the facing side.
                    ChunkBlock cb = Region.Instance.GetChunkBlock(this.transform.position + new Vector3(this.entity.LastFacedDirection > 0 ? -this.standPosition.x : this.standPosition.x, this.standPosition.y));
                    if (Region.Instance.GetBlock(cb.chunk, cb.x, cb.y) != 0)
                    { // Button below
                        solidBlock = true;
                    }
                    
                    // The roar wins whenever the distance is strictly between 8 and 12 and the
                    // cooldown has passed. Its 4 s immunity matches the 4 s wait, and the 10 s
                    // cooldown is shared with the stand-up attack.
                    if (solidBlock && horizontalDistance > 8f && horizontalDistance < 12f && Time.time > this.standCooldown)
                    {
                        this.standCooldown = Time.time + 10f;
                        this.standUpRoarAttack = true;
                        this.damageController.AddImmunity(4f);
                        yield return null;
                        this.standUpRoarAttack = false;

                        yield return new WaitForSeconds(4f);
                    }
                    else if (solidBlock && horizontalDistance > 3.5f && Time.time > this.standCooldown && WalkingToMe())
                    {
                        // Reached for distances above 3.5 outside the roar window (for example 5,
                        // or 8 and up if the roar branch failed) and only while the target walks
                        // toward the bear.
                        this.standCooldown = Time.time + 10f;
                        this.standUpAttack = true;
                        this.damageController.AddImmunity(2.2f);
                        yield return null;
                        this.standUpAttack = false;

                        yield return new WaitForSeconds(2.2f);
                    }
                    else
                    {
                        this.run = true;
                        (this.entity.GroundController as GroundController).BoostWalkSpeed = false;

                        // Adopts the finished chase result and resets the follow state so it
                        // starts from node 1.
                        if (this.tracing && Pathfind.isDone)
                        {
                            this.pathIndex = 1;
                            this.stuckTime = 0;
                            this.jumpRecover = 0;
                            this.tracing = false;
                            this.path = Pathfind.path;
                        }

                        // A finished request that left no path makes the bear step backwards for
                        // 0.4 to 1 s, once per request.
                        if (this.backwalkBeforePath && !this.tracing && Pathfind.isDone && this.path == null)
                        {
                            this.backwalkBeforePath = false;
                            this.backwalk = true;
                            this.run = false;
                            (this.entity.GroundController as GroundController).BoostWalkSpeed = true;
                            if (Target.TargetablePosition.x < entity.TargetablePosition.x)
                            {
                                x = 1f;
                            }
                            else
                            {
                                x = -1f;
                            }
                            yield return new WaitForSeconds(Random.Range(0.4f, 1f));
                            x = 0f;
                            yield return null;
                            this.backwalk = false;
                            (this.entity.GroundController as GroundController).BoostWalkSpeed = false;
                        }

                        // A new request is made when the last one is done and returned no path, or
                        // the bear is stuck, or the target has moved more than 3 units since the
                        // last request.
                        if (Pathfind.isDone && (Pathfind.path == null || this.stuckTime >= this.maxStuckTime || Vector3.Distance(Target.TargetablePosition, this.lastTargetPosition) > 3f))
                        {
                            this.lastTargetPosition = Target.TargetablePosition;
                            Vector2i start = this.entity.GetStartCoordinates();
                            Vector3 pos = Target.TargetablePosition;
                            // When the target is to the left, the goal is shifted left by half the
                            // bear's width.
                            if (pos.x < entity.TargetablePosition.x)
                                pos.x -= entity.entityData.width / 2f;
                            Vector2i end = Region.Instance.GetPlanetPosition(pos);
                            this.pathIndex = 1;
                            this.stuckTime = 0;
                            
                            Pathfind.DoRequest(start, end, this.entity.Width, this.entity.Height, this.maxJumpHeight);
                            this.tracing = true;
                            this.backwalkBeforePath = true;
                        }

                        // Follows only while nodes remain; the frame's delta time is passed as the
                        // step.
                        if (this.path != null && this.path.Count > 1 && this.pathIndex < this.path.Count)
                        {
                            this.FollowPath(Time.deltaTime);
                        }
                    }
                }

                yield return null;

                // Leash: beyond maxAgressiveDistance from where the chase began, the target is
                // dropped and unsubscribed, and the loop exits into BackToPosition.
                if (Vector3.Distance(this.entity.TargetablePosition, this.startAgressivePosition) > this.maxAgressiveDistance)
                {
                    this.currentState = State.BackToPosition;
                    if (target != null)
                        target.Death -= OnTargetDeath;
                    this.Target = null;
                }
            }
            this.FSM();
        }

        private IEnumerator BackToPosition()
        {
            // The whole return trip is capped at 6 s, after which the bear falls back to Wander.
            float timer = Time.time + 6f;
            while (this.currentState == State.BackToPosition)
            {
                int pathCounter = 0;
                do
                {
                    if (pathCounter > 3)
                        yield return new WaitForSeconds(5f);

                    // Retries follow the same pattern as Wander, including the 5 s wait from the
                    // fifth try on.
                    Vector2i start = this.entity.GetStartCoordinates();
                    Vector2i end = Region.Instance.GetPlanetPosition(this.startAgressivePosition);
                    // If the home cell is now solid it cannot be reached, or if the 6 seconds are
                    // up, the bear switches straight to Wander.
                    if (Region.Instance.IsBlock(end) || Time.time > timer)
                    {
                        this.currentState = State.Wander;
                        this.FSM();
                        yield break;
                    }
                    this.pathIndex = 1;
                    this.stuckTime = 0;
                    yield return null;
                    Pathfind.DoRequest(start, end, this.entity.Width, this.entity.Height, this.maxJumpHeight);
                    while (!Pathfind.isDone)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    this.path = Pathfind.path;
                    pathCounter++;
                } while (this.path == null || this.path.Count < 2);
                this.newJumpTime = this.GetJumpTime();

                while (true)
                {
                    this.ResetInputs();
                    this.FollowPath(0.25f);

                    // A null path or being stuck ends this trip; without the timer the loop would
                    // request the home path again.
                    if (this.path == null)
                    {
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }

                    if (this.stuckTime >= this.maxStuckTime)
                    {
                        break;
                    }

                    yield return new WaitForSeconds(0.25f);
                }

                // Reaching home does not end this state; only the 6 s timer does, so it keeps
                // re-requesting the home path until then.
                if (Time.time > timer)
                {
                    this.currentState = State.Wander;
                }
            }
            this.FSM();
        }

        /// <summary>
        /// Rolls an offset of x in -60..59 and y in -10..49, as the integer Random.Range excludes
        /// its max. attempts hits 0 on the tenth roll, and from then on block cells are accepted. A
        /// goal must also differ from start by at least 2 in x or y, or it is rolled again with no
        /// cap. Example: start (100,20), roll (101,21), then reroll.
        /// </summary>
        private Vector2i RandomPlaceToGo(Vector2i start)
        {
            Vector2i end;
            int attempts = 10;
            while (true)
            {
                end = new Vector2i(start.x + Random.Range(-60, 60), start.y + Random.Range(-10, 50));
                attempts--;

                if (attempts > 0 && Region.Instance.IsBlock(end.x, end.y)) // Don't search a block
                    continue;

                if (Mathf.Abs(start.x - end.x) >= 2 || Mathf.Abs(start.y - end.y) >= 2) // Don't search equal position
                    break;
            }
            return end;
        }

        private float GetJumpTime()
        {
            // Applies only when the next node is higher. The caller must keep pathIndex between 1
            // and the last node.
            if (path[this.pathIndex].y > path[this.pathIndex - 1].y)
            { // Jumping
                bool platformOver = true;
                // A nonzero result needs this check to fail, so a node above ground always yields
                // 0.
                if (!IsNodeAboveGround(pathIndex))
                    platformOver = false;
                int i;
                // Walks forward over rising nodes while each later one does not start on ground or
                // a platform. After the first three steps, each rise may span at most 3 cells in
                // x. i stops at the first node that breaks the chain, or at the last node.
                for (i = this.pathIndex; i + 1 < path.Count; i++)
                {
                    if (path[i+1].y > path[i].y && // Is jumping
                       (i == pathIndex || !Region.Instance.IsGround(path[i].x, path[i].y - 1)) && // No start jumping over ground
                       (i - pathIndex <= 2 || Mathf.Abs(path[i + 1].x - path[i].x) <= 3) && // Not jump on the start
                       (i == pathIndex || !Region.Instance.IsPlatform(path[i].x, path[i].y - 1))) // No start over a platform
                    {

                    }
                    else
                    {
                        break;
                    }
                }
                // Height in cells from the bear's current cell to the end of the rising chain.
                // Example: chain top at y 25 and bear at y 22 gives 3, which returns 0.5.
                int yToGo = path[i].y - Region.Instance.GetPlanetPosition(transform.position - entity.Difference).y;
                // Only a grounded bear gets a value; otherwise it falls through to 0.
                if (yToGo > 0 && entity.Grounded && !platformOver)
                {
                    switch (yToGo)
                    {
                        case 1: return 0.01f;
                        case 2: return 0.1f;
                        case 3: return 0.5f;
                        case 4: return 0.6f;
                        case 5: return 0.6f;
                        default: return 0.5f;
                    }
                }
            }
            
            return 0f;
        }

        private float HorizontalDistance()
        {
            // Only x counts, so a target straight above reads as distance 0.
            return Mathf.Abs(Target.TargetablePosition.x - this.entity.TargetablePosition.x);
        }

        /// <summary>
        /// True when the target's x velocity points toward the bear; a standing target never
        /// counts.
        /// </summary>
        private bool WalkingToMe()
        {
            if (Target.Velocity.x > 0f && entity.targetablePosition.x > Target.targetablePosition.x)
                return true;

            if (Target.Velocity.x < 0f && entity.targetablePosition.x < Target.targetablePosition.x)
                return true;

            return false;
        }

        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            // Only from Wander, and only for damage with a source that is not this bear itself.
            if (this.currentState == State.Wander && args.DamageInfo.Entity != null && args.DamageInfo.Entity != this.entity && this.currentState != State.Aggressive)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                this.FSM();
            }
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            // Stops behavior but leaves currentState as it is, so FSM would resume the same mode.
            this.ResetInputs();
            this.StopAllCoroutines();
        }

        /// <summary>
        /// Maps action names to the one-frame or held flags; any other name returns false.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Normal Attack":
                    return attack;
                case "Stand Up Attack":
                    return standUpAttack;
                case "Stand Up Roar Attack":
                    return standUpRoarAttack;
                case "Jump":
                    return jump;
                case "BackWalk":
                    return backwalk;
            }
            return false;
        }

        private void OnDrawGizmos()
        {
            // Draws each node as a small cube, with the current pathIndex node in red and lines
            // between consecutive nodes.
            if (this.debugPath && this.path != null && this.path.Count > 0)
            {
                Vector2i start = this.path[0];
                Gizmos.color = new Color(0f, 1f, 0f);
                Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(start), new Vector3(0.15f, 0.15f));
                for (int i = 1; i < this.path.Count; i++)
                {
                    Vector2i end = this.path[i];
                    if (i == this.pathIndex)
                    {
                        Gizmos.color = Color.red;
                    }
                    else
                    {
                        Gizmos.color = new Color(0f, 1f, 0f);
                    }
                    Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(end), new Vector3(0.15f, 0.15f));
                    Gizmos.color = new Color(0f, 0.8f, 0f);
                    Gizmos.DrawLine(Region.Instance.GetWorldCoordinates(start), Region.Instance.GetWorldCoordinates(end));
                    start = end;
                }
            }
        }
    }
}
