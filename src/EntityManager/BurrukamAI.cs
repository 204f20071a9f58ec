/*
 * Drives an enemy NPC as a two-state machine, Stay and Aggressive, by setting virtual button flags
 * (x, attack, backstep, jump) that the entity reads through GetKey. Start waits half a second,
 * enters Stay unless a state was already set, and then subscribes to damage, death and sight
 * events. Seeing the player, taking damage or SetTarget switch to Aggressive and call FSM, which
 * replaces the single running behaviour coroutine. The aggressive loop turns toward the target,
 * taunts on a timer, evades and counters, attacks in range and otherwise follows a path from
 * Pathfind. A target's death, or having no target, returns it to Stay.
 */
using UnityEngine;
using System.Collections;

namespace EntityManager
{

    public class BurrukamAI : NpcAI
    {
        public MobAttackController attackController;

        /// <summary>
        /// Button flags returned by GetKey; the coroutine holds each one true for a single yielded
        /// frame and then clears it.
        /// </summary>
        bool attack;
        bool backstep;
        public DialogueController dialogueController;

        public enum State
        {
            None=0, Stay, Aggressive
        }

        State currentState;
        public State CurrentState { get { return currentState; } }
        
        float lastAttackTime;

        /// <summary>
        /// Time.time after which the aggressive loop may roll for an evade. It is pushed forward by
        /// battle start (8 s), a failed roll (0.5 s), a finished evade (8 s) and damage (1 s).
        /// </summary>
        float evadeTimer;
        /// <summary>
        /// True once a path request is sent. The next pass where Pathfind.isDone copies
        /// Pathfind.path into path and clears this flag. OnDamaged only sets hit and restarts the
        /// loop when this is false.
        /// </summary>
        bool tracing;
        /// <summary>
        /// Handle of the running Stay or Agressive coroutine, so FSM can stop it before starting
        /// another.
        /// </summary>
        Coroutine behaviour;

        /// <summary>
        /// Set by OnDamaged and consumed on the next aggressive pass, which waits 0.5 s and may
        /// backstep. hitTimer limits that backstep to once per second.
        /// </summary>
        bool hit = false;
        /// <summary>
        /// Set when the player is first seen. It makes the next Agressive run begin with a 3 s
        /// pause and delays evading by 8 s.
        /// </summary>
        bool battleStart = false;
        float hitTimer = 0f;



        /// <summary>
        /// Subscriptions happen only after the 0.5 s delay. A state set earlier, for example by
        /// SetTarget, is kept rather than overwritten with Stay.
        /// </summary>
        IEnumerator Start()
        {
            yield return new WaitForSeconds(0.5f);
            if (currentState == State.None) currentState = State.Stay;
            FSM();
            entity.Damaged += OnDamaged;
            entity.Death += OnDeath;
            vision.PlayerOnSight += WhenSeePlayer;
        }

        public override bool IsAggressive
        {
            get
            {
                return currentState == State.Aggressive;
            }
        }

