/*
 * Supplies AI-driven input to an entity through the BaseInput interface. Subclasses and FollowPath
 * write x, y and jump, and the axis and key properties expose them as the entity's controls. The
 * Target setter keeps GameManager's aggressive-entity list in step with whether a target exists.
 * Death and OnDestroy both clear Target. FollowPath turns path nodes into steering, jump timing
 * and stuck recovery.
 */
using UnityEngine;

namespace EntityManager
{
	public class BaseMobAI : BaseInput
	{
		public Vision vision;
		public bool canSwim;

		/// <summary>
		/// These hold -1, 0 or 1 from FollowPath, or a direction value from subclasses. ResetInputs
		/// zeroes them.
		/// </summary>
		protected float x;
		protected float y;
		protected bool jump;
		public string attractorName;
		[HideInInspector]
		public Attractor attractor;
		[HideInInspector]
		public Vector3 eyePos;
		protected Vector3 startAgressivePosition;
		public float maxAgressiveDistance = 10000f;
		public event GameManager.EmptyDelegate StartAgressiveness;
		protected void OnStartAggressiveness()
		{
			if (this.StartAgressiveness != null)
			{
				this.StartAgressiveness();
			}
		}

		protected Entity followTarget;
		protected Entity target;

		public Entity FollowTarget
		{
			get { return followTarget; }
			// StartFollowing runs only for a non-null target, and by default it does nothing.
			set { if (value != null) { followTarget = value; StartFollowing(); } else { followTarget = value; } }
		}

		public Entity Target
		{
			get
			{
				return target;
			}
			// Registration happens only on a change between null and non-null. Swapping one target
			// for another leaves it untouched. Deregistration is skipped when GameManager.Instance
			// is null.
			set
			{
				if (value != null)
				{
					if (this.target == null)
					{
						GameManager.Instance.AddAgressiveEntity(entity);
					}
				}
				else
				{
					if (target != null && GameManager.Instance != null)
					{
						GameManager.Instance.RemoveAgressiveEntity(entity);
					}
				}
				target = value;
			}
		}

		protected virtual void StartFollowing()
		{
		}

		public override void Init(Entity entity)
		{
            base.Init(entity);
			// Subscribes the private OnDeath, so every derived AI clears its Target when its
			// entity dies.
			entity.Death += OnDeath;
		}

        public virtual void SetTarget(Entity entity)
        {
            this.Target = entity;
        }

		/// <summary>
		/// OnDeath and OnDestroy clear target before a derived AI could unsubscribe from its death,
		/// so a dead or destroyed AI's target-death handler only drops itself: true when it did.
		/// </summary>
		protected bool DropTargetDeathIfGone(object sender, System.EventHandler<DamageInfoEventArgs> handler)
		{
			if (this != null && entity.CurrentState != Entity.State.Dead)
				return false;
			((Entity)sender).Death -= handler;
			return true;
		}
		protected override void ResetInputs()
		{
			x = 0;
			y = 0;
			jump = false;
		}
		/// <summary>
		/// The result is signed, positive when the target is to the right, and in half world units.
		/// For example, 3 units to the left gives -6. Target must be set.
		/// </summary>
		protected float DistanceFromTarget()
		{
            return (Target.transform.position.x - this.transform.position.x) / 0.5f;
        }

        /// <summary>
        /// Picks a same-named attractor closer than half its radius. When several match, the last
        /// one in the list wins; when none match, the field keeps its old value.
        /// </summary>
        public void CheckAttractor()
        {
            for (int i = 0; i < GameManager.Instance.attractors.Count; i++)
            {
                Attractor attractor = GameManager.Instance.attractors[i];
                if (attractor.Name == this.attractorName && Vector2.Distance(attractor.transform.position, this.transform.position) < attractor.radius / 2)
                {
                    this.attractor = attractor;
                }
            }
        }

		public virtual bool IsAggressive
		{
			get { return false; }
		}

        public override float HorizontalAxis
        {
            get { return x; }
        }

        public override int HorizontalAxisDigital
        {
            get
            {
                if (x > 0) { return 1; }
                if (x < 0) { return -1; }
                return 0;
            }
        }

        public override bool MainHandButton
        {
            get { return false; }
        }

        public override bool MainHandButtonDown
        {
            get { return false; }
        }

        public override bool RunAsDefault
        {
            get { return false; }
            set { }
        }

        public override bool SecondaryHandButton
        {
            get { return false; }
        }

        public override float VerticalAxis
        {
            get { return y;  }
        }

        public override int VerticalAxisDigital
        {
            get
            {
                if (y > 0) { return 1; }
                if (y < 0) { return -1; }
                return 0;
            }
        }
		public virtual bool AllowHurt
		{
			get { return true; }
		}
	

		/// <summary>
		/// Only "Jump" is known. GetKeyDown and GetKeyUp return this same value, so a held jump
		/// reads as both down and up.
		/// </summary>
		public override bool GetKey(string key)
		{
			if (key == "Jump")
			{
				return jump;
			}
			return false;
		}

