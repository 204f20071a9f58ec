/*
 * Supplies an entity's inputs from one of two sources. While the game is Playing and the entity is
 * Normal, they come from cInput bindings; these are blocked while an input field has focus, and
 * hand buttons are also blocked while the pointer is over a canvas. During dialogue or while the
 * entity is Acting, they come from the x, y, jump, run and sprint fields that FollowPath sets. Any
 * other combination reads as neutral. FollowPath steers node by node along the inherited path,
 * using jump timers and a stuck counter kept across calls.
 */
using UnityEngine;

namespace EntityManager
{
	public class EntityInput : BaseInput
	{
		[SerializeField, Tooltip("Check this to make the default movement run instead of walk, so to walk the player needs to hold the run button.")] private bool runAsDefault;

		/// <summary>
		/// Scripted inputs written by FollowPath and read back only in dialogue or Acting states;
		/// ResetInputs zeroes them.
		/// </summary>
		protected float x;
		protected float y;
		protected bool jump;

		protected override void ResetInputs()
		{
			x = 0;
			y = 0;
			jump = false;
		}

		public override float HorizontalAxis
		{
			get
			{
				// Playing with an entity state other than Normal or Acting falls through to 0.
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
					return GetAxis("Horizontal");

				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
					return x;

				return 0;
			}
		}
		public override int HorizontalAxisDigital
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					// Holding both directions cancels out to 0 rather than favouring one.
					if (GetKey("Left") && GetKey("Right"))
						return 0;

					else if (GetKey("Left"))
						return -1;

					else if (GetKey("Right"))
						return 1;
				}
				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
				{
					// The scripted value is reduced to its sign; for example, 0.3 gives 1.
					if (x > 0)
						return 1;

					else if (x < 0)
						return -1;
				}