        /// <summary>
        /// Moves the Death subscription from the old target to the new one, so OnTargetDeath only
        /// follows the current target. It then forces Aggressive and restarts the loop if the
        /// entity was not already aggressive.
        /// </summary>
        public override void SetTarget(Entity entity)
        {
            //Remove delegate on previous entity
            if(target!=null)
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
        /// Returns early when DropTargetDeathIfGone handles the event. Otherwise it clears the
        /// target through the base setter, which bypasses the override's switch to Aggressive, and
        /// goes back to Stay.
        /// </summary>
        private void OnTargetDeath(object sender, DamageInfoEventArgs args)
        {
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            base.SetTarget(null);
            currentState = State.Stay;
            FSM();
        }

        /// <summary>
        /// Stops the running behaviour coroutine first so only one behaviour loop runs at a time. StartCoroutine is
        /// not possible on an inactive object.
        /// </summary>
        protected override void FSM()
        {
            if (behaviour != null) this.StopCoroutine(behaviour);

            if (!gameObject.activeInHierarchy)
                return;

            
            switch (currentState)
            {

                case State.Stay: behaviour = StartCoroutine(Stay()); break;
                case State.Aggressive: behaviour = StartCoroutine(Agressive()); break;
            }
        }


        /// <summary>
        /// Idles with inputs cleared and checks every 5 s whether the state has changed. When it
        /// has, FSM starts the matching behaviour.
        /// </summary>
        IEnumerator Stay()
        {
            ResetInputs();
            while (currentState == State.Stay)
   
                yield return new WaitForSeconds(5);

            FSM();
        }



        /// <summary>
        /// Each pass clears inputs and then, in order: taunts, turns to face the target, reacts to
        /// a recent hit, may evade, counters at close range, attacks in range, or else follows a
        /// path.
        /// </summary>
        IEnumerator Agressive()
        {

            if (battleStart)
            {
                battleStart = false;
                entity.ForceOnChangeAnimationState();
                evadeTimer = Time.time + 8;
                yield return new WaitForSeconds(3);
            }

            // Clearing path makes the movement branch adopt Pathfind's next finished result before
            // following anything.
            run = true;
            //Reset cached path
            path = null;

            float evadeCooldown = 8f;
            bool doEvade = false;

            // The first taunt comes 10 s into the fight; later ones come 8 to 20 s apart.
            float speakTimer = Time.time + 10f; 

            while (currentState == State.Aggressive)
            {
                ResetInputs();

                attack = false;
                if (Target)
                {
                    if(Time.time > speakTimer)
                        {
                        // Three equally likely lines: rand up to 0.33, up to 0.66, and above 0.66.
                        float rand = Random.value;
                        if(rand <= 0.33f)
                        {
                            dialogueController.Speak("Você não tem chance contra mim!", null, false);
                        }
                        else if (rand <= 0.66f)
                        {
                            dialogueController.Speak("Vou te desossar e fazer churrasco com sua carne!", null, false);
                        }
                        else 
                        {
                            dialogueController.Speak("Pagará caro por sua ousadia, pobre miserável!", null, false);
                        }
                        speakTimer = Time.time + Utils.RandomRange(8f, 20f);
                        }

                    //if player is behind him, turn around
                    float diff = Target.TargetablePosition.x - entity.TargetablePosition.x;

                    if (entity.LastFacedDirection == 1 && diff < 0)
                    {
                        x = -1;
                        yield return null;
                        x = 0;
                    }
                    else if (entity.LastFacedDirection == -1 && diff > 0)
                    {
                        x = 1;
                        yield return null;
                        x = 0;
                    }

                    float distance = Vector3.Distance(Target.TargetablePosition, entity.TargetablePosition);

                    

                    // After a hit, pause 0.5 s. Then backstep if the 1 s cooldown has passed and
                    // the distance measured before the pause was under 3.
                    if (hit)
                    {
                        hit = false;
                        yield return new WaitForSeconds(0.5f);
                        if (Time.time > hitTimer && distance < 3f)
                        {
                            hitTimer = Time.time + 1f;
                            backstep = true;
                            yield return null;
                            backstep = false;
                            yield return new WaitForSeconds(0.4f); //wait for backstep animation
                        }

                    }

                    // Once evadeTimer has passed, each pass has a 20% chance to evade when the
                    // target is farther than 3 units. A failed roll retries after 0.5 s.
                    if (Time.time > evadeTimer)
                    {
                        if (Random.value <= 0.2f && distance > 3f)
                            doEvade = true;
                        else
                        {
                            evadeTimer = Time.time + 0.5f;
                            doEvade = false;

                            
                        }


                        if (doEvade)
                        {
                            bool timeUp = false;
                            float timeUpTimer = Time.time + 3f;
                            // Waits, turning to face the target, until it closes to 2 units or
                            // starts an attack. The wait gives up after 3 s, and the 8 s cooldown
                            // applies either way.
                            while (distance > 2 && Target.AnimationState != AnimationState.Attack)
                            {
                                yield return null;

                                diff = Target.TargetablePosition.x - entity.TargetablePosition.x;

                                if (entity.LastFacedDirection == 1 && diff < 0)
                                {
                                    x = -1;
                                    yield return null;
                                    x = 0;
                                }
                                else if (entity.LastFacedDirection == -1 && diff > 0)
                                {
                                    x = 1;
                                    yield return null;
                                    x = 0;
                                }

                                if (Time.time > timeUpTimer)
                                {
                                    timeUp = true;
                                    break;
                                }

                                distance = Vector3.Distance(Target.TargetablePosition, entity.TargetablePosition);
                            }

                            evadeTimer = Time.time + evadeCooldown;

                            // Only a wait that ended before the timeout is followed by a backstep,
                            // a counter attack and a 1.5 to 2.5 s recovery.
                            if (!timeUp)
                            {
                                backstep = true;
                                yield return null;
                                backstep = false;
                                yield return new WaitForSeconds(0.4f);

                                attack = true;
                                yield return null;
                                attack = false;
                                yield return new WaitForSeconds(Utils.RandomRange(1.5f, 2.5f));
                            }

                        }
                    
                    }

                    // && binds before ||, so this fires when closer than 0.8, or closer than 2
                    // while the target is attacking. distance is not re-measured, so this case
                    // also meets the 3.4 check below.
                    if (distance < 0.8f || distance < 2f && Target.AnimationState == AnimationState.Attack)
                    {
                        
                        backstep = true;
                        yield return null;
                        backstep = false;
                        yield return new WaitForSeconds(0.4f); //wait for backstep animation

                        attack = true;
                        yield return null;
                        attack = false;
                        yield return new WaitForSeconds(Utils.RandomRange(1.5f,2.5f));
                    }

                    // Within 3.4 units, attack and wait 1.5 to 2.5 s; otherwise move toward the
                    // target.
                    if (distance < 3.4f)
                    {
                        attack = true;
                        yield return null;
                        attack = false;
                        yield return new WaitForSeconds(Utils.RandomRange(1.5f, 2.5f));

                    }

                    //AI movement
                    else
                    {
 
                        if (Pathfind.isDone)
                         {
                            // Adopts the finished result when no path is held or a request was
                            // sent. It restarts at node 1 with the stuck and jump counters
                            // cleared.
                            if (path == null || tracing)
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
                            // Requests a new path when Pathfind has none, the entity has been
                            // stuck for maxStuckTime, or the target moved more than 3 units from
                            // the last aim point. For example, a target moving from x=10 to x=13.5
                            // triggers a request.
                            if (Pathfind.path == null || stuckTime >= maxStuckTime || Vector3.Distance(Target.TargetablePosition, lastTargetPosition) > 3)
                            {
                                lastTargetPosition = Target.TargetablePosition;
                                Vector2i startCoords = entity.GetStartCoordinates();
                                Vector2i endCoords = Region.Instance.GetPlanetPosition(Target.TargetablePosition);
                                pathIndex = 1;
                                stuckTime = 0;

                                Pathfind.DoRequest(startCoords, endCoords, entity.Width, entity.Height, entity.JumpHeight, true, true, true);

                                tracing = true;

                            }
                        }

                        // Following needs at least two nodes, because pathIndex starts at 1.
                        if (path != null && path.Count > 1 && pathIndex < path.Count)
                        {
                            FollowPath(Time.deltaTime);
                        }


                    }

   

                    yield return null;
                }
                else
                {    currentState = State.Stay; }

            }

            FSM();
        }

        /// <summary>
        /// Only entities flagged aggressive react, and sightings while already Aggressive are
        /// ignored.
        /// </summary>
        void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (entity.aggressive && currentState != State.Aggressive)
            {
                battleStart = true;
                Target = GameManager.Instance.player.Entity;
                currentState = State.Aggressive;
                FSM();
            }
        }

        /// <summary>
        /// Retargets to whoever dealt the damage. If no path request is pending, it also sets hit
        /// and restarts the loop so the hit reaction runs first. Evading is postponed by 1 s.
        /// </summary>
        void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            Target = args.DamageInfo.Entity;

            if (currentState != State.Aggressive)
            {
                currentState = State.Aggressive;
                FSM();
            }
            
            if (!tracing)
            {
                hit = true;
                FSM();
            }

            evadeTimer = Time.time + 1f;


        }

        /// <summary>
        /// Clears inputs and stops every coroutine, so the behaviour loop ends without another FSM
        /// call.
        /// </summary>
        void OnDeath(object sender, DamageInfoEventArgs args)
        {
            ResetInputs();
            StopAllCoroutines();
        }

        /// <summary>
        /// Maps input names to the current flags; SpecialMove is the backstep, and unknown keys
        /// read false.
        /// </summary>
        public override bool GetKey(string key)
        {
            if (key == "Attack")
                return attack;

            if (key == "Jump")
                return jump;

            if (key == "SpecialMove")
            {
                return backstep;

            }

            return false;
        }
    }
}
