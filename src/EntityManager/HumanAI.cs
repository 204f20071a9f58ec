/*
 * Drives a human NPC by setting virtual input flags (jump, run, main hand, caring, horizontal x),
 * which are exposed through GetKey and the main-hand properties instead of coming from a player. A
 * state field picks one coroutine loop in FSM: wander, stay or patrol according to the entity's
 * behavior, attack a target, follow, travel to the NPC's city, or work a job schedule by time of
 * day. Each loop requests a route from Pathfind, polls isDone, then steps along path with
 * FollowPath until the route ends or stuckTime reaches maxStuckTime. When a loop sees that its
 * state has changed, it exits and calls FSM, which stops all coroutines and starts the loop for
 * the new state. Damage, sighting the player, a target's death, behavior changes and re-enabling
 * the object all re-enter FSM.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EntityManager
{
    /// <summary>
    /// Inherited state such as path, pathIndex, stuckTime, jump, run and x is shared by every loop,
    /// which is why each loop resets it before following a new route.
    /// </summary>
    public class HumanAI : NpcAI
    {
        /// <summary>
        /// Source of NpcData (held weapon, job, bed and work positions) and of the City that the
        /// job and travel loops read.
        /// </summary>
        public NPC npc;
        public bool debugPath;
        /// <summary>
        /// Tool item that the Farmer schedule turns into an item stack for the main hand when a
        /// crop's caring tool is Hoe.
        /// </summary>
        public ToolItem hoe;
        /// <summary>
        /// Tool item put in the main hand only for the caring time of WateringCan crops, then
        /// removed.
        /// </summary>
        public ToolItem waterinCan;

        /// <summary>
        /// Only its IsSleeping flag is read, so the night branch of the Farmer schedule stops
        /// walking to the bed once the NPC is asleep.
        /// </summary>
        public BedController bedController;

        /// <summary>
        /// Reported through GetKey as SpecialMove; ResetInputs clears it.
        /// </summary>
        private bool backstep;
        /// <summary>
        /// Backs both MainHandButton and MainHandButtonDown; Aggressive raises it for a single
        /// frame per swing.
        /// </summary>
        private bool mainHand;
        /// <summary>
        /// Reported as the Caring key; raised for one frame when a farmer starts caring for a crop.
        /// </summary>
        private bool caringAction;
        /// <summary>
        /// Caring data of the crop currently being worked, replaced at the start of each work visit
        /// and again on arrival if the crop has changed.
        /// </summary>
        [HideInInspector]
        public Caring caring;

        /// <summary>
        /// Top-level mode; FSM maps each value to one coroutine, and Wander is further split by
        /// entity.Behavior. None lasts only until Start finishes and starts nothing.
        /// </summary>
        public enum State
        {
            None,
            Wander,
            Aggressive,
            JobSchedule,
            GoToCity,
            Follow
        }
        private State currentState = State.None;
        /// <summary>
        /// Setting through the property always clears inputs and restarts the loop, even when the
        /// value is unchanged. Code that writes currentState directly skips ResetInputs, so it must
        /// call FSM itself or rely on a running loop noticing the change.
        /// </summary>
        public State CurrentState
        {
            get => currentState; 
            set
            {
                currentState = value;
                ResetInputs();
                FSM();
            }
        }

        /// <summary>
        /// Aggression is read from the state, so the NPC counts as aggressive as soon as SetTarget
        /// or OnDamaged switches the state, before the Aggressive loop's random start delay ends.
        /// </summary>
        public override bool IsAggressive => currentState == State.Aggressive;

        /// <summary>
        /// Tile coordinates captured once in Start; Patrol routes always begin here, so a patroller
        /// keeps returning to its spawn area.
        /// </summary>
        private Vector2i startPosition;
        /// <summary>
        /// Stays false during Start's half-second delay; FSM does nothing until then, and
        /// StartFollowing and BecomeAgressive check it before stopping coroutines.
        /// </summary>
        private bool started = false;
        /// <summary>
        /// Moves the Death subscription from the old target to the new one, so OnTargetDeath reacts
        /// only to the current target. The state is written through the field, so inputs are not
        /// reset. FSM is restarted only when the NPC was not already aggressive, which lets a
        /// running attack keep its loop while the target changes. A null entity still switches the
        /// state to Aggressive.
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
        /// Handler attached in SetTarget to the target's Death event. Unless DropTargetDeathIfGone
        /// reports the event as handled, it unsubscribes and clears the target through
        /// base.SetTarget, so this class's override cannot flip the state back to Aggressive. It
        /// then sets Wander through the property, which resets inputs and restarts the loop.
        /// </summary>
        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            if (target != null)
            {
                target.Death -= OnTargetDeath;
            }
            base.SetTarget(null);
            CurrentState = State.Wander;
        }
        /// <summary>
        /// Adds jump, caringAction and backstep to the base reset.
        /// </summary>
        protected override void ResetInputs()
        {
            base.ResetInputs();
            jump = false;
            caringAction = false;
            backstep = false;
        }
        /// <summary>
        /// Unity runs this Start as a coroutine. SetTarget, StartFollowing or BecomeAgressive
        /// called during the half-second wait only set currentState, and that choice is kept here;
        /// Wander is used only if the state is still None. Events are subscribed after the wait, so
        /// damage or a sighting in the first half second gets no reaction.
        /// </summary>
        IEnumerator Start()
        {
            startPosition = entity.GetStartCoordinates();
            yield return new WaitForSeconds(0.5f);
            if (currentState == State.None)
            {
                currentState = State.Wander;
            }
            started = true;
            FSM();
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            entity.BehaviorChange += OnBehaviorChange;
            vision.PlayerOnSight += WhenSeePlayer;
        }
        /// <summary>
        /// Unity stops a MonoBehaviour's coroutines when its object is deactivated, so re-enabling
        /// restarts the current state's loop; before Start finishes, Start itself does this.
        /// </summary>
        private void OnEnable()
        {
            if (started)
            {
                StopAllCoroutines();
                FSM();
            }
        }
        /// <summary>
        /// Any behavior change restarts the loop, so an NPC in the Wander state switches among
        /// Wander, Stay and Patrol.
        /// </summary>
        protected void OnBehaviorChange(AIBehavior behavior)
        {
            StopAllCoroutines();
            FSM();
        }
        /// <summary>
        /// Stops every coroutine first so two state loops never drive the inputs at once.
        /// StartCoroutine fails on an inactive object, so nothing is started then. OnEnable starts
        /// the state again later. Before Start has finished its delay only the state is kept, and
        /// Start starts it.
        /// </summary>
        protected override void FSM()
        {
            if (!started) return;
            // Only Aggressive and Follow turn running back on, so every other loop walks.
            run = false;
            StopAllCoroutines();
            if (!gameObject || !gameObject.activeInHierarchy)
            {
                return;
            }
            switch (currentState)
            {
                case State.Wander:
                    // A behavior value not listed here starts no loop, leaving the NPC idle until
                    // the behavior or state changes.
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
                case State.JobSchedule:
                    StartCoroutine(JobSchedule());
                    break;
                case State.GoToCity:
                    StartCoroutine(GoToCity());
                    break;
                case State.Follow:
                    StartCoroutine(Follow());
                    break;
            }
        }
        /// <summary>
        /// Roams to random reachable spots near the current position. Each round searches for a
        /// route of at least two points, then steps along it every quarter second, passing 0.25 to
        /// FollowPath to match the wait. A round ends when the route is dropped, followed by a
        /// two-to-five-second rest, or when the NPC is stuck. The outer loop then picks a new spot
        /// until the state leaves Wander.
        /// </summary>
        IEnumerator Wander()
        {
            yield return null;
            while (currentState == State.Wander)
            {
                int pathCounter = 0;
                do
                {
                    // Drowning escape: with the head submerged and oxygen under 3, jump pulses are
                    // sent until oxygen climbs back to 6, before any new route is sought.
                    if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                        entity.EntityInfo.CurrentOxygen < 3)
                    {
                        jump = true;
                        yield return new WaitForSeconds(0.6f);
                        jump = false;
                        while (entity.EntityInfo.CurrentOxygen < 6)
                        {
                            jump = true;
                            yield return new WaitForSeconds(0.6f);
                            jump = false;
                            yield return null;
                        }
                        jump = false;
                    }
                    // pathCounter counts searches in this round; from the fifth try on, each
                    // search waits five seconds first, so an unreachable area is not requested
                    // over and over without pause.
                    if (pathCounter > 3)
                    {
                        yield return new WaitForSeconds(5);
                    }
                    Vector2i start = entity.GetStartCoordinates();
                    Vector2i end = RandomPlaceToGo(start);
                    // RandomPlaceToGo can still return a block cell, so the goal is drawn again,
                    // one frame apart, until it is open.
                    while (Region.Instance.IsBlock(end))
                    {
                        yield return null;
                        end = RandomPlaceToGo(start);
                    }
                    yield return null;
                    Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                    // The request finishes later; isDone is polled every 0.2 seconds before path
                    // is read.
                    while (!Pathfind.isDone)
                        yield return new WaitForSeconds(0.2f);
                    path = Pathfind.path;
                    pathCounter++;
                } while (path == null || path.Count < 2);
                // A route needs two points because following begins at index 1; the stuck and jump
                // counters are cleared for the new route.
                pathIndex = 1;
                stuckTime = 0;
                jumpRecover = 0;
                newJumpTime = GetJumpTime(false);
                while (true)
                {
                    // Inputs are cleared every step so that FollowPath sets only what this step
                    // needs.
                    ResetInputs();
                    if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                        entity.EntityInfo.CurrentOxygen < 3)
                    {
                        jump = true;
                        yield return new WaitForSeconds(1f);
                        jump = false;
                        while (entity.EntityInfo.CurrentOxygen < 6)
                        {
                            jump = true;
                            yield return new WaitForSeconds(1f);
                            jump = false;
                            yield return null;
                        }
                        jump = false;
                    }
                    FollowPath(0.25f);
                    // A null path after FollowPath ends the route with a random rest of two to
                    // five seconds; being stuck ends it at once so that a new spot is chosen.
                    if (path == null)
                    {
                        ResetInputs();
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }
                    else if (stuckTime >= maxStuckTime)
                    {
                        break;
                    }
                    yield return new WaitForSeconds(0.25f);
                }
            }
            // Reached only after the state changes; FSM starts whichever loop the new state needs.
            FSM();
        }
        /// <summary>
        /// Chases and hits Target every frame. A random start delay of up to two seconds means NPCs
        /// that turn aggressive together start at different times. Each frame either turns around,
        /// swings, or keeps following a route. The route is re-requested whenever there is none,
        /// the NPC is stuck, or the target has moved more than 3 units from where the last request
        /// aimed. Losing Target sets Wander, and the loop exits into FSM.
        /// </summary>
        IEnumerator Aggressive()
        {
            yield return new WaitForSeconds(Random.value * 2f);
            bool tracing = false;
            run = true;
            // path is cleared so that a route from the previous state is not followed; the first
            // frame with Pathfind idle requests a new one.
            path = null;
            OnStartAggressiveness();
            while (currentState == State.Aggressive)
            {
                ResetInputs();
                // Cleared every frame so that a swing lasts only the frame in which it was raised.
                mainHand = false;
                if (Target != null)
                {
                    // Signed horizontal gap measured along the facing direction, where a positive
                    // value means the target is ahead. Facing left (-1) with the target 2 units
                    // further left gives (-2)·(-1) = 2, so the target is ahead.
                    float distance = (Target.TargetablePosition.x - entity.TargetablePosition.x) * entity.LastFacedDirection;
                    float height = Target.transform.position.y - entity.transform.position.y;
                    // Close-combat checks apply only while the target is less than 2.6 units above
                    // or 2.4 below; a target level with or above the NPC is engaged only while the
                    // NPC is really grounded.
                    if (height < 2.6f && height > -2.4f)
                    {
                        if (height < 0 || entity.ReallyGrounded)
                        {
                            // A target behind and within 3.5 units makes the NPC step the other
                            // way for one frame, turning it to face the target before attacking.
                            if (distance < 0 && distance > -3.5f)
                            {
                                x = entity.LastFacedDirection * -1;
                                yield return null;
                                continue;
                            }
                            // Reach by held weapon: Spear 3.6; GreatSword or GreatHammer 3.5; any
                            // other weapon, a non-weapon item or an empty hand 2.
                            float distanceTillHit = npc.NpcData.mainHand != null && npc.NpcData.mainHand is Weapon ?
                                (npc.NpcData.mainHand as Weapon).weaponType == WeaponType.Spear ? 3.6f : 
                                (npc.NpcData.mainHand as Weapon).weaponType == WeaponType.GreatSword ||
                                (npc.NpcData.mainHand as Weapon).weaponType == WeaponType.GreatHammer ? 3.5f :
                                2f : 2f;
                            // A swing is one frame of mainHand followed by half a second without
                            // input, so hits are spaced at least half a second apart.
                            if (distance > 0 && distance < distanceTillHit)
                            {
                                mainHand = true;
                                yield return null;
                                mainHand = false;
                                yield return new WaitForSeconds(0.5f);
                                continue;
                            }
                        }
                    }
                    // tracing marks a request this loop has sent but not yet read; the route is
                    // adopted only once Pathfind finishes, and the following state is reset for
                    // it.
                    if (tracing)
                    {
                        if (Pathfind.isDone)
                        {
                            pathIndex = 1;
                            stuckTime = 0;
                            jumpRecover = 0;
                            tracing = false;
                            path = Pathfind.path;
                        }
                    }
                    // Requests are sent only while Pathfind reports done, so this loop does not
                    // send again while its own request is pending.
                    if (Pathfind.isDone)
                    {
                        // Example: the last request aimed at (10, 5) and the target is now at (14,
                        // 5), 4 units away, so a new route is requested.
                        if (path == null || stuckTime >= maxStuckTime || Vector3.Distance(Target.TargetablePosition, lastTargetPosition) > 3f)
                        {
                            lastTargetPosition = Target.TargetablePosition;
                            Vector2i start = entity.GetStartCoordinates();
                            Vector2i end = Region.Instance.GetPlanetPosition(Target.TargetablePosition);
                            pathIndex = 1;
                            stuckTime = 0;
                            Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                            tracing = true;
                        }
                    }
                    // Stepping uses the frame's delta time because this loop yields every frame,
                    // unlike the quarter-second loops.
                    if (path != null && path.Count > 1 && pathIndex < path.Count)
                    {
                        FollowPath(Time.deltaTime);
                    }
                    yield return null;
                }
                else
                {
                    // Writing the field without calling FSM lets the while condition end the loop;
                    // the FSM call after it then starts the Wander behavior.
                    currentState = State.Wander;
                }
            }
            FSM();
        }
        /// <summary>
        /// Clears inputs once and idles, checking each second whether the state has left Wander;
        /// the same WaitForSeconds object is reused for every check.
        /// </summary>
        IEnumerator Stay()
        {
            var time = new WaitForSeconds(1);
            ResetInputs();
            while (currentState == State.Wander)
            {
                yield return time;
            }
            FSM();
        }

        /// <summary>
        /// Same route cycle as Wander, but goals come from RandomPatrol around startPosition, and
        /// every request starts at startPosition rather than the current cell. This keeps patrols
        /// tied to the spawn area. There is no drowning check before searching, and the request is
        /// polled every 0.4 seconds.
        /// </summary>
        IEnumerator Patrol()
        {
            yield return null;
            while (currentState == State.Wander)
            {
                int pathCounter = 0;
                do
                {
                    if (pathCounter > 3)
                    {
                        yield return new WaitForSeconds(5);
                    }
                    Vector2i end = RandomPatrol(startPosition);
                    yield return null;
                    Pathfind.DoRequest(startPosition, end, entity.Width, entity.Height, entity.JumpHeight, true);
                    while (!Pathfind.isDone)
                        yield return new WaitForSeconds(0.4f);
                    path = Pathfind.path;
                    pathCounter++;
                } while (path == null || path.Count < 2);
                pathIndex = 1;
                stuckTime = 0;
                jumpRecover = 0;
                newJumpTime = GetJumpTime(false);
                while (true)
                {
                    ResetInputs();
                    if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                        entity.EntityInfo.CurrentOxygen < 3)
                    {
                        jump = true;
                        yield return new WaitForSeconds(1f);
                        jump = false;
                        while (entity.EntityInfo.CurrentOxygen < 6)
                        {
                            jump = true;
                            yield return new WaitForSeconds(1f);
                            jump = false;
                            yield return null;
                        }
                        jump = false;
                    }
                    FollowPath(0.25f);
                    if (path == null)
                    {
                        ResetInputs();
                        yield return new WaitForSeconds(Random.Range(2f, 5f));
                        break;
                    }
                    else if (stuckTime >= maxStuckTime)
                    {
                        break;
                    }
                    yield return new WaitForSeconds(0.25f);
                }
            }
            FSM();
        }
        /// <summary>
        /// Travels toward the NPC's city until the NPC is in the city's region and within 100 cells
        /// of it horizontally, then switches to JobSchedule. Each pass routes to CityCoord and
        /// follows the route until it ends or the NPC is stuck, then checks arrival again. A failed
        /// search is simply requested again.
        /// </summary>
        IEnumerator GoToCity()
        {
            yield return null;
            while (currentState == State.GoToCity)
            {
                // Example: city at x 500 and NPC at x 430 in the same region gives |430 - 500| =
                // 70 < 100, so the NPC counts as arrived.
                if (npc.City.regionName == Region.Instance.regionName && 
                    Mathf.Abs(Region.Instance.GetPlanetPosition(transform.position).x - npc.City.RegionPosition.x) < 100)
                {
                    // Set through the field, then break; the FSM call below starts the job loop.
                    currentState = State.JobSchedule;
                    break;
                }
                Vector2i start = entity.GetStartCoordinates();
                Vector2i end = CityCoord();
                Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                while (!Pathfind.isDone)
                    yield return new WaitForSeconds(0.2f);
                path = Pathfind.path;
                if (path != null && path.Count > 0)
                {
                    pathIndex = 1;
                    stuckTime = 0;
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
                        else if (stuckTime >= maxStuckTime)
                        {
                            break;
                        }
                        yield return new WaitForSeconds(0.25f);
                    }
                }
            }
            FSM();
        }
        /// <summary>
        /// Runs the daily routine for the NPC's current job. Farmers sleep at night, roam in the
        /// evening and otherwise cycle through their work positions, caring for crops. Guards and
        /// all other jobs roam around the city. workIndex is local, so every restart of this
        /// coroutine begins at the first work position.
        /// </summary>
        IEnumerator JobSchedule()
        {
            int workIndex = 0;
            switch (npc.NpcData.CurrentJob.job)
            {
                case Job.Farmer:
                    // Farmers start empty-handed; tools are put in hand per crop below.
                    entity.Hands.MainHand = null;
                    entity.Hands.SecondaryHand = null;
                    while (currentState == State.JobSchedule)
                    {
                        // Hours above 23 or below 6 are night, above 19 up to 23 are evening, and
                        // 6 through 19 are work. For example, 23.5 and 5 are night, 21 is evening
                        // and 12 is work.
                        float hour = TimeManager.Instance.Hour;
                        if (hour > 23 || hour < 6)
                        {
                            // Once asleep, the NPC waits 10 seconds and leaves the loop; the
                            // switch ends and FSM restarts this coroutine, so sleep is checked
                            // again every ten seconds.
                            if (bedController.IsSleeping)
                            {
                                yield return new WaitForSeconds(10);
                                break;
                            }
                            entity.Hands.MainHand = null;
                            WorkPosition bedPosition = npc.NpcData.bedPosition;
                            // A default bed position means no bed is assigned, and the NPC just
                            // waits five seconds each pass.
                            if (bedPosition != default)
                            {
                                Vector2i entityPos = Region.Instance.GetPlanetPosition(transform.position);
                                BlockItemMarked bim = Region.Instance.GetRegisteredBlock(bedPosition.x, bedPosition.y);
                                // With no item at the bed's registered block, the NPC waits five
                                // seconds and the schedule restarts.
                                if (bim.worldItem == null)
                                {
                                    yield return new WaitForSeconds(5);
                                    break;
                                }
                                // The as cast yields null when the item there is not a Bed.
                                Bed bed = bim.worldItem.interactable as Bed;
                                // More than 3 cells from the bed on either axis means walking
                                // there; on the next pass, once close, Sleep is called instead.
                                // Example: NPC at (40, 12) and bed at (44, 12) gives a gap of 4,
                                // so the NPC walks.
                                if (Mathf.Abs(entityPos.x - bedPosition.x) > 3 || Mathf.Abs(entityPos.y - bedPosition.y) > 3)
                                {
                                    Vector2i start = entity.GetStartCoordinates();
                                    Vector2i end = new Vector2i(bedPosition.x, bedPosition.y);
                                    Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                                    while (!Pathfind.isDone)
                                        yield return new WaitForSeconds(1f);
                                    path = Pathfind.path;
                                    if (path != null && path.Count > 1)
                                    {
                                        pathIndex = 1;
                                        stuckTime = 0;
                                        jumpRecover = 0;
                                        newJumpTime = GetJumpTime(false);
                                        while (true)
                                        {
                                            // Here the null and stuck checks come before each
                                            // step, so a route that has ended stops without
                                            // another FollowPath call.
                                            if (path == null)
                                            {
                                                ResetInputs();
                                                break;
                                            }
                                            else if (stuckTime >= maxStuckTime)
                                            {
                                                break;
                                            }
                                            ResetInputs();
                                            FollowPath(0.25f);
                                            yield return new WaitForSeconds(0.25f);
                                        }
                                    }
                                }
                                else
                                {
                                    entity.Sleep(bed, bim.worldItem.Side);
                                }
                            }
                            else
                            {
                                yield return new WaitForSeconds(5);
                            }
                        }
                        else if (hour > 19)
                        {
                            // Evening: roams like Wander, with the same drowning escape, but a
                            // blocked goal is replaced by a point 10 to 30 cells farther out on
                            // the side of the city where the NPC already stands.
                            int pathCounter = 0;
                            do
                            {
                                if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                                    entity.EntityInfo.CurrentOxygen < 3)
                                {
                                    jump = true;
                                    yield return new WaitForSeconds(1f);
                                    jump = false;
                                    while (entity.EntityInfo.CurrentOxygen < 6)
                                    {
                                        jump = true;
                                        yield return new WaitForSeconds(1f);
                                        jump = false;
                                        yield return null;
                                    }
                                    jump = false;
                                }
                                Vector2i start = entity.GetStartCoordinates();
                                Vector2i end = RandomPlaceToGo(start);
                                while (Region.Instance.IsBlock(end))
                                {
                                    yield return null;
                                    // Example: city at x 200 and NPC at x 180 (west of it) gives a
                                    // new goal 11 to 30 cells further west of the start cell.
                                    if (Region.Instance.GetPlanetPosition(transform.position).x < npc.City.RegionPosition.x)
                                    {
                                        end = new Vector2i(start.x + Random.Range(-30, -10), start.y + Random.Range(-5, 10));
                                    }
                                    else
                                    {
                                        end = new Vector2i(start.x + Random.Range(10, 30), start.y + Random.Range(-5, 10));
                                    }
                                }
                                yield return null;
                                Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                                while (!Pathfind.isDone)
                                    yield return new WaitForSeconds(0.2f);
                                path = Pathfind.path;
                                pathCounter++;
                            } while (path == null || path.Count < 2);
                            pathIndex = 1;
                            stuckTime = 0;
                            jumpRecover = 0;
                            newJumpTime = GetJumpTime(false);
                            while (true)
                            {
                                ResetInputs();
                                if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                                    entity.EntityInfo.CurrentOxygen < 3)
                                {
                                    jump = true;
                                    yield return new WaitForSeconds(1f);
                                    jump = false;
                                    while (entity.EntityInfo.CurrentOxygen < 6)
                                    {
                                        jump = true;
                                        yield return new WaitForSeconds(1f);
                                        jump = false;
                                        yield return null;
                                    }
                                    jump = false;
                                }
                                FollowPath(0.25f);
                                if (path == null)
                                {
                                    ResetInputs();
                                    yield return new WaitForSeconds(Random.Range(2f, 5f));
                                    break;
                                }
                                else if (stuckTime >= maxStuckTime)
                                {
                                    break;
                                }
                                yield return new WaitForSeconds(0.25f);
                            }
                        }
                        else if (npc.NpcData.workPositions.Count > 0)
                        {
                            Vector2i entityPos = entity.GetStartCoordinates();
                            WorkPosition workPos = npc.NpcData.workPositions[workIndex];
                            BlockItemMarked bim = Region.Instance.GetRegisteredBlock(workPos.x, workPos.y);
                            Vector2i destination;
                            WorldItem caredItem = null;
                            // A crop that needs care picks the tool and the standing spot;
                            // caredItem remembers which item the choice was made for, so a change
                            // can be detected on arrival.
                            if (bim.worldItem != null && bim.worldItem.assignable.NeedCaring)
                            {
                                caring = bim.worldItem.assignable.GetCaring();
                                caredItem = bim.worldItem;
                                switch (caring.tool)
                                {
                                    case Caring.CaringTool.None:
                                        entity.Hands.MainHand = null;
                                        break;
                                    case Caring.CaringTool.Hoe:
                                        entity.Hands.MainHand = MenuManager.Instance.inventory.CreateItemStack(hoe);
                                        break;
                                    // The watering can is shown only during the caring time
                                    // further below.
                                    case Caring.CaringTool.WateringCan:
                                        entity.Hands.MainHand = null;
                                        break;
                                }
                                // The standing cell is shifted by twice caring.offset.x, truncated
                                // toward zero. Example: work at x 100 with offset.x 1.5 stands at
                                // x 103; with offset.x -0.5 it stands at x 99.
                                destination = new Vector2i((int)(workPos.x + caring.offset.x * 2), workPos.y);
                            }
                            else
                            {
                                destination = new Vector2i(workPos.x, workPos.y);
                            }
                            // Within one cell on both axes counts as arrived, so no route is
                            // requested.
                            if (Mathf.Abs(entityPos.x - destination.x) > 1 || Mathf.Abs(entityPos.y - destination.y) > 1)
                            {
                                Vector2i start = entityPos;
                                Vector2i end = new Vector2i(destination.x, destination.y);
                                Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                                while (!Pathfind.isDone)
                                    yield return new WaitForSeconds(1f);
                                // A random delay of up to 1.5 seconds follows the finished search,
                                // before following starts.
                                yield return new WaitForSeconds(Random.value * 1.5f);
                                path = Pathfind.path;
                                if (path != null && path.Count > 1)
                                {
                                    pathIndex = 1;
                                    stuckTime = 0;
                                    jumpRecover = 0;
                                    newJumpTime = GetJumpTime(false);
                                    while (true)
                                    {
                                        if (path == null)
                                        {
                                            ResetInputs();
                                            break;
                                        }
                                        else if (stuckTime >= maxStuckTime)
                                        {
                                            break;
                                        }
                                        ResetInputs();
                                        FollowPath(0.25f);
                                        yield return new WaitForSeconds(0.25f);
                                    }
                                }
                            }
                            // Care and harvest wait until the entity is standing on ground.
                            while (!entity.Grounded)
                            {
                                yield return new WaitForSeconds(0.5f);
                            }
                            // The block is read again because the crop may have been removed or
                            // changed during the walk.
                            bim = Region.Instance.GetRegisteredBlock(workPos.x, workPos.y);
                            if (bim.worldItem != null && bim.worldItem.assignable.NeedCaring)
                            {
                                // A crop that needed no care at set-off, or that grew into a new
                                // item on the way, draws its caring way here.
                                if (bim.worldItem != caredItem)
                                {
                                    caring = bim.worldItem.assignable.GetCaring();
                                    // Hoe crops get a new hoe stack; any other tool leaves the
                                    // hand empty until the watering step.
                                    entity.Hands.MainHand = caring.tool == Caring.CaringTool.Hoe ? MenuManager.Instance.inventory.CreateItemStack(hoe) : null;
                                }
                                // The Caring key is held for exactly one frame.
                                caringAction = true;
                                yield return null;
                                caringAction = false;
                                if (caring.tool == Caring.CaringTool.WateringCan)
                                {
                                    entity.Hands.MainHand = MenuManager.Instance.inventory.CreateItemStack(waterinCan);
                                }
                                // The NPC then stays for the crop's caring time; the watering can
                                // is in hand only during this wait.
                                yield return new WaitForSeconds(caring.time);
                                if (caring.tool == Caring.CaringTool.WateringCan)
                                {
                                    entity.Hands.MainHand = null;
                                }
                                // After caring, a harvestable crop is harvested at the NPC's job
                                // level.
                                if (bim.worldItem.IsHarvestable)
                                {
                                    bim.worldItem.harvestable.Harvest(npc.NpcData.CurrentJob.level);
                                }
                            }
                            else
                            {
                                // With nothing to care for at this position, the NPC waits five
                                // seconds before moving on.
                                yield return new WaitForSeconds(5);
                            }
                            // Example: with three work positions, workIndex becomes 3 after index
                            // 2 and wraps to 0.
                            workIndex++;
                            if (workIndex >= npc.NpcData.workPositions.Count)
                            {
                                workIndex = 0;
                            }
                        }
                        else
                        {
                            // A farmer with no work positions waits five seconds per pass.
                            yield return new WaitForSeconds(5);
                        }
                        // A pass can finish without yielding, for instance when Sleep is called;
                        // this one-frame wait keeps the loop from running again within the same
                        // frame.
                        yield return null;
                    }
                    break;
                // Guards roam near the city with the same city-side fallback for blocked goals,
                // but without the drowning escape and without the five-second search back-off.
                case Job.Guard:
                    while (currentState == State.JobSchedule)
                    {
                        int pathCounter = 0;
                        do
                        {
                            Vector2i start = entity.GetStartCoordinates();
                            Vector2i end = RandomPlaceToGo(start);
                            while (Region.Instance.IsBlock(end))
                            {
                                yield return null;
                                if (Region.Instance.GetPlanetPosition(transform.position).x < npc.City.RegionPosition.x)
                                {
                                    end = new Vector2i(start.x + Random.Range(-30, -10), start.y + Random.Range(-5, 10));
                                }
                                else
                                {
                                    end = new Vector2i(start.x + Random.Range(10, 30), start.y + Random.Range(-5, 10));
                                }
                            }
                            yield return null;
                            Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                            while (!Pathfind.isDone)
                                yield return new WaitForSeconds(0.2f);
                            path = Pathfind.path;
                            pathCounter++;
                        } while (path == null || path.Count < 2);
                        pathIndex = 1;
                        stuckTime = 0;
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
                            else if (stuckTime >= maxStuckTime)
                            {
                                break;
                            }
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
                    break;
                // Every other job roams the same way as guards, with the drowning escape added.
                default:
                    while (currentState == State.JobSchedule)
                    {
                        int pathCounter = 0;
                        do
                        {
                            Vector2i start = entity.GetStartCoordinates();
                            Vector2i end = RandomPlaceToGo(start);
                            while (Region.Instance.IsBlock(end))
                            {
                                yield return null;
                                if (Region.Instance.GetPlanetPosition(transform.position).x < npc.City.RegionPosition.x)
                                {
                                    end = new Vector2i(start.x + Random.Range(-30, -10), start.y + Random.Range(-5, 10));
                                }
                                else
                                {
                                    end = new Vector2i(start.x + Random.Range(10, 30), start.y + Random.Range(-5, 10));
                                }
                            }
                            yield return null;
                            Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                            while (!Pathfind.isDone)
                                yield return new WaitForSeconds(0.2f);
                            path = Pathfind.path;
                            pathCounter++;
                        } while (path == null || path.Count < 2);
                        pathIndex = 1;
                        stuckTime = 0;
                        jumpRecover = 0;
                        newJumpTime = GetJumpTime(false);
                        while (true)
                        {
                            ResetInputs();
                            if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                                        entity.EntityInfo.CurrentOxygen < 3)
                            {
                                jump = true;
                                yield return new WaitForSeconds(1f);
                                jump = false;
                                while (entity.EntityInfo.CurrentOxygen < 6)
                                {
                                    jump = true;
                                    yield return new WaitForSeconds(1f);
                                    jump = false;
                                    yield return null;
                                }
                                jump = false;
                            }
                            FollowPath(0.25f);
                            if (path == null)
                            {
                                ResetInputs();
                                yield return new WaitForSeconds(Random.Range(2f, 5f));
                                break;
                            }
                            else if (stuckTime >= maxStuckTime)
                            {
                                break;
                            }
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
                    break;
            }
            // Reached when the state changes, or right after a farmer breaks out of the loop; in
            // that case the state is still JobSchedule, and this call restarts the schedule.
            FSM();
        }
        /// <summary>
        /// Tracks FollowTarget every frame with running on. A route is requested again whenever
        /// Pathfind is idle and it has no finished path, the NPC is stuck, or the target has moved
        /// more than 3 units since the last request. An NPC more than 10 units away for over 3
        /// seconds in a row, or more than 30 units away at any moment, is moved straight to the
        /// target's position. Losing FollowTarget sets Wander.
        /// </summary>
        IEnumerator Follow()
        {
            bool tracing = false;
            run = true;
            path = null;
            float timeFar = 0;
            while (currentState == State.Follow)
            {
                ResetInputs();
                if (FollowTarget != null)
                {
                    float distance = Vector3.Distance(FollowTarget.TargetablePosition, entity.TargetablePosition);
                    if (distance > 10f)
                    {
                        // timeFar adds up frame times only while the NPC is farther than 10 units;
                        // coming within 10 units resets it.
                        timeFar += Time.deltaTime;
                    }
                    else
                    {
                        timeFar = 0;
                    }
                    if (timeFar > 3f || distance > 30f)
                    {
                        // Example: a target 40 units away triggers the move at once; one 15 units
                        // away triggers it after about three seconds.
                        entity.SetPosition(FollowTarget.transform.position);
                        // lastTargetPosition is reset to the origin, so the next distance check
                        // compares against the origin rather than the spot before the move.
                        lastTargetPosition = Vector3.zero;
                        timeFar = 0;
                    }
                    if (tracing)
                    {
                        if (Pathfind.isDone)
                        {
                            pathIndex = 1;
                            stuckTime = 0;
                            jumpRecover = 0;
                            tracing = false;
                            path = Pathfind.path;
                        }
                    }
                    if (Pathfind.isDone)
                    {
                        if (Pathfind.path == null || stuckTime >= maxStuckTime || Vector3.Distance(FollowTarget.TargetablePosition, lastTargetPosition) > 3f)
                        {
                            lastTargetPosition = FollowTarget.TargetablePosition;
                            Vector2i start = entity.GetStartCoordinates();
                            Vector2i end = Region.Instance.GetPlanetPosition(FollowTarget.TargetablePosition);
                            pathIndex = 1;
                            stuckTime = 0;
                            Pathfind.DoRequest(start, end, entity.Width, entity.Height, entity.JumpHeight, true);
                            tracing = true;
                        }
                    }
                    if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head &&
                        entity.EntityInfo.CurrentOxygen < 3)
                    {
                        jump = true;
                        yield return new WaitForSeconds(1f);
                        jump = false;
                        // Unlike the other loops, the escape continues only while the NPC is at
                        // least chest-deep, and it stops at oxygen 5.
                        while (entity.SwimController.GetDeepness() >= LiquidDeepness.Chest &&
                            entity.EntityInfo.CurrentOxygen < 5)
                        {
                            jump = true;
                            yield return new WaitForSeconds(1f);
                            jump = false;
                            yield return null;
                        }
                        jump = false;
                    }
                    if (path != null && path.Count > 1 && pathIndex < path.Count)
                    {
                        FollowPath(Time.deltaTime);
                    }
                    yield return null;
                }
                else
                {
                    currentState = State.Wander;
                }
            }
            FSM();
        }
        /// <summary>
        /// Stops any running loop if Start has finished, then enters Follow; before Start finishes,
        /// only the state is recorded and Start launches it.
        /// </summary>
        protected override void StartFollowing()
        {
            if (started) base.StopAllCoroutines();
            currentState = State.Follow;
            FSM();
        }
        /// <summary>
        /// Player-sighting handler; only entities flagged aggressive react, and an NPC that is
        /// already aggressive keeps its current target.
        /// </summary>
        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive)
            {
                BecomeAgressive();
            }
        }
        /// <summary>
        /// Aims at the player's entity. When the NPC is already aggressive, only Target changes and
        /// the running loop continues with the new target; otherwise the loop is restarted in
        /// Aggressive.
        /// </summary>
        public void BecomeAgressive()
        {
            if (started && currentState != State.Aggressive) base.StopAllCoroutines();
            Target = GameManager.Instance.player.Entity;
            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
        }
        /// <summary>
        /// Picks a goal within x -10..9 and y -5..9 of start. Up to ten draws avoid block cells;
        /// after that a block cell may be returned. Cells within one step of start on both axes are
        /// rejected whatever the attempt count, so the result is at least 2 cells away on one axis.
        /// </summary>
        Vector2i RandomPatrol(Vector2i start)
        {
            Vector2i place;
            int attempts = 10;
            do
            {
                place = new Vector2i(start.x + Random.Range(-10, 10), start.y + Random.Range(-5, 10));
                attempts--;
            } while (
            (attempts > 0 && Region.Instance.IsBlock(place.x, place.y)) || 
            (Mathf.Abs(start.x - place.x) < 2 && Mathf.Abs(start.y - place.y) < 2));
            return place;
        }

        /// <summary>
        /// Picks a standing spot within x -60..59 and y -10..49 of start. A draw avoids block cells
        /// while attempts remain and is never within one cell of start on both axes. It then scans
        /// downward to the first cell whose block id is above zero and that is not part of a
        /// building. It returns the cell above that one if it holds no liquid, or only water of
        /// mass 120 or less. Ten draws are shared across all retries, and a failure after the last
        /// draw returns default.
        /// </summary>
        Vector2i RandomPlaceToGo(Vector2i start)
        {
            Vector2i place;
            int attempts = 10;
            while (true)
            {
                do
                {
                    place = new Vector2i(start.x + Random.Range(-60, 60), start.y + Random.Range(-10, 50));
                    attempts--;
                } while (
                (attempts > 0 && Region.Instance.IsBlock(place.x, place.y)) ||
                (Mathf.Abs(start.x - place.x) < 2 && Mathf.Abs(start.y - place.y) < 2));
                bool foundSpot = false;
                bool retry = false;
                while (!foundSpot)
                {
                    BlockID bid = Region.Instance.GetBlock(place.x, place.y);
                    // Reaching a None cell while scanning down means no ground was found below;
                    // another draw is made if any remain.
                    if (bid == BlockID.None)
                    {
                        if (attempts > 0)
                        {
                            retry = true;
                            break;
                        }
                        return default;
                    }
                    if (bid > 0 && !Region.Instance.GetBuilding(place.x, place.y))
                    {
                        foundSpot = true;
                        break;
                    }
                    // Non-positive ids and building cells are passed over by stepping one cell
                    // down.
                    if (!foundSpot)
                        place.y--;
                }
                if (retry)
                    continue;
                // Steps back up to the cell above the found ground, where the NPC would stand.
                place.y++;
                var chunkBlock = Region.Instance.GetChunkBlock(place.x, place.y);
                var liquid = Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
                // Example: water of mass 100 is accepted; water of mass 150 is rejected, and so is
                // any other liquid.
                if (liquid.id == LiquidID.None || (liquid.id == LiquidID.Water && liquid.mass <= 120))
                {
                    return place;
                }
                if (attempts <= 0)
                    return default;
            }
        }

        /// <summary>
        /// Aims at the city's position, raised by 15 cells when the NPC is more than 250 cells away
        /// horizontally. Example: city at (1000, 40) and NPC at x 600 gives 400 &gt; 250, so the
        /// goal is (1000, 55).
        /// </summary>
        Vector2i CityCoord()
        {
            Vector2i p = npc.City.RegionPosition;
            if (Mathf.Abs(Region.Instance.GetPlanetPosition(transform.position).x - p.x) > 250)
            {
                p.y += 15;
            }
            return p;
        }

        /// <summary>
        /// Retaliates against the entity that caused the damage unless the NPC is already
        /// aggressive, so a second attacker during a fight does not take over the target. Damage
        /// with no entity does nothing.
        /// </summary>
        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            if (currentState != State.Aggressive && args.DamageInfo.Entity != null)
            {
                Target = args.DamageInfo.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }
        /// <summary>
        /// Clears inputs, drops the target and stops every loop, so a dead NPC sends no more input;
        /// StopAllCoroutines comes last because SetTarget can restart a loop through FSM.
        /// </summary>
        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            // BaseMobAI has already cleared the target, so the death subscription on it is dropped
            // in OnTargetDeath.
            ResetInputs();
            SetTarget(null);
            StopAllCoroutines();
        }
        /// <summary>
        /// Press and hold both read the same flag, so each one-frame swing counts as a fresh press.
        /// </summary>
        public override bool MainHandButton => mainHand;

        public override bool MainHandButtonDown => mainHand;

        /// <summary>
        /// Maps named input queries to this AI's flags; any other name reads as not pressed.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return jump;
                case "SpecialMove":
                    return backstep;
                case "Caring":
                    return caringAction;
            }
            return false;
        }
        /// <summary>
        /// With debugPath on, draws the current route in the Scene view: a small cube at each
        /// point, the point at pathIndex in red, and darker green lines between consecutive points.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (debugPath)
            {
                if (path != null)
                {
                    if (path.Count > 0)
                    {
                        Vector2i a = path[0];
                        Gizmos.color = new Color(0, 1, 0);
                        Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(a), new Vector3(0.15f, 0.15f));
                        // Starts at 1 because each step draws the segment from the previous point
                        // a to point b.
                        for (int i = 1; i < path.Count; i++)
                        {
                            Vector2i b = path[i];
                            if (i == pathIndex)
                            {
                                Gizmos.color = Color.red;
                            }
                            else
                                Gizmos.color = new Color(0, 1, 0);
                            Gizmos.DrawWireCube(Region.Instance.GetWorldCoordinates(b), new Vector3(0.15f, 0.15f));
                            Gizmos.color = new Color(0, 0.8f, 0);
                            Gizmos.DrawLine(Region.Instance.GetWorldCoordinates(a), Region.Instance.GetWorldCoordinates(b));
                            a = b;
                        }
                    }
                }
            }
        }
    }
}