				return 0;
			}
		}
		public override float VerticalAxis
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
					return GetAxis("Vertical");

				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
					return y;

				return 0;
			}
		}
		public override int VerticalAxisDigital
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					if (GetKey("Down") && GetKey("Up"))
						return 0;

					else if (GetKey("Down"))
						return -1;

					else if (GetKey("Up"))
						return 1;
				}
				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
				{
					if (y > 0)
						return 1;

					else if (y < 0)
						return -1;
				}

				return 0;
			}
		}
		public override bool RunButton
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					// With runAsDefault the Run key inverts: released means run, held means walk.
					if (RunAsDefault)
						return !GetKey("Run");
					return GetKey("Run");
				}
				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
					return run;

				return false;
			}
		}
		public override bool SprintButton
		{
			get
			{
				// Sprint needs both the SpecialMove binding and InputManager's held check.
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
					return GetKey("SpecialMove") && InputManager.Instance.SpecialMoveHeld();

				else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
					return sprint;

				return false;
			}
		}
		public override bool MainHandButton
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					// Clicks over UI are ignored. Hand buttons have no scripted source, so they
					// read false outside Playing with Normal.
					if (PointerOverCanvas.over)
						return false;

					return GetKey("LeftClick");
				}
				else
					return false;
			}
		}
		public override bool MainHandButtonDown
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					if (PointerOverCanvas.over)
						return false;

					return GetKeyDown("LeftClick");
				}
				else
					return false;
			}
		}
		public override bool SecondaryHandButton
		{
			get
			{
				if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
				{
					if (PointerOverCanvas.over)
						return false;

					return GetKey("RightClick");
				}
				else
					return false;
			}
		}
		public override bool RunAsDefault { get => runAsDefault; set => runAsDefault = value; }

		public override bool GetKey(string key)
		{
			if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
			{
				if (GameManager.Instance.IsInputFieldSelected())
					return false;

				return cInput.GetKey(key);
			}
			else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
			{
				// Jump is the only key with a scripted value; every other key reads false in
				// scripted states.
				if (key == "Jump")
					return jump;
			}

			return false;
		}
		public override bool GetKeyDown(string key)
		{
			if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
			{
				if (GameManager.Instance.IsInputFieldSelected())
					return false;

				return cInput.GetKeyDown(key);
			}
			else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
			{
				if (GetKey(key)) { }
			}

			// Scripted states always reach this line, so they report no press or release edges;
			// only GetKey reflects the jump field.
			return false;
		}
		public override bool GetKeyUp(string key)
		{
			if (GameManager.Instance.State == GameState.Playing && entity.CurrentState == Entity.State.Normal)
			{
				if (GameManager.Instance.IsInputFieldSelected())
					return false;

				return cInput.GetKeyUp(key);
			}
			else if (GameManager.Instance.State == GameState.Dialogue || entity.CurrentState == Entity.State.Acting)
			{
				if (GetKey(key)) { }
			}

			return false;
		}

		public virtual float GetAxis(string key)
		{
			// Checks only the game state; the axis properties add the entity-state check.
			if (GameManager.Instance.State == GameState.Playing)
			{
				if (GameManager.Instance.IsInputFieldSelected())
					return 0;

				return cInput.GetAxis(key);
			}
			return 0;
		}

		/// <summary>
		/// The delay is the time since the last call. The loop can consume several nodes in one
		/// call when the entity may cut ahead, and it breaks once it must keep heading for the
		/// current node.
		/// </summary>
		protected override void FollowPath(float delay)
		{
			while(true)
			{
				GetContext(out prevDest, out currentDest, out nextDest, out destOnGround, out reachedX, out reachedY);

				Vector2 position = (Vector2)(transform.position - entity.Difference);

				// When the entity is more than maxPositionError.y above the target and a platform
				// lies half a unit below it, it sets down and jump together to descend through the
				// platform.
				if (position.y - currentDest.y > maxPositionError.y && Region.Instance.IsPlatform(Region.Instance.GetPlanetPosition(new Vector2(position.x, position.y - 0.5f))))
				{
					y = -1;
					jump = true;
				}

				if (jumpDelay > 0)
				{
					jumpDelay -= delay;
				}
				// A queued jump starts only after the current one runs out. Walking jumps wait
				// 0.15 first; running jumps start at once.
				if (newJumpTime > 0 && jumpTime <= 0)
				{
					jumpTime = newJumpTime;
					newJumpTime = 0;

					if (!run)
						jumpDelay = 0.15f;
				}

				if (jumpTime > 0 && jumpDelay <= 0)
				{
					// Keep holding jump once started, otherwise start unless the entity is already
					// more than the allowed error past the target's x in the facing direction.
					if (lastJump || (entity.LastFacedDirection > 0 && position.x - currentDest.x <= maxPositionError.x || entity.LastFacedDirection < 0 && currentDest.x - position.x <= maxPositionError.x))
					{
						jump = true;
						jumpTime -= delay;
					}
				}

				// lastJump keeps a started jump held on later calls even when the x test above
				// fails.
				lastJump = jump;
				// Timers count down once per call; further passes in this call use no time.
				delay = 0;

				// Both axes reached: advance, reset the recovery allowance and queue the next
				// segment's jump time. Passing the last node clears the path and returns.
				if (reachedX && reachedY) //if reached Y is false we keep horizontal velocity until we reach it
				{
					pathIndex += 1;

					jumpRecover = 0;

					if (pathIndex >= path.Count)
					{
						path = null;

						return;
					}

					newJumpTime = GetJumpTime();
				}
				else
				{
					if (!reachedX)
					{
						if (currentDest.x - position.x > maxPositionError.x)
						{
							x = 1;
						}
						else if (position.x - currentDest.x > maxPositionError.x)
						{
							x = -1;
						}
					}
					else if (currentDest.y < prevDest.y)
					{
						// While descending, if the previous node has no block beneath it but its
						// right neighbour does, and the entity's right edge is past the target, it
						// steps left.
						if (!Region.Instance.IsBlock(path[pathIndex - 1].x, path[pathIndex - 1].y - 1) && Region.Instance.IsBlock(path[pathIndex - 1].x + 1, path[pathIndex - 1].y - 1) && position.x + entity.Width * 0.5f - currentDest.x > maxPositionError.x)
							x = -1;
					}

					Vector2i planetPos = Region.Instance.GetPlanetPosition(position);
					int xStripe = 0;
					// xStripe is the column just beyond the entity's leading side toward the next
					// node. 0 means the next node is in the same column or there is none.
					if (pathIndex + 1 < path.Count && path[pathIndex + 1].x != path[pathIndex].x)
					{
						if (path[pathIndex + 1].x > path[pathIndex].x)
							xStripe = planetPos.x + entity.Width;
						else
							xStripe = planetPos.x - 1;
					}

					// Ground between the current and next heights in that stripe keeps the entity
					// heading for the current node. Otherwise it steers for the next node and
					// skips the current one once both axis checks pass.
					if (xStripe == 0 || Region.Instance.AnyGroundInStripe(xStripe, planetPos.y, path[pathIndex + 1].y))
					{
						break;
					}
					
					//do the left and right corrections on the next point
					if (nextDest.x - position.x > maxPositionError.x)
					{
						x = 1;
					}
					else if(position.x - nextDest.x > maxPositionError.x)
					{
						x = -1;
					}

					if (!ReachedNodeOnXAxis(position, currentDest, nextDest)
						|| !ReachedNodeOnYAxis(position, currentDest, nextDest, destOnGround))
					{
						break;
					}

					pathIndex += 1;
				}
			}
			
			// Runs once per call. Moving less than 0.1 on both axes since oldPosition adds one
			// stuck call; moving further resets the counter and oldPosition.
			if (Mathf.Abs(transform.position.x - oldPosition.x) < 0.1f && Mathf.Abs(transform.position.y - oldPosition.y) < 0.1f)
				stuckTime++;
			else
			{
				stuckTime = 0;
				oldPosition = transform.position;
			}

			// At most one recovery jump per node, since jumpRecover resets on advancing. None on
			// the last node. It fires after 20% of maxStuckTime stuck calls, and only when no jump
			// is queued.
			if (jumpRecover < 1 && pathIndex != path.Count - 1)
			{
				if (stuckTime >= maxStuckTime * 0.2f && newJumpTime <= 0)
				{
					newJumpTime = GetJumpTime(true);
					jumpRecover += 1;
				}
			}
		}
	}
}
