/*
 * Moves an entity through liquid and handles swim strokes, splashes and breath bubbles. Four
 * points offset from the entity are looked up in Region chunks, and a point counts as wet for
 * depth when its liquid mass exceeds 20. A stroke sets swimStrokeStart, which holds WantsControl
 * and the Jump animation until DoMove sees the entity airborne or not rising. InternalUpdate calls
 * Splash, which compares the feet cell with the previous call's state. The stroke cooldown is set
 * by strokes and water entries and is cleared on the ground.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
	public class SwimController : EntityController, ISwimController
	{
		/// <summary>
		/// Offsets from transform.position of the four sample points, from the feet up to just
		/// above the head.
		/// </summary>
		[HideInInspector]
		public Vector2 feetChecker;
		[HideInInspector]
		public Vector2 chestChecker;
		[HideInInspector]
		public Vector2 headChecker;
		[HideInInspector]
		public Vector2 aboveHeadChecker;
		public Vector2 swimStrokeVelocity;
		public float groundedJumpVelocity;
		public int staminaCost;
		public float jumpOutLiquidVelocity;
		public float jumpOutLiquidGroundedVelocity;
		[Range(0, 1)]
		public float swimGravity;
		public float acceleration;
		public float maxSpeed;
		public float drag;
		public float gravityDrag;
		/// <summary>
		/// The vertical speed below which gravity stops and gravityDrag pulls the speed back up
		/// instead.
		/// </summary>
		[Range(-40f, 0f)]
		public float terminalVelocity;
		public bool useAnalogueInput;
		public float swimStrokeDelay;
		float timeToSwimStrokeAgain;
		protected bool swimStrokeStart;
		protected bool swimStrokeButtonHeld;
		protected bool showSwimStrokeAnimation;
		public GameObject waterSplashParticlesPrefab;
		public GameObject waterSplashInWaterPrefab;
		public GameObject smallWaterSplashParticlesPrefab;
		public GameObject smallWaterSplashInWaterPrefab;
		public SFX waterSplashSound;
		public SFX smallWaterSplashSound;
		public SFX swimStrokeSound;
		/// <summary>
		/// Time.time gates on how often splashes spawn. timeToWaterSplashAgain also holds back the
		/// skimming splash.
		/// </summary>
		protected float timeToWaterSplashAgain;
		protected float timeToHorizontalWaterSplashAgain;
		/// <summary>
		/// The feet cell's state from the previous Splash call, used to detect entering or leaving
		/// liquid.
		/// </summary>
		protected bool insideLiquidLastFrame;
		protected LiquidID lastFrameLiquid;

		public float Acceleration => acceleration;
		public float MaxSpeed => maxSpeed;

		IAirController airController;
		/// <summary>
		/// Fetched from the entity on first read and cached. Callers still check it for null.
		/// </summary>
		IAirController AirController
		{
			get
			{
				if (airController == null)
				{ airController = entity.AirController; }
				return airController;
			}
		}

		public override EntityController Init(Entity entity)
		{
			var controller = base.Init(entity);
			StartCoroutine(Bubbles());
			return controller;
		}

		/// <summary>
		/// Checks from the top point down and returns the highest one that is wet, and a point
		/// outside any chunk counts as dry. Callers compare the result by enum order.
		/// </summary>
		public LiquidDeepness GetDeepness()
		{
			var chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x + aboveHeadChecker.x,
							transform.position.y + aboveHeadChecker.y));
			if (chunkBlock.chunk && chunkBlock.chunk.liquidMass[chunkBlock.x, chunkBlock.y] > 20)
			{ return LiquidDeepness.AboveHead; }
			chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
							transform.position.y + headChecker.y));
			if (chunkBlock.chunk && chunkBlock.chunk.liquidMass[chunkBlock.x, chunkBlock.y] > 20)
			{ return LiquidDeepness.Head; }
			chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x + chestChecker.x,
							transform.position.y + chestChecker.y));
			if (chunkBlock.chunk && chunkBlock.chunk.liquidMass[chunkBlock.x, chunkBlock.y] > 20)
			{ return LiquidDeepness.Chest; }
			chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x + feetChecker.x,
							transform.position.y + feetChecker.y));
			if (chunkBlock.chunk && chunkBlock.chunk.liquidMass[chunkBlock.x, chunkBlock.y] > 20)
			{ return LiquidDeepness.Feet; }
			return LiquidDeepness.None;
		}

		public LiquidID GetMouthLiquid()
		{
			var chunkBlock = Region.Instance.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
							transform.position.y + headChecker.y));
			if (chunkBlock.chunk)
			{ return Region.Instance.GetLiquid(chunkBlock.chunk, chunkBlock.x, chunkBlock.y).id; }
			return LiquidID.None;
		}

		/// <summary>
		/// Reading this has a side effect. A pending stroke flag yields Jump once and is then
		/// cleared. After that, rising shows Airborne and sinking shows Fall.
		/// </summary>
		public override AnimationState AnimationState
		{
			get
			{
				if (showSwimStrokeAnimation)
				{
					showSwimStrokeAnimation = false;
					return AnimationState.Jump;
				}
				if (entity.Velocity.y >= 0)
				{
					return AnimationState.Airborne;
				}
				else
				{
					return AnimationState.Fall;
				}
			}
		}

		public override int FacingDirection => entity.Input.HorizontalAxisDigital;

		public bool WantsSwimStroke
		{
			get
			{
				// The cooldown applies only when the point above the head is wet, and no stamina
				// is needed when grounded. Jump must be pressed this frame, and no stroke can
				// already be in progress.
				if ((Time.time >= timeToSwimStrokeAgain || GetDeepness() < LiquidDeepness.AboveHead) &&
					(entity.EntityInfo.CurrentStamina > 0 || entity.ReallyGrounded) &&
					entity.Input.GetKeyDown("Jump") && swimStrokeStart == false)
				{ return true; }
				return false;
			}
		}
		public bool SwimStrokeInCooldown => Time.time < timeToSwimStrokeAgain;
		/// <summary>
		/// Does not check WantsSwimStroke itself. The vertical speed depends on whether the entity
		/// is grounded and how deep it is: with the head clear, one of the two jump-out velocities
		/// is used; otherwise groundedJumpVelocity or swimStrokeVelocity.y. Stamina is spent even
		/// when grounded, and the sound needs the chest point or higher to be wet.
		/// </summary>
		public void SwimStroke()
		{
			timeToSwimStrokeAgain = Time.time + swimStrokeDelay;
			swimStrokeStart = true;
			swimStrokeButtonHeld = true;
			if (AirController != null) { AirController.JumpButtonHeld = true; }
			var deepness = GetDeepness();
			if (entity.Grounded)
			{
				if (deepness < LiquidDeepness.AboveHead)
				{ entity.SetVelocityY(jumpOutLiquidGroundedVelocity); }
				else
				{ entity.SetVelocityY(groundedJumpVelocity); }
			}
			else
			{
				if (deepness < LiquidDeepness.Head)
				{ entity.SetVelocityY(jumpOutLiquidVelocity); }
				else
				{ entity.SetVelocityY(swimStrokeVelocity.y); }
			}
			entity.AddVelocity(swimStrokeVelocity.x * entity.LastFacedDirection, 0);
			entity.EntityInfo.SpendStamina(staminaCost);
			if (deepness >= LiquidDeepness.Chest)
			{
				AudioManager.Instance.SpawnAndPlay(swimStrokeSound, entity.transform, false);
			}
		}

		public override void DoMove()
		{
			// The flag survives while the entity is still grounded and rising, so control lasts
			// past the stroke's first frame. The animation flag is raised on every frame of that
			// stretch, including the last.
			if (swimStrokeStart)
			{
				if (entity.Grounded == false || entity.Velocity.y <= 0)
				{ swimStrokeStart = false; }
				showSwimStrokeAnimation = true;
			}
			MoveInX();
			MoveInY();
		}

		protected virtual void MoveInX()
		{
			// Drag removes drag * deltaTime of the speed each frame. For example, a speed of 4
			// with drag 2 at 0.02 s becomes 3.84. The sign checks set the speed to zero rather
			// than letting a large step reverse it.
			if (entity.Velocity.x > 0)
			{
				entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
				if (entity.Velocity.x < 0)
				{ entity.SetVelocityX(0); }
			}
			else if (entity.Velocity.x < 0)
			{
				entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
				if (entity.Velocity.x > 0)
				{ entity.SetVelocityX(0); }
			}
			var requestedMovement = (useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital) *
						acceleration * Time.deltaTime;
			// Input is added only within ±maxSpeed. A speed already past the cap, such as 6 after
			// a stroke with maxSpeed 4, is clamped to 4 on the next frame even with no input.
			if (entity.Velocity.x + requestedMovement >
					 maxSpeed)
			{ entity.SetVelocityX(maxSpeed); }
			else if (entity.Velocity.x + requestedMovement <
			  -maxSpeed)
			{ entity.SetVelocityX(-maxSpeed); }
			else
			{
				entity.AddVelocity(requestedMovement,
					0);
			}

			entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
		}

		protected virtual void MoveInY()
		{
			// While Jump stays held after a stroke, the extra rise damping is skipped. Releasing
			// Jump also clears the air controller's held flag.
			if (swimStrokeButtonHeld)
			{
				if (!entity.Input.GetKey("Jump"))
				{
					swimStrokeButtonHeld = false;
					if (airController != null)
					{ AirController.JumpButtonHeld = false; }
				}
			}
			else if (entity.Velocity.y > 0)
			{
				// Scaled by (vy - 1) and 0.3, so it grows with upward speed and changes sign once
				// vy drops below 1.
				entity.AddVelocity(0, (entity.DefaultGravity * swimGravity * Time.deltaTime * (entity.Velocity.y - 1)) *
					0.3f
				);
			}
			// Below terminalVelocity, gravity is skipped and gravityDrag adds back a share of the
			// speed. For example, vy -10 with gravityDrag 2 and a 0.02 s frame adds 0.4.
			if (entity.Velocity.y < terminalVelocity)
			{ entity.AddVelocity(0, -entity.Velocity.y * gravityDrag * Time.deltaTime); }
			else
			{ entity.AddVelocity(0, entity.DefaultGravity * swimGravity * Time.deltaTime); }
			entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
		}

		/// <summary>
		/// When the feet point is outside any chunk, nothing happens and the last-frame state is
		/// left unchanged.
		/// </summary>
		protected virtual void Splash()
		{
			var region = Region.Instance;
			var feetChunkBlock = region.GetChunkBlock(new Vector2(transform.position.x + feetChecker.x,
							transform.position.y + feetChecker.y));
			var chestChunkBlock = region.GetChunkBlock(new Vector2(transform.position.x + chestChecker.x,
							transform.position.y + chestChecker.y));
			var headChunkBlock = region.GetChunkBlock(new Vector2(transform.position.x + headChecker.x,
							transform.position.y + headChecker.y));
			if (feetChunkBlock.chunk)
			{
				// Entry is when the feet are newly wet, the entity is falling faster than 1 and
				// the head is still dry. It restarts the stroke cooldown. The splash is big when
				// the block below is empty and the cell two below holds more than 90 mass.
				if (feetChunkBlock.chunk.liquidMass[feetChunkBlock.x, feetChunkBlock.y] > 0 && !insideLiquidLastFrame &&
				  entity.Velocity.y < -1 && headChunkBlock.chunk.liquidMass[headChunkBlock.x, headChunkBlock.y] == 0)
				{
					timeToSwimStrokeAgain = Time.time +
								swimStrokeDelay;
					if (waterSplashParticlesPrefab &&
						feetChunkBlock.chunk.liquidType[feetChunkBlock.x, feetChunkBlock.y] == LiquidID.Water &&
						Time.time > timeToWaterSplashAgain)
					{
						timeToWaterSplashAgain = Time.time + 0.4f;
						Vector2 pos = new Vector2(transform.position.x + feetChecker.x, transform.position.y +
										feetChecker.y - 0.5f);
						if (region.GetBlock(feetChunkBlock.chunk, feetChunkBlock.x, feetChunkBlock.y - 1, false)
							== BlockID.None &&
							region.GetLiquid(feetChunkBlock.chunk, feetChunkBlock.x, feetChunkBlock.y - 2).mass > 90)
						{
							GameObject.Instantiate(waterSplashParticlesPrefab,
									 pos, Quaternion.identity);
							GameObject.Instantiate(waterSplashInWaterPrefab,
									 pos,
									 Quaternion.identity);
							AudioManager.Instance.SpawnAndPlay(
									 waterSplashSound, pos, false);
						}
						else
						{
							GameObject.Instantiate(
									 smallWaterSplashParticlesPrefab,
									 pos, Quaternion.identity);
							GameObject.Instantiate(
									 smallWaterSplashInWaterPrefab,
									 pos,
									 Quaternion.identity);
							AudioManager.Instance.SpawnAndPlay(
									 smallWaterSplashSound, pos, false);
						}
					}
				}
				else if (feetChunkBlock.chunk.liquidMass[feetChunkBlock.x, feetChunkBlock.y] == 0 &&
					insideLiquidLastFrame && entity.Velocity.y > 3 &&
					region.GetLiquid(feetChunkBlock.chunk, feetChunkBlock.x,
						feetChunkBlock.y - 2).mass > 90 &&
					chestChunkBlock.chunk.liquidMass[chestChunkBlock.x, chestChunkBlock.y] == 0)
				{
					// Exit is when the feet just left water while the entity rises faster than 3,
					// with deep liquid two cells down and the chest dry. The splash is big when
					// the cell three down also holds more than 90.
					if (
										waterSplashParticlesPrefab &&
										lastFrameLiquid == LiquidID.Water &&
										Time.time > timeToWaterSplashAgain
									)
					{
						timeToWaterSplashAgain = Time.time + 0.3f;
						Vector2 pos = new Vector2(transform.position.x + feetChecker.x, transform.position.y + feetChecker.y - 0.625f);
						if (region.GetLiquid(feetChunkBlock.chunk, feetChunkBlock.x, feetChunkBlock.y - 3).mass > 90)
						{
							GameObject.Instantiate(
											   waterSplashParticlesPrefab,
											   pos,
											   Quaternion.identity);
							GameObject.Instantiate(
											   waterSplashInWaterPrefab,
											   pos,
											   Quaternion.identity);
							AudioManager.Instance.SpawnAndPlay(
											   waterSplashSound, pos, false);
						}
						else
						{
							GameObject.Instantiate(
											   smallWaterSplashParticlesPrefab,
											   pos,
											   Quaternion.identity);
							GameObject.Instantiate(
											   smallWaterSplashInWaterPrefab,
											   pos,
											   Quaternion.identity);
							AudioManager.Instance.SpawnAndPlay(
											   smallWaterSplashSound, pos, false);
						}
					}
				}
				else if (feetChunkBlock.chunk.liquidMass[feetChunkBlock.x, feetChunkBlock.y] > 0 &&
				   Mathf.Abs(entity.Velocity.x) > 1 && region.GetLiquid(headChunkBlock.chunk, headChunkBlock.x, headChunkBlock.y + 1).mass == 0 &&
				  Time.time > timeToHorizontalWaterSplashAgain && Time.time > timeToWaterSplashAgain
					)
				{
					// Skimming is when the feet are wet, the entity moves sideways faster than 1
					// and the cell above the head is dry. It fires at most every 0.3 s, and not
					// while the entry or exit cooldown runs. The splash goes at the feet if the
					// chest is dry, otherwise at the chest if the head is dry.
					timeToHorizontalWaterSplashAgain = Time.time + 0.3f;
					if (chestChunkBlock.chunk.liquidMass[chestChunkBlock.x, chestChunkBlock.y] == 0)
					{
						Vector2 pos;
						// Fuller feet cells raise the splash. Mass above 70 with the cell above
						// over 50 puts it half a block up; above 70 alone puts it at the feet;
						// anything else puts it half a block down.
						if (feetChunkBlock.chunk.liquidMass[feetChunkBlock.x, feetChunkBlock.y] > 70)
						{
							if (region.GetLiquid(feetChunkBlock.chunk, feetChunkBlock.x, feetChunkBlock.y + 1).mass > 50)
							{
								pos = new Vector2(transform.position.x + feetChecker.x, transform.position.y + feetChecker.y + 0.5f);
							}
							else
							{
								pos = new Vector2(transform.position.x + feetChecker.x, transform.position.y + feetChecker.y);
							}
						}
						else
						{
							pos = new Vector2(transform.position.x + feetChecker.x, transform.position.y + feetChecker.y - 0.5f);
						}
						GameObject.Instantiate(
									 smallWaterSplashInWaterPrefab,
									 pos,
									 Quaternion.identity);
						AudioManager.Instance.SpawnAndPlay(
									 smallWaterSplashSound, pos, false);
					}
					else if (headChunkBlock.chunk.liquidMass[headChunkBlock.x, headChunkBlock.y] == 0)
					{
						Vector2 pos;
						if (region.GetLiquid(chestChunkBlock.chunk, chestChunkBlock.x, chestChunkBlock.y + 1).mass > 50)
						{
							pos = new Vector2(transform.position.x + chestChecker.x, transform.position.y + chestChecker.y);
						}
						else
						{
							pos = new Vector2(transform.position.x + chestChecker.x, transform.position.y + chestChecker.y - 0.25f);
						}
						GameObject.Instantiate(
									 smallWaterSplashInWaterPrefab,
									 pos,
									 Quaternion.identity);
						AudioManager.Instance.SpawnAndPlay(
									 smallWaterSplashSound, pos, false);
					}
				}

				if (feetChunkBlock.chunk.liquidMass[feetChunkBlock.x, feetChunkBlock.y] > 0)
				{
					insideLiquidLastFrame = true;
					lastFrameLiquid =
						 feetChunkBlock.chunk.liquidType[
							 feetChunkBlock.x, feetChunkBlock.y];
				}
				else
				{
					insideLiquidLastFrame = false;
					lastFrameLiquid = LiquidID.None;
				}
			}
		}

		public override bool WantsInternalUpdate => true;

		public override void InternalUpdate()
		{
			Splash();
			// Being grounded clears both timers, so the first stroke or entry splash after landing
			// is not delayed.
			if (entity.Grounded)
			{
				timeToSwimStrokeAgain = 0;
				timeToWaterSplashAgain = 0;
			}
		}

		/// <summary>
		/// While oxygen remains, waits Utils.RandomRange(1, 4) whole seconds, cut short if oxygen
		/// runs out. With no oxygen it waits only a frame, so bubbles come almost continuously.
		/// Each cycle then emits five bursts 0.04 s apart if the head is in water or poison.
		/// </summary>
		IEnumerator Bubbles()
		{
			WaitForSeconds wtsBubbles = new WaitForSeconds(0.04f);
			WaitForSeconds wtsInterval = new WaitForSeconds(1);
			while (true)
			{
				if (entity.EntityInfo.CurrentOxygen > 0)
				{
					int count = Utils.RandomRange(1, 4);
					while (count > 0)
					{
						yield return wtsInterval;
						if (entity.EntityInfo.CurrentOxygen <= 0)
						{ break; }
						count--;
					}
				}
				else
				{
					yield return null;
				}
				{
					var region = Region.Instance;
					var chunkBlock = region.GetChunkBlock(
								new Vector2(transform.position.x + headChecker.x, 
									transform.position.y + headChecker.y));
					if (chunkBlock.chunk) {
						var liquidID = region.GetLiquid(chunkBlock.chunk, chunkBlock.x,	chunkBlock.y).id;
						if (liquidID == LiquidID.Water || liquidID == LiquidID.Poison) {
							int countB = 0;
							while (countB < 5) {
								// UnityEngine's integer Random.Range excludes its maximum, so each
								// burst has 1 to 6 bubbles. They are offset +1 in z and emitted
								// toward the facing side.
								region.waterBubbles.EmitBubbles(
											 Random.Range(1, 7),
											 new Vector3(transform.position.x + headChecker.x,
												transform.position.y + headChecker.y,
												transform.position.z + 1),
											 entity.LastFacedDirection ==
												1 ?
												Direction.Right :
												Direction.Left
											 );
								yield return wtsBubbles;
								countB++;
							}
						}
					}
				}
			}
		}

		public override void ForceStop()
		{
			swimStrokeStart = false;
		}

		/// <summary>
		/// Held only while a stroke is in progress. DoMove, ForceStop and OnLoseControl clear it.
		/// </summary>
		public override bool WantsControl
		{
			get
			{
				if (swimStrokeStart)
				{ return true; }
				return false;
			}
		}
		public override void OnLoseControl(EntityController forController)
		{
			swimStrokeStart = false;
		}
		public override bool ShouldApplyGravity => false;
	}
}