		public override bool GetKeyDown(string key)
		{
			return GetKey(key);
		}

		public override bool GetKeyUp(string key)
		{
			return GetKey(key);
		}

        public void OnDestroy()
        {
            Target = null;
        }

		void OnDeath (object sender, DamageInfoEventArgs args)
		{
			Target = null;
		}

		protected override void FollowPath (float delay)
		{
			// Jump timers count down once per call; further passes in this call use no time.
			float timerStep = delay;
			while (true)
			{

				GetContext(out prevDest, out currentDest, out nextDest, out destOnGround, out reachedX, out reachedY);
	
				Vector2 pos = (Vector2)(transform.position - entity.Difference);
				// A node counts as reached only when both axes match and, for ground nodes, the
				// entity is grounded. Advancing resets recovery jumps and queues the next jump
				// time, and passing the last node clears the path.
				if (reachedX && reachedY)
				{
					if (!destOnGround || entity.ReallyGrounded)
					{
						pathIndex++;
						jumpRecover = 0;
						if (pathIndex >= path.Count)
						{
							path = null;
							return;
						}
						else {
							newJumpTime = GetJumpTime(false);
						}
						continue;
					}
				}
				if (canSwim)
				{
					// While the head is submerged, the stroke is off cooldown and no jump is
					// running, a jump is queued.
					if (entity.SwimController.GetDeepness() >= LiquidDeepness.Head && !entity.SwimController.SwimStrokeInCooldown && jumpTime  <= 0)
					{
						newJumpTime = GetJumpTime(false);
					}
				}
				if (jumpDelay >0)
				{
					jumpDelay -= timerStep;
				}
				// A queued jump starts only after the current one ends. When not running, the
				// button press waits 0.15 s.
				if (newJumpTime > 0 && jumpTime <= 0)
				{
					jumpTime = newJumpTime;
					newJumpTime = 0;
					if (!run)
					{
						jumpDelay = 0.15f;
					}
				}
				if (jumpTime > 0 && jumpDelay <= 0)
				{
					jump = true;
					jumpTime -= timerStep;
				}
				lastJump = jump;
				timerStep = 0;

				Vector2i currentDestPlanet = Region.Instance.GetPlanetPosition(currentDest);
				Vector2i prevDestPlanet = Region.Instance.GetPlanetPosition(new Vector2(prevDest.x, prevDest.y-0.5f));

				int sign = currentDest.x < prevDest.x ? -1 : 1;

				// When the next node is a platform directly below the previous one, with no block
				// under it and a block beside it in the travel direction, down is pressed together
				// with jump.
				if (Region.Instance.IsPlatform(currentDestPlanet) && prevDest.y-currentDest.y > 0 && Mathf.Abs(prevDest.x-currentDest.x) < 1 
					&& !Region.Instance.IsBlock(new Vector2i(prevDestPlanet.x, prevDestPlanet.y-1)) &&
					Region.Instance.GetBlock(new Vector2i(prevDestPlanet.x+sign, prevDestPlanet.y)) > 0)
				{
					y = -1;
					jump = true;
				}

				// Steering uses maxPositionError.x as a dead zone. Once X is reached, the AI keeps
				// moving only if the next node continues the same way.
				if (!reachedX)
				{
					if (currentDest.x - pos.x > maxPositionError.x)
					{
						x = 1;
					}
					else if (pos.x - currentDest.x > maxPositionError.x)
					{
						x = -1;
					}
				}
				else if (nextDest.x > currentDest.x && currentDest.x - pos.x > maxPositionError.x)
				{
					x = 1;
				}
				else if (nextDest.x < currentDest.x && pos.x - currentDest.x > maxPositionError.x)
				{
					x = -1;
				}
				Vector2i planetPos = Region.Instance.GetPlanetPosition(pos);

				// The loop stops here unless the next node is already reached too, in which case
				// the index advances and the loop runs again.
				if (pathIndex >= path.Count-1 || !ReachedNodeOnXAxis(pos, currentDest, nextDest) || !ReachedNodeOnYAxis(pos, currentDest, nextDest, destOnGround))
				{
					break;
				}
				pathIndex++;
			}
			// Moving less than 1 unit per second of delay on both axes counts as stuck. For
			// example, with a delay of 0.5 the limit is 0.5 units.
			if (Mathf.Abs(transform.position.x - oldPosition.x) < 1f * delay && Mathf.Abs(transform.position.y - oldPosition.y) < 1f * delay)
			{
				stuckTime += delay;
			}
			else {
				stuckTime = 0;
				oldPosition = transform.position;
			}
			// A recovery jump fires once per node after half of maxStuckTime, and never on the
			// last node.
			if (jumpRecover < 1 && pathIndex != path.Count-1 && stuckTime >= maxStuckTime * 0.5f && newJumpTime <= 0)
			{
				newJumpTime = GetJumpTime(true);
				jumpRecover++;

			}
		}
	}
}
