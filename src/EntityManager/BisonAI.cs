/*
 * Drives a bison mob through Wander, SearchPlaceToSleep, Sleeping and Aggressive, one coroutine at
 * a time. FSM stops all coroutines, clears the inputs and starts the coroutine for currentState,
 * and each coroutine calls FSM when its loop ends. A sleepiness counter ties the modes together:
 * it rises at night while wandering, triggers the sleep search above 70 and drains while sleeping.
 * Aggression is a charge with a damaging hitbox, and IsWaterOn checks keep walking and charging
 * away from deep or non-water liquid. RunButton and GetKey expose the input fields to the entity.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public class BisonAI : BaseMobAI
    {
        private enum State
        {
            Wander,
            SearchPlaceToSleep,
            Sleeping,
            Aggressive
        }

        /// <summary>
        /// Activated during a charge; its Hit event sets hit, which ends the charge.
        /// </summary>
        public HitBox hitbox;
        public DamageController damageController;
        /// <summary>
        /// Together with hitPower, used to build the DamageInfo the hitbox deals.
        /// </summary>
        public int damage;
        public HitPower hitPower;
        public SFX normalSound;
        public SFX attackSound;

        private bool grazing;
        private bool preparation;
        private bool hit;

        [HideInInspector]
        public Vector3 grassChecker;
        /// <summary>
        /// Keeps the original x from Start, since grassChecker.x gets mirrored in place.
        /// </summary>
        private float grassCheckerX;
        /// <summary>
        /// Kept in 0..100 by IncreaseSleepiness. Above 70 it starts the sleep search, and each 10 s
        /// of sleep removes 10.
        /// </summary>
        private int sleepiness;
        private float time;
        private State currentState;

        public override bool IsAggressive
        {
            get
            {
                return currentState == State.Aggressive;
            }
        }

        /// <summary>
        /// Drops the old target's Death subscription first; the machine restarts only if not
        /// already Aggressive.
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
            if (DropTargetDeathIfGone(sender, OnTargetDeath)) return;
            // base.SetTarget avoids the override, which would switch straight back to Aggressive.
            base.SetTarget(null);
            this.currentState = State.Wander;
            this.FSM();
        }

        private void OnHurt()
        {
            // The charge loop can activate it again on its next frame if its timer has passed.
            hitbox.Deactivate();
        }

        private void Start()
        {
            this.grassCheckerX = this.grassChecker.x;
            float hour = TimeManager.Instance.Hour;
            float r = Random.value;
            // Night here is before 6 or after 20. An 80% roll starts at 70, which is not above 70,
            // so the bison still begins in Wander. One night increment to 80 then starts the
            // search.
            if (hour < 6f || hour > 20f)
            { // Night
                if (r < 0.8f)
                {
                    this.sleepiness = 70;
                }
                else
                {
                    this.sleepiness = 0;
                }
            }
            else
            { // Day
                this.sleepiness = 0;
            }
            if (this.entity.Behavior != AIBehavior.Normal)
            {
                this.currentState = State.Wander;
            }
            else
            {
                this.currentState = this.sleepiness > 70 ? State.SearchPlaceToSleep : State.Wander;
            }
            this.FSM();
            this.entity.Damaged += new System.EventHandler<DamageInfoEventArgs>(this.OnDamaged);
            this.entity.Death += new System.EventHandler<DamageInfoEventArgs>(this.OnDeath);
            this.hitbox.Hit += new HitBox.HitDelegate(this.OnHit);
            this.damageController.OnHurt += OnHurt;
            this.vision.PlayerOnSight += new System.EventHandler(WhenSeePlayer);
            this.entity.StateChange += OnEntityStateChanged;
        }

        private void OnEntityStateChanged(Entity.State previous, Entity.State current)
        {
            if (previous == Entity.State.Waiting && current != Entity.State.Waiting)
            { // When spawn
                FSM();
            }
        }

        /// <summary>
        /// Sets every input here without calling the base reset.
        /// </summary>
        protected override void ResetInputs()
        {
            this.x = 0;
            this.y = 0;
            this.jump = false;
            this.run = false;
            this.grazing = false;
            this.preparation = false;
            this.hit = false;
        }

        private void FSM()
        {
            this.StopAllCoroutines();
            if (!this.gameObject.activeInHierarchy)
                return;
            this.ResetInputs();
            switch (this.currentState)
            {
                case State.Wander:
                    switch (this.entity.Behavior)
                    {
                        case AIBehavior.Normal:
                            this.StartCoroutine(this.Wander());
                            // IncreaseSleepiness never ends by itself; it stops only when FSM next
                            // stops all coroutines.
                            this.StartCoroutine(this.IncreaseSleepiness());
                            break;
                        case AIBehavior.Stay:
                        case AIBehavior.StayWithFlip:
                            this.StartCoroutine(this.Stay());
                            break;
                    }
                    break;
                case State.SearchPlaceToSleep:
                    this.StartCoroutine(this.SearchPlaceToSleep());
                    break;
                case State.Sleeping:
                    this.StartCoroutine(this.Sleeping());
                    break;
                case State.Aggressive:
                    this.StartCoroutine(this.Agressive());
                    break;
            }
        }

        private IEnumerator Stay()
        {
            WaitForSeconds time = new WaitForSeconds(1f);
            this.ResetInputs();
            // Polls once a second until the state or behavior changes.
            while (this.currentState == State.Wander && this.entity.Behavior != AIBehavior.Normal)
            {
                yield return time;
            }
            this.FSM();
        }

        private IEnumerator Wander()
        {
            yield return new WaitForSeconds(2f);

            while (this.currentState == State.Wander)
            {
                // The loop ends here, and FSM then starts the sleep search.
                if (this.sleepiness > 70)
                {
                    this.currentState = State.SearchPlaceToSleep;
                    break;
                }

                // 80% of rounds walk for 1 to 8 s, and 15% of those add another 6 to 12 s.
                if (Random.value > 0.2f)
                { // Don't stay always
                    this.time = Time.time + Random.Range(1f, 8f);
                    if (Random.value < 0.15f) // Walk more time
                        this.time += Random.Range(6f, 12f);

                    // Goes left on a coin flip unless the cell 6 to the left has water, else right
                    // unless the right has water. If both are blocked it stays put. Water is
                    // rechecked every 0.5 s to stop early.
                    if (Random.value < 0.5f && !this.IsWaterOn(-6))
                    {
                        this.x = -1;
                        while (Time.time < this.time)
                        {
                            if (IsWaterOn(-6))
                                break;

                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    else if (!this.IsWaterOn(6))
                    {
                        this.x = 1;
                        while (Time.time < this.time)
                        {
                            if (IsWaterOn(6))
                                break;

                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                    this.x = 0;
                }

                if (Random.value < 0.7f)
                {
                    // Mirrors the probe to the side the bison faces.
                    this.grassChecker.x = this.entity.LastFacedDirection * this.grassCheckerX * -1;
                    ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(this.transform.position + this.grassChecker);
                    // Grazes only when the probed cell's coverage equals 4001, holding the Grazing
                    // input for 5.4 s.
                    if (chunkBlock.chunk && chunkBlock.chunk.GetCoverage(chunkBlock.x, chunkBlock.y) == 4001)
                    {
                        this.grazing = true;
                        AudioManager.Instance.SpawnAndPlay(this.normalSound, this.transform);
                        yield return new WaitForSeconds(5.4f);
                        this.grazing = false;
                    }
                }

                SFX sfx = AudioManager.Instance.Spawn(this.normalSound, this.transform);
                if (sfx != null)
                {
                    sfx.PlayDelayed(Random.Range(0f, 2f));
                }
                // The integer Random.Range excludes 10, so the pause is 3 to 9 s.
                yield return new WaitForSeconds((float)Random.Range(3, 10));
            }
            this.FSM();
        }

        private IEnumerator SearchPlaceToSleep()
        {
            this.x = 0;
            // Chooses a direction like Wander. If both sides have water, x stays 0.
            if (Random.value < 0.5f && !this.IsWaterOn(-6))
            {
                this.x = -1;
            }
            else if (this.IsWaterOn(6))
            {
                if (!this.IsWaterOn(-6))
                    this.x = -1;
            }
            else
            {
                this.x = 1;
            }

            while (currentState == State.SearchPlaceToSleep)
            {
                // Every 0.2 s it probes just below the feet at six x offsets: -0.25, -0.75 and
                // -1.25, then +0.25, +0.75 and +1.25. Only when all six are solid does it switch
                // to Sleeping, so it keeps walking until it stands on a solid stretch.
                float x = transform.position.x - 0.25f;
                float y = transform.position.y - 0.1f;
                ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                if (chunkBlock.chunk && chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                { // Left Wall
                    x -= 0.5f;
                    chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                    if (chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                    { // Far Left Wall
                        x -= 0.5f;
                        chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                        if (chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                        { // Super Far Left Wall
                            x = transform.position.x + 0.25f;
                            chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                            if (chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                            { // Right Wall
                                x += 0.5f;
                                chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                                if (chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                                { // Far Right Wall
                                    x += 0.5f;
                                    chunkBlock = Region.Instance.GetChunkBlock(new Vector3(x, y));
                                    if (chunkBlock.chunk.GetBlock(chunkBlock.x, chunkBlock.y) > (ushort)BlockID.None)
                                    { // Super Far Right Wall
                                        x = 0;
                                        currentState = State.Sleeping;
                                    }
                                }
                            }
                        }
                    }
                }

                if (currentState == State.SearchPlaceToSleep)
                    yield return new WaitForSeconds(0.2f);
            }
            // FSM clears the walk input before Sleeping starts.
            this.FSM();
        }

        private IEnumerator Sleeping()
        {
            // Wake threshold is 0..29. Example: 80 with threshold 25 drops to 20 after six 10 s
            // steps, so the bison wakes after 60 s.
            int sleepinessToWakeUp = Random.Range(0, 30);
            while (this.currentState == State.Sleeping)
            {
                // Holds the down input for the whole sleep.
                this.y = -1;
                yield return new WaitForSeconds(10f);
                this.sleepiness -= 10;
                if (sleepiness <= sleepinessToWakeUp)
                {
                    this.currentState = State.Wander;
                }
            }
            this.FSM();
        }

        private IEnumerator Agressive()
        {
            // A random 0 to 2 s delay.
            yield return new WaitForSeconds(Random.value * 2f);
            while (this.currentState == State.Aggressive)
            {
                if (this.Target != null)
                {
                    this.x = Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
                    // With water 9 cells toward the target, it runs the other way for 1 s instead
                    // of charging.
                    if ((this.x < 0 && this.IsWaterOn(-9)) || (this.x >= 0 && IsWaterOn(9)))
                    {
                        this.x *= -1;
                        this.run = true;
                        yield return new WaitForSeconds(1f);
                        this.run = false;
                    }
                    else
                    {
                        // Holds Preparation for 1.25 s before the charge.
                        this.preparation = true;
                        yield return new WaitForSeconds(1.25f);
                        this.preparation = false;
                        AudioManager.Instance.SpawnAndPlay(this.attackSound, this.transform);
                        this.run = true;
                        this.x = Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;
                        float minTimer = Time.time + 1f;
                        float xTarget = this.x;
                        float newXTarget = this.x;
                        bool willJump = Random.value < 0.15f;
                        float timeToHitbox = Time.time + 0.2f;
                        // The charge runs each frame until the target has crossed to the other
                        // side after at least 1 s, or water lies 9 cells ahead, or the hitbox
                        // lands.
                        while ((newXTarget == xTarget || Time.time < minTimer) &&
                               ((this.x < 0 && !this.IsWaterOn(-9)) || (this.x > 0 && !this.IsWaterOn(9))))
                        {
                            yield return null;
                            newXTarget = Target.TargetablePosition.x < this.entity.TargetablePosition.x ? -1 : 1;

                            // The hitbox goes live 0.2 s into the charge and is reactivated if
                            // something turns it off.
                            if (!hitbox.IsActive() && Time.time > timeToHitbox)
                                hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, this.entity, hitPower));
                            
                            jump = false;
                            // Only charges that won the 15% roll may jump, and only when the
                            // target is within 2.5 across and more than 0.8 above.
                            if (willJump && Mathf.Abs(Target.TargetablePosition.x - this.entity.TargetablePosition.x) < 2.5f &&
                                                Target.TargetablePosition.y - this.entity.TargetablePosition.y > 0.8f)
                                jump = true;

                            if (this.hit) // Slow the speed
                            {
                                this.hit = false;
                                break;
                            }
                        }
                        // Every charge ends by clearing the inputs, disabling the hitbox and
                        // waiting 1 s.
                        this.run = false;
                        this.jump = false;
                        this.x = 0f;
                        this.hitbox.Deactivate();
                        yield return new WaitForSeconds(1f);
                    }
                }
                else
                {
                    // With no target, it ends the loop and returns to Wander.
                    this.currentState = State.Wander;
                }
            }
            this.FSM();
        }

        private IEnumerator IncreaseSleepiness()
        {
            while (true)
            {
                yield return new WaitForSeconds(10f);

                float hour = TimeManager.Instance.Hour;
                // Night here is before 4 or after 20, narrower than the window in Start.
                if (hour < 4f || hour > 20f)
                { // Night
                    this.sleepiness += 10;
                }
                this.sleepiness = Mathf.Clamp(this.sleepiness, 0, 100);
            }
        }

        private void OnDamaged(object sender, DamageInfoEventArgs args)
        {
            // Any state but Aggressive reacts, including Sleeping, as long as the damage has a
            // source entity.
            if (this.currentState != State.Aggressive && args.DamageInfo.Entity != null)
            {
                this.Target = args.DamageInfo.Entity;
                this.currentState = State.Aggressive;
                this.FSM();
            }
        }

        private void OnDeath(object sender, DamageInfoEventArgs args)
        {
            this.ResetInputs();
            this.StopAllCoroutines();
            this.hitbox.Deactivate();
        }

        private void WhenSeePlayer(object sender, System.EventArgs args)
        {
            if (this.entity.aggressive && this.currentState != State.Aggressive)
            {
                this.Target = GameManager.Instance.player.Entity;
                // Only sets the state; FSM is not called here.
                this.currentState = State.Aggressive;
            }
        }

        private void OnHit(Collider2D collider, HurtBox hurtbox)
        {
            // Read and cleared by the charge loop.
            hit = true;
        }

        private bool IsWaterOn(int distance)
        {
            // Starts one cell above the bison's cell and scans the column at x + distance for
            // seven cells downward.
            ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(base.transform.position);
            chunkBlock.y++;
            for (int y = 0; y <= 6; y++)
            {
                // Only empty cells or cells with a building have their liquid inspected.
                if (Region.Instance.GetBlock(chunkBlock.chunk, chunkBlock.x + distance, chunkBlock.y - y) <= BlockID.None ||
                    Region.Instance.GetBuilding(chunkBlock.chunk, chunkBlock.x + distance, chunkBlock.y - y))
                {
                    LiquidBlock liquidBlock = Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x + distance, chunkBlock.y - y);
                    // Any liquid other than water counts, and so does any liquid with mass above
                    // 110.
                    if ((liquidBlock.id != LiquidID.None && liquidBlock.id != LiquidID.Water) || liquidBlock.mass > 110)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exposes run as the run input, set during the charge and the 1 s turn away from water.
        /// </summary>
        public override bool RunButton
        {
            get
            {
                return this.run;
            }
        }

        /// <summary>
        /// Maps action names to flags; unknown names return false.
        /// </summary>
        public override bool GetKey(string key)
        {
            switch (key)
            {
                case "Jump":
                    return this.jump;
                case "Grazing":
                    return this.grazing;
                case "Preparation":
                    return this.preparation;
            }
            return false;
        }
    }
}
