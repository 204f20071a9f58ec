/*
 * Drives a Spine skeleton for a character from gameplay events. Entity state changes pick
 * base-track clips for the current weapon grip, while hand actions, secondary animations,
 * swimming, holding and hit flashes go to tracks 1 to 5. Start waits one frame, subscribes to the
 * entity, the hands and the optional backstep events, and caches seven bones with their starting
 * rotations. It then installs an UpdateLocal callback that turns the arm, chest and helmet bones
 * toward a remembered attack point or the live cursor. Event handlers reset or capture
 * rotationTimer, angle and mousePosAtAttack, and that callback reads them every frame. Animation
 * events also trigger surface-dependent footstep, jump and landing sounds and the watering effect.
 */
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace EntityManager
{
	public class SpineBridgePlayer : SpineBridge, IVisibleRefresh
	{
		/// <summary>
		/// Runs as a coroutine. The first yield defers every subscription, bone lookup and the
		/// initial idle clip by one frame. FindBone returns null for an unknown name, so a renamed
		/// bone makes the rotation reads below throw.
		/// </summary>
		private IEnumerator Start()
		{
			yield return null;
			// Null when neither this object nor a parent has a BaseMobAI; the Attack case uses
			// that to choose between the cursor and the mob's target.
			this.mobAI = base.GetComponentInParent<BaseMobAI>();
			this.entity.ChangeAnimationState += this.AnimationStateChanged;
			this.entity.Damaged += this.Damaged;
			// Death reuses the Damaged handler, so dying also flashes 'hit bright' on track 5.
			this.entity.Death += this.Damaged;
			this.entity.GroundedChange += this.GroundedChanged;
			this.entity.RegisterVisibleRefresh(this);
			this.hands.WeaponHandleChanged += this.WeaponHandleChanged;
			this.hands.Acting += this.Acting;
			this.hands.StartActing += this.StartActing;
			this.hands.StopActing += this.StopActing;
			this.hands.StartHoldingBow += this.StartHoldingBow;
			this.hands.ReleaseBow += this.ReleaseBow;
			this.hands.SecondaryAnimChanged += this.SecondaryAnim;
			this.hands.MainHandChanged += this.MainHandChanged;
			this.hands.HoldingChanged += this.UpdateHoldingAnimation;
			// The backstep controller is optional; Unity's overloaded bool test skips the
			// subscription when the reference is missing or destroyed.
			if (this.backstep)
			{
				this.backstep.BackStep += this.OnBackStep;
			}
			// Spine events from every track arrive in OnEvent, which turns them into sounds and
			// the watering effect.
			this.skeleton.state.Event += this.OnEvent;
			// Applies the secondary animation the hands already report, so it shows on track 2
			// without waiting for a change event.
			this.SecondaryAnim(this, new ActionEventArgs(this.hands.SecondaryAnim, 1f));
			// A single args instance is created here and refilled by WeaponHandleChanged.
			this.animationEventArgs = new AnimationEventArgs(AnimationState.Idle, AnimationState.Idle);
			this.arms = this.skeleton.skeleton.FindBone("arm rotation");
			this.rightArm = this.skeleton.skeleton.FindBone("right arm");
			this.leftArm = this.skeleton.skeleton.FindBone("left arm");
			this.chest1 = this.skeleton.skeleton.FindBone("chest1");
			this.chest2 = this.skeleton.skeleton.FindBone("chest2");
			this.chest3 = this.skeleton.skeleton.FindBone("chest3");
			this.helmetWeight = this.skeleton.skeleton.FindBone("helmet weight");
			// The rotations present at this moment are kept as fixed bases. The airborne case and
			// the bow-aiming branch offset from them instead of from the animated pose.
			this.defaultArmRotation = this.arms.rotation;
			this.defaultChest1Rotation = this.chest1.rotation;
			this.defaultChest2Rotation = this.chest2.rotation;
			this.defaultChest3Rotation = this.chest3.rotation;
			this.defaultHelmetWeightRotation = this.helmetWeight.rotation;
			// Spine-unity raises UpdateLocal after animations are applied and before world
			// transforms are computed, so rotations written here replace the animated local
			// rotations for this frame only. The branches are tried in this order: mining, spear
			// attack, bow held, bow not reloaded, bow just put away. At most one runs, and when
			// none matches, the animated pose is left untouched.
			this.skeleton.UpdateLocal += delegate(ISkeletonAnimation a)
			{
				// During Airborne, Jump and Fall the bases are the stored default rotations rather
				// than the animated ones, so aim offsets sit on a steady pose. In this case both
				// arm bases take the arm-rotation bone's default.
				if (this.state == AnimationState.Airborne || this.state == AnimationState.Jump || this.state == AnimationState.Fall)
				{
					this.animArmRotation = this.defaultArmRotation;
					this.animRightArmRotation = this.defaultArmRotation;
					this.animLeftArmRotation = this.defaultArmRotation;
					this.animChest1Rotation = this.defaultChest1Rotation;
					this.animChest2Rotation = this.defaultChest2Rotation;
					this.animChest3Rotation = this.defaultChest3Rotation;
					this.animHelmetWeightRotation = this.defaultHelmetWeightRotation;
				}
				else
				{
					// Otherwise the bases are the rotations the animation has just produced.
					this.animArmRotation = this.arms.rotation;
					this.animRightArmRotation = this.rightArm.rotation;
					this.animLeftArmRotation = this.leftArm.rotation;
					this.animChest1Rotation = this.chest1.rotation;
					this.animChest2Rotation = this.chest2.rotation;
					this.animChest3Rotation = this.chest3.rotation;
					this.animHelmetWeightRotation = this.helmetWeight.rotation;
				}
				// Mining aim lasts about 0.26 s after Acting, StartActing or PlayAnimation resets
				// rotationTimer. During that time the arms and chest turn toward mousePosAtAttack;
				// afterwards they ease back toward the animated pose.
				if (this.hands.Mining)
				{
					// Lerp factor for the return phase. At 60 fps it is 13/60, about 0.22, so each
					// frame closes about a fifth of the remaining gap.
					float t = Time.deltaTime * 13f;
					if (this.rotationTimer <= 0.26f)
					{
						this.rotationTimer += Time.deltaTime;
						// Shoulder point in world space: the transform position plus the
						// arm-rotation bone's world offset.
						Vector2 shoulderPos = new Vector2(base.transform.position.x + this.arms.WorldX, base.transform.position.y + this.arms.WorldY);
						// A target left of the shoulder is mirrored to the right side, which keeps
						// Atan2's result between -90 and 90 degrees. Example: shoulder x 10 and
						// target x 7 give 7 + 3 * 2 = 13. The mirrored x is stored back, so later
						// frames reuse it.
						if (this.mousePosAtAttack.x < shoulderPos.x)
						{
							this.mousePosAtAttack.x = this.mousePosAtAttack.x + (shoulderPos.x - this.mousePosAtAttack.x) * 2f;
						}
						// Angle in degrees, with 180/π converting from radians. Negative angles
						// are raised by 10 and the result is clamped to -60..75. For example, -30
						// becomes -20, and -80 becomes -70 and then -60.
						this.angle = Mathf.Atan2(this.mousePosAtAttack.y - shoulderPos.y, this.mousePosAtAttack.x - shoulderPos.x) * 180f / 3.1415927f;
						if (this.angle < 0f)
						{
							this.angle += 10f;
						}
						this.angle = Mathf.Clamp(this.angle, -60f, 75f);
						// Upward aims put larger weights on the arms; downward aims put larger
						// weights on the chest. Example: angle 40 gives arm +40, right arm +30,
						// chest1 +2.8, chest2 +3.2 and chest3 +4. The left arm counter-rotates by
						// 0.6 of the angle only when the entity is not ReallyGrounded.
						if (this.angle >= 0f)
						{
							this.currentArmRotation = this.animArmRotation + this.angle;
							this.currentRightArmRotation = this.animRightArmRotation + this.angle * 0.75f;
							this.currentLeftArmRotation = this.animLeftArmRotation - (this.entity.ReallyGrounded ? 0f : (this.angle * 0.6f));
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.07f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.08f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.1f;
						}
						else
						{
							// Example: angle -20 gives arm -12, right arm -9, left arm +8, chest1
							// -2.4, chest2 -3 and chest3 -4.
							this.currentArmRotation = this.animArmRotation + this.angle * 0.6f;
							this.currentRightArmRotation = this.animRightArmRotation + this.angle * 0.45f;
							this.currentLeftArmRotation = this.animLeftArmRotation - this.angle * 0.4f;
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.12f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.15f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.2f;
						}
						this.arms.rotation = this.currentArmRotation;
						this.rightArm.rotation = this.currentRightArmRotation;
						this.leftArm.rotation = this.currentLeftArmRotation;
						this.chest1.rotation = this.currentChest1Rotation;
						this.chest2.rotation = this.currentChest2Rotation;
						this.chest3.rotation = this.currentChest3Rotation;
						return;
					}
					// Return phase: the current values move toward the latest animated bases. The
					// arm-rotation bone is not written here, so it shows its animated rotation at
					// once.
					this.currentRightArmRotation = Mathf.Lerp(this.currentRightArmRotation, this.animRightArmRotation, t);
					this.currentLeftArmRotation = Mathf.Lerp(this.currentLeftArmRotation, this.animLeftArmRotation, t);
					this.currentChest1Rotation = Mathf.Lerp(this.currentChest1Rotation, this.animChest1Rotation, t);
					this.currentChest2Rotation = Mathf.Lerp(this.currentChest2Rotation, this.animChest2Rotation, t);
					this.currentChest3Rotation = Mathf.Lerp(this.currentChest3Rotation, this.animChest3Rotation, t);
					this.rightArm.rotation = this.currentRightArmRotation;
					this.leftArm.rotation = this.currentLeftArmRotation;
					this.chest1.rotation = this.currentChest1Rotation;
					this.chest2.rotation = this.currentChest2Rotation;
					this.chest3.rotation = this.currentChest3Rotation;
					return;
				}
				else if (this.state == AnimationState.Attack && this.hands.HandWeaponHandle == WeaponHandle.Spear)
				{
					float t2 = Time.deltaTime * 10f;
					if (this.rotationTimer <= 0.5f)
					{
						Vector2 shoulderPos = new Vector2(base.transform.position.x + this.arms.WorldX, base.transform.position.y + this.arms.WorldY);
						if (this.mousePosAtAttack.x < shoulderPos.x)
						{
							this.mousePosAtAttack.x = this.mousePosAtAttack.x + (shoulderPos.x - this.mousePosAtAttack.x) * 2f;
						}
						this.angle = Mathf.Atan2(this.mousePosAtAttack.y - shoulderPos.y, this.mousePosAtAttack.x - shoulderPos.x) * 180f / 3.1415927f;
						if (this.angle < 0f)
						{
							this.angle += 10f;
						}
						this.angle = Mathf.Clamp(this.angle, -60f, 75f);
						if (this.angle >= 0f)
						{
							// The left arm gets 1.5 times the right arm's weight. Example: angle
							// 40 gives right arm +24, left arm +36, and chest +6, +8 and +10.
							this.currentRightArmRotation = this.animRightArmRotation + this.angle * 0.6f;
							this.currentLeftArmRotation = this.animLeftArmRotation + this.angle * 0.6f * 1.5f;
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.15f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.2f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.25f;
						}
						else
						{
							// Example: angle -20 gives right arm -5, left arm -7.5, and chest -4,
							// -5 and -6.
							this.currentRightArmRotation = this.animRightArmRotation + this.angle * 0.25f;
							this.currentLeftArmRotation = this.animLeftArmRotation + this.angle * 0.25f * 1.5f;
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.2f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.25f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.3f;
						}
						this.rightArm.rotation = this.currentRightArmRotation;
						this.leftArm.rotation = this.currentLeftArmRotation;
						this.chest1.rotation = this.currentChest1Rotation;
						this.chest2.rotation = this.currentChest2Rotation;
						this.chest3.rotation = this.currentChest3Rotation;
					}
					else
					{
						this.currentRightArmRotation = Mathf.Lerp(this.currentRightArmRotation, this.animRightArmRotation, t2);
						this.currentLeftArmRotation = Mathf.Lerp(this.currentLeftArmRotation, this.animLeftArmRotation, t2);
						this.currentChest1Rotation = Mathf.Lerp(this.currentChest1Rotation, this.animChest1Rotation, t2);
						this.currentChest2Rotation = Mathf.Lerp(this.currentChest2Rotation, this.animChest2Rotation, t2);
						this.currentChest3Rotation = Mathf.Lerp(this.currentChest3Rotation, this.animChest3Rotation, t2);
						this.rightArm.rotation = this.currentRightArmRotation;
						this.leftArm.rotation = this.currentLeftArmRotation;
						this.chest1.rotation = this.currentChest1Rotation;
						this.chest2.rotation = this.currentChest2Rotation;
						this.chest3.rotation = this.currentChest3Rotation;
					}
					// The timer advances after both phases here. The mining branch, by contrast,
					// stops counting once its aim phase ends.
					this.rotationTimer += Time.deltaTime;
					return;
				}
				else if (this.hands.HoldingBow)
				{
					this.wasHoldingBow = true;
					this.rotationTimer = 0f;
					Vector2 worldCoordinates = BlockRaycast.GetWorldCoordinates();
					Vector2 shoulderPos = new Vector2(base.transform.position.x + this.arms.WorldX, base.transform.position.y + this.arms.WorldY);
					if (worldCoordinates.x < shoulderPos.x)
					{
						worldCoordinates.x = worldCoordinates.x + (shoulderPos.x - worldCoordinates.x) * 2f;
					}
					// 57.29578 is 180/π. Cursor mirroring works as in the branches above, but this
					// branch has no clamp and no +10 shift.
					this.angle = Mathf.Atan2(worldCoordinates.y - shoulderPos.y, worldCoordinates.x - shoulderPos.x) * 57.29578f;
					// Subtracts a correction that fades from 5 degrees at angle 0 to nothing at
					// 90. Mathf.Lerp clamps its factor, so any negative angle loses the full 5.
					// Example: 45 becomes 42.5, and -20 becomes -25.
					this.angle -= Mathf.Lerp(5f, 0f, this.angle / 90f);
					// With a factor this large, Mathf.Lerp clamps it to 1 at any normal frame
					// time, so the helmet value snaps to its target.
					float t3 = Time.deltaTime * 100000f;
					if (this.angle >= 0f)
					{
						// Offsets are taken from the default rotations, not the animated ones, so
						// the bow pose ignores the body animation on these bones. Example: angle
						// 40 gives arm +18, chest +4, +6 and +8, and a helmet target of -12.
						this.arms.rotation = this.defaultArmRotation + this.angle * 0.45f;
						this.chest1.rotation = this.defaultChest1Rotation + this.angle * 0.1f;
						this.chest2.rotation = this.defaultChest2Rotation + this.angle * 0.15f;
						this.chest3.rotation = this.defaultChest3Rotation + this.angle * 0.2f;
						this.currentHelmetWeightRotation = Mathf.Lerp(this.currentHelmetWeightRotation, -this.angle * 0.3f, t3);
					}
					else
					{
						this.arms.rotation = this.defaultArmRotation + this.angle * 0.25f;
						this.chest1.rotation = this.defaultChest1Rotation + this.angle * 0.2f;
						this.chest2.rotation = this.defaultChest2Rotation + this.angle * 0.25f;
						this.chest3.rotation = this.defaultChest3Rotation + this.angle * 0.3f;
						this.currentHelmetWeightRotation = Mathf.Lerp(this.currentHelmetWeightRotation, -this.angle * 0.15f, t3);
					}
					// The helmet bone keeps the rotation the animation set this frame. With += it
					// then gains animHelmetWeightRotation plus the helmet offset minus the default
					// rotation.
					this.helmetWeight.rotation += this.animHelmetWeightRotation + this.currentHelmetWeightRotation - this.defaultHelmetWeightRotation;
					return;
				}
				else if (!this.hands.BowReloaded)
				{
					float t4 = Time.deltaTime * 5f;
					if (this.rotationTimer <= 0.3f)
					{
						this.rotationTimer += Time.deltaTime;
						// angle still holds the value written by the last aim branch that ran,
						// normally the bow-holding one. Example: angle 40 gives arm +24, chest +2,
						// +6 and +8, and helmet -12.
						if (this.angle >= 0f)
						{
							this.currentArmRotation = this.animArmRotation + this.angle * 0.6f;
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.05f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.15f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.2f;
							this.currentHelmetWeightRotation = this.animHelmetWeightRotation - this.angle * 0.3f;
						}
						else
						{
							this.currentArmRotation = this.animArmRotation + this.angle * 0.25f;
							this.currentChest1Rotation = this.animChest1Rotation + this.angle * 0.2f;
							this.currentChest2Rotation = this.animChest2Rotation + this.angle * 0.25f;
							this.currentChest3Rotation = this.animChest3Rotation + this.angle * 0.3f;
							this.currentHelmetWeightRotation = this.animHelmetWeightRotation - this.angle * 0.15f;
						}
						this.arms.rotation = this.currentArmRotation;
						this.chest1.rotation = this.currentChest1Rotation;
						this.chest2.rotation = this.currentChest2Rotation;
						this.chest3.rotation = this.currentChest3Rotation;
						this.helmetWeight.rotation = this.currentHelmetWeightRotation;
					}
					else
					{
						this.currentArmRotation = Mathf.Lerp(this.currentArmRotation, this.animArmRotation, t4);
						this.currentChest1Rotation = Mathf.Lerp(this.currentChest1Rotation, this.animChest1Rotation, t4);
						this.currentChest2Rotation = Mathf.Lerp(this.currentChest2Rotation, this.animChest2Rotation, t4);
						this.currentChest3Rotation = Mathf.Lerp(this.currentChest3Rotation, this.animChest3Rotation, t4);
						this.currentHelmetWeightRotation = Mathf.Lerp(this.currentHelmetWeightRotation, this.animHelmetWeightRotation, t4);
						this.arms.rotation = this.currentArmRotation;
						this.chest1.rotation = this.currentChest1Rotation;
						this.chest2.rotation = this.currentChest2Rotation;
						this.chest3.rotation = this.currentChest3Rotation;
						this.helmetWeight.rotation = this.currentHelmetWeightRotation;
					}
				}
				else if (this.wasHoldingBow)
				{
					this.wasHoldingBow = false;
					this.currentArmRotation = 0f;
					this.currentHelmetWeightRotation = 0f;
					this.currentChest1Rotation = 0f;
					this.currentChest2Rotation = 0f;
					this.currentChest3Rotation = 0f;
					return;
				}
			};
			// Starts the plain idle loop on track 0; the next state change replaces it with the
			// variant for the current grip.
			this.skeleton.state.SetAnimation(0, "idle", true);
			yield break;
		}

		/// <summary>
		/// Handles landing during an attack. When the entity becomes grounded while the state is
		/// Attack, track 0 switches to groundAnimation, stored by the Attack case, at the same
		/// track time, so an air attack continues on the ground from the same moment. The new entry
		/// ends with a time scale of 1, not the action's animationSpeed.
		/// </summary>
		private void GroundedChanged(object sender, GroundedEventArgs args)
		{
			if (this.state != AnimationState.Attack)
			{
				return;
			}
			if (!args.Grounded)
			{
				return;
			}
			// Example: landing 0.3 s into the air attack starts the ground clip 0.3 s in.
			float trackTime = this.skeleton.state.GetCurrent(0).TrackTime;
			TrackEntry next = this.skeleton.state.SetAnimation(0, this.groundAnimation, false);
			next.TimeScale = 0f;
			next.TrackTime = trackTime;
			next.TimeScale = 1f;
		}

		/// <summary>
		/// Turns Spine animation events into effects. Footstep, Jump and Fall select sound kinds 1,
		/// 2 and 3 for the surface below. Water on and Water off start and stop the water particle
		/// and the watering sound. Any other event name does nothing.
		/// </summary>
		private void OnEvent(TrackEntry trackEntry, global::Spine.Event e)
		{
			int soundKind = 0;
			switch (e.Data.Name)
			{
			case "Footstep":
				soundKind = 1;
				break;
			case "Jump":
				soundKind = 2;
				break;
			case "Fall":
				soundKind = 3;
				break;
			case "Water on":
				this.water.Play();
				// The returned SFX is kept so that Water off or the next state change can stop it.
				this.watering = AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.watering, base.transform, false);
				break;
			case "Water off":
				this.water.Stop();
				if (this.watering)
				{
					this.watering.Stop();
				}
				this.watering = null;
				break;
			}
			if (soundKind > 0)
			{
				Vector3 position = base.transform.position;
				// Surface probe: steps down 0.25 units at a time, at most four times (0.25 to 1.0
				// below the transform), and stops at the first nonzero id. Coverage wins. The
				// block id is read only when a cell has no coverage and no building, so a building
				// cell without coverage reads as 0 and the probe continues.
				ushort surfaceId = 0;
				int probeSteps = 0;
				do
				{
					position.y -= 0.25f;
					ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(position);
					surfaceId = (ushort)Region.Instance.GetCoverage(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
					if (surfaceId <= 0 && !Region.Instance.GetBuilding(chunkBlock.chunk, chunkBlock.x, chunkBlock.y))
					{
						surfaceId = (ushort)Region.Instance.GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, false);
					}
					probeSteps++;
				}
				while (surfaceId == 0 && probeSteps <= 3);
				Item item;
				// The id is looked up in the item database. No sound plays when the id has no
				// entry, when the item is neither Coverage nor Block, or when the matching clip is
				// missing.
				if (ItemDatabase.Instance.items.TryGetValue((int)surfaceId, out item))
				{
					if (item is Coverage)
					{
						switch (soundKind)
						{
						case 1:
							// Each clip passes Unity's null check before a sound is spawned at
							// this transform.
							if ((item as Coverage).footstep)
							{
								AudioManager.Instance.SpawnAndPlay((item as Coverage).footstep, base.transform, false);
								return;
							}
							return;
						case 2:
							if ((item as Coverage).jump)
							{
								AudioManager.Instance.SpawnAndPlay((item as Coverage).jump, base.transform, false);
								return;
							}
							return;
						case 3:
							if ((item as Coverage).fall)
							{
								AudioManager.Instance.SpawnAndPlay((item as Coverage).fall, base.transform, false);
								return;
							}
							return;
						default:
							return;
						}
					}
					else if (item is Block)
					{
						switch (soundKind)
						{
						case 1:
							if ((item as Block).footstep)
							{
								AudioManager.Instance.SpawnAndPlay((item as Block).footstep, base.transform, false);
								return;
							}
							return;
						case 2:
							if ((item as Block).jump)
							{
								AudioManager.Instance.SpawnAndPlay((item as Block).jump, base.transform, false);
								return;
							}
							return;
						case 3:
							if ((item as Block).fall)
							{
								AudioManager.Instance.SpawnAndPlay((item as Block).fall, base.transform, false);
								return;
							}
							return;
						default:
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Resets every bone to the setup pose, then sets the horizontal flip from the last faced
		/// direction. Normally a negative direction flips; with invertedDirection a positive one
		/// does. Example: LastFacedDirection -1 with invertedDirection false gives FlipX true.
		/// </summary>
		public void Refresh()
		{
			this.skeleton.skeleton.SetBonesToSetupPose();
			if (this.entity.invertedDirection ? (this.entity.LastFacedDirection > 0) : (this.entity.LastFacedDirection < 0))
			{
				this.skeleton.skeleton.FlipX = true;
				return;
			}
			this.skeleton.skeleton.FlipX = false;
		}

		/// <summary>
		/// Plays a clip on track 1 over the base track, optionally hiding the main hand, and
		/// returns how long callers should treat it as running. A pending reveal coroutine from an
		/// earlier call is stopped first, so only the latest call decides when the hand reappears.
		/// Resetting rotationTimer reopens the mining and spear aim windows.
		/// </summary>
		public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f)
		{
			if (this.revealMainHandCoroutine != null)
			{
				base.StopCoroutine(this.revealMainHandCoroutine);
			}
			this.hands.HideMainHand = hideMainHand;
			this.rotationTimer = 0f;
			TrackEntry trackEntry = this.skeleton.state.SetAnimation(1, animName, loop);
			// Non-looping with no time given: the clip plays to its end plus 0.05 s, then an empty
			// animation with a 0.001 s mix clears the track and the hand is revealed. Example: a
			// 1.0 s clip gives 1.05 s, and the method returns 0.8, which is 0.25 s before the
			// clear.
			if (time < 0f && !loop)
			{
				float paddedDuration = trackEntry.animation.duration + 0.05f;
				this.skeleton.state.AddEmptyAnimation(1, 0.001f, paddedDuration);
				this.revealMainHandCoroutine = this.RevealMainHand(paddedDuration);
				base.StartCoroutine(this.revealMainHandCoroutine);
				return paddedDuration - 0.25f;
			}
			// A time of 0, or a loop with no time given, keeps playing with no clear queued and no
			// reveal scheduled. A hidden hand therefore stays hidden until another PlayAnimation
			// or RemoveAnimation, and the large return value marks the clip as open-ended.
			if (time == 0f || (loop && time < 0f))
			{
				return 100000f;
			}
			// Every other case, including loops with a positive time, is cut after exactly time
			// seconds and returns that time.
			this.skeleton.state.AddEmptyAnimation(1, 0.001f, time);
			this.revealMainHandCoroutine = this.RevealMainHand(time);
			base.StartCoroutine(this.revealMainHandCoroutine);
			return time;
		}

		/// <summary>
		/// Unhides the main hand after delay seconds. PlayAnimation keeps the enumerator so that a
		/// later call can stop it.
		/// </summary>
		public IEnumerator RevealMainHand(float delay)
		{
			yield return new WaitForSeconds(delay);
			this.hands.HideMainHand = false;
			yield break;
		}

		/// <summary>
		/// Fades track 1 out over 0.2 s and shows the main hand at once. A pending reveal coroutine
		/// keeps running, but it only sets the same flag again.
		/// </summary>
		public override void RemoveAnimation()
		{
			this.skeleton.state.SetEmptyAnimation(1, 0.2f);
			this.hands.HideMainHand = false;
		}

		/// <summary>
		/// Reports whether track 1 currently holds an entry at all, whatever animation that entry
		/// is.
		/// </summary>
		public override bool IsExecutingAnimation()
		{
			return this.skeleton.state.GetCurrent(1) != null;
		}

		/// <summary>
		/// Flashes 'hit bright' on track 5 for one run of the clip, then queues an empty animation
		/// with no mix to end the flash. A second hit restarts it.
		/// </summary>
		protected void Damaged(object sender, DamageInfoEventArgs args)
		{
			TrackEntry trackEntry = this.skeleton.state.SetAnimation(5, "hit bright", false);
			this.skeleton.state.AddEmptyAnimation(5, 0f, trackEntry.animation.duration);
		}

		/// <summary>
		/// Sets a looping animation on track 2. 'torch' also activates the flame, and any other
		/// non-empty name leaves the flame as it was. An empty or null name clears track 2 at once
		/// and deactivates the flame.
		/// </summary>
		protected void SecondaryAnim(object sender, ActionEventArgs args)
		{
			if (!string.IsNullOrEmpty(args.AnimationName))
			{
				this.skeleton.state.SetAnimation(2, args.AnimationName, true);
				if (args.AnimationName == "torch")
				{
					this.torchFlame.Activate();
					return;
				}
			}
			else
			{
				this.skeleton.state.SetEmptyAnimation(2, 0f);
				this.torchFlame.Deactivate();
			}
		}

		/// <summary>
		/// Starts a one-shot hand action. It captures the cursor as the aim point and resets
		/// rotationTimer so the mining or spear aim window restarts, plays the clip on track 1 at
		/// the given speed, and queues a clear 0.05 s after the clip's unscaled duration.
		/// </summary>
		protected void Acting(object sender, ActionEventArgs args)
		{
			this.rotationTimer = 0f;
			this.mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
			TrackEntry trackEntry = this.skeleton.state.SetAnimation(1, args.AnimationName, false);
			trackEntry.TimeScale = args.AnimationSpeed;
			this.skeleton.state.AddEmptyAnimation(1, 0.001f, trackEntry.animation.duration + 0.05f);
		}

		/// <summary>
		/// Queues a looping action on track 1 behind whatever is there now, with the same aim
		/// capture and timer reset as Acting; StopActing ends it.
		/// </summary>
		protected void StartActing(string animationName, float animationSpeed)
		{
			this.rotationTimer = 0f;
			this.mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
			this.skeleton.state.AddAnimation(1, animationName, true, 0f).TimeScale = animationSpeed;
		}

		/// <summary>
		/// Queues an empty animation with a 0.1 s mix behind the current track 1 entry, fading out
		/// the loop started by StartActing.
		/// </summary>
		protected void StopActing()
		{
			this.skeleton.state.AddEmptyAnimation(1, 0.1f, 0f);
		}

		/// <summary>
		/// Clears track 1 immediately with no fade, dropping any action or bow clip when a backstep
		/// starts.
		/// </summary>
		public void OnBackStep(object sender, EventArgs args)
		{
			this.skeleton.state.ClearTrack(1);
		}

		/// <summary>
		/// Plays the bow draw once on track 1 and queues the 'bow reloaded' loop; the negative
		/// delay lets the loop start slightly before the draw ends.
		/// </summary>
		protected void StartHoldingBow(object sender, ActionEventArgs args)
		{
			this.skeleton.state.SetAnimation(1, args.AnimationName, false);
			this.skeleton.state.AddAnimation(1, "bow reloaded", true, -0.1f);
		}

		/// <summary>
		/// The release runs as a coroutine because it changes the entry's mix value over several
		/// frames after the shot.
		/// </summary>
		protected void ReleaseBow(object sender, ActionEventArgs args)
		{
			base.StartCoroutine(this.DoReleaseBow(args.AnimationName));
		}

		/// <summary>
		/// Layers the 'swim' loop on track 3. The swimming flag stops AnimationStateChanged from
		/// restarting it on every state change.
		/// </summary>
		protected void StartSwimming()
		{
			this.swimming = true;
			this.skeleton.state.SetAnimation(3, "swim", true);
		}

		/// <summary>
		/// Fades track 3 out over 0.2 s.
		/// </summary>
		protected void StopSwimming()
		{
			this.swimming = false;
			this.skeleton.state.SetEmptyAnimation(3, 0.2f);
		}

		/// <summary>
		/// Track 4 carries the 'holding' loop while the hands report holding and is cleared at once
		/// otherwise.
		/// </summary>
		protected void UpdateHoldingAnimation(bool holding)
		{
			if (holding)
			{
				this.skeleton.state.SetAnimation(4, "holding", true);
				return;
			}
			this.skeleton.state.SetEmptyAnimation(4, 0f);
		}

		/// <summary>
		/// Plays the release clip on track 1 and queues a 0.1 s fade after its duration. After
		/// 0.333 s the entry's MixTime is set to 1 and counted down by 5 per second, one step per
		/// frame. That takes about 0.2 s, or 12 frames at 60 fps, and the value is clamped to end
		/// at exactly 0.
		/// </summary>
		private IEnumerator DoReleaseBow(string animationName)
		{
			TrackEntry bowTrackEntry = this.skeleton.state.SetAnimation(1, animationName, false);
			this.skeleton.state.AddEmptyAnimation(1, 0.1f, bowTrackEntry.animation.duration);
			yield return new WaitForSeconds(0.333f);
			bowTrackEntry.MixTime = 1f;
			while (bowTrackEntry.MixTime > 0f)
			{
				bowTrackEntry.MixTime -= Time.deltaTime * 5f;
				if (bowTrackEntry.MixTime < 0f)
				{
					bowTrackEntry.MixTime = 0f;
				}
				yield return null;
			}
			yield break;
		}

		/// <summary>
		/// A new main-hand item clears track 1 at once, so no action from the old item keeps
		/// playing.
		/// </summary>
		protected void MainHandChanged(object sender, EventArgs args)
		{
			this.skeleton.state.SetEmptyAnimation(1, 0f);
		}

		/// <summary>
		/// Re-applies the current entity state as both the previous and the new state, so the base
		/// track switches to the variant for the new grip. Because the two states are equal, Idle
		/// takes the direct SetAnimation path and Fall queues the falling loop with a 0.2 s delay.
		/// </summary>
		protected void WeaponHandleChanged(object sender, WeaponHandleEventArgs args)
		{
			this.animationEventArgs.UpdateAnimationEventArgs(this.entity.AnimationState, this.entity.AnimationState);
			this.AnimationStateChanged(this, this.animationEventArgs);
		}

		/// <summary>
		/// Maps an entity animation state to base-track clips. It first stops any watering effect,
		/// unhides the main hand when leaving Sleep or Sit, stores the state for the UpdateLocal
		/// callback and GroundedChanged, and toggles swimming. Each state then picks a clip by
		/// weapon grip; an unlisted grip or state changes nothing further. SetAnimation replaces
		/// track 0 at once, while AddAnimation with delay 0 queues behind the current entry so that
		/// landings and crouch transitions finish first.
		/// </summary>
		protected void AnimationStateChanged(object sender, AnimationEventArgs args)
		{
			if (this.watering)
			{
				this.water.Stop();
				this.watering.Stop();
				this.watering = null;
			}
			if ((args.PreviousState == AnimationState.Sleep && args.State != AnimationState.Sleep) || (args.PreviousState == AnimationState.Sit && args.State != AnimationState.Sit))
			{
				this.hands.HideMainHand = false;
			}
			this.state = args.State;
			// Swimming follows the active controller type, not the state. It is started or stopped
			// only when it changes, so the swim loop is never restarted.
			if (this.entity.ActiveController is ISwimController)
			{
				if (!this.swimming)
				{
					this.StartSwimming();
				}
			}
			else if (this.swimming)
			{
				this.StopSwimming();
			}
			AnimationState state = args.State;
			switch (state)
			{
			case AnimationState.Idle:
				// Landing from Fall plays the grip's falling end once and then loops its idle.
				if (args.PreviousState == AnimationState.Fall)
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.SetAnimation(0, "falling end", false);
						this.skeleton.state.AddAnimation(0, "idle", true, 0f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.SetAnimation(0, "falling end one handed weapon", false);
						this.skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.SetAnimation(0, "falling end two handed weapon", false);
						this.skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.SetAnimation(0, "falling end bow", false);
						this.skeleton.state.AddAnimation(0, "idle bow", true, 0f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.SetAnimation(0, "falling end spear", false);
						this.skeleton.state.AddAnimation(0, "idle spear", true, 0f);
						return;
					default:
						return;
					}
				}
				else if (args.PreviousState == AnimationState.Crouch)
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.SetAnimation(0, "crouch up", false);
						this.skeleton.state.AddAnimation(0, "idle", true, 0f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.SetAnimation(0, "crouch up one handed weapon", false);
						this.skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.SetAnimation(0, "crouch up two handed weapon", false);
						this.skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.SetAnimation(0, "crouch up bow", false);
						this.skeleton.state.AddAnimation(0, "idle bow", true, 0f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.SetAnimation(0, "crouch up spear", false);
						this.skeleton.state.AddAnimation(0, "idle spear", true, 0f);
						return;
					default:
						return;
					}
				}
				else
				{
					// After Slide or Attack the idle is queued rather than set, letting the skid
					// or attack clip finish. From any other state the idle replaces track 0 at
					// once.
					if (args.PreviousState != AnimationState.Slide && args.PreviousState != AnimationState.Attack)
					{
						switch (this.hands.HandWeaponHandle)
						{
						case WeaponHandle.BareHands:
							this.skeleton.state.SetAnimation(0, "idle", true);
							return;
						case WeaponHandle.OneHanded:
							this.skeleton.state.SetAnimation(0, "idle one handed weapon", true);
							return;
						case WeaponHandle.TwoHanded:
							this.skeleton.state.SetAnimation(0, "idle two handed weapon", true);
							return;
						case WeaponHandle.Bow:
							this.skeleton.state.SetAnimation(0, "idle bow", true);
							return;
						case WeaponHandle.Spear:
							this.skeleton.state.SetAnimation(0, "idle spear", true);
							return;
						default:
							return;
						}
					}
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.AddAnimation(0, "idle", true, 0f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.AddAnimation(0, "idle bow", true, 0f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.AddAnimation(0, "idle spear", true, 0f);
						return;
					default:
						return;
					}
				}
			case AnimationState.Walk:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "walk", true);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "walk one handed weapon", true);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "walk two handed weapon", true);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "walk bow", true);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "walk spear", true);
					return;
				default:
					return;
				}
			// Only the bow grip has its own backward clips. The other grips share 'walk back', and
			// BackRun below does the same with 'run back'.
			case AnimationState.BackWalk:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "walk back", true);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "walk back", true);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "walk back", true);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "walk back bow", true);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "walk back", true);
					return;
				default:
					return;
				}
			case AnimationState.Sprint:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "run fast", true);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "run fast one handed weapon", true);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "run fast two handed weapon", true);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "run fast bow", true);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "run fast spear", true);
					return;
				default:
					return;
				}
			// Run clips play at 1.25 times speed; Sprint uses separate clips at normal speed.
			case AnimationState.Run:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "run", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "run one handed weapon", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "run two handed weapon", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "run bow", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "run spear", true).TimeScale = 1.25f;
					return;
				default:
					return;
				}
			case AnimationState.BackRun:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "run back bow", true).TimeScale = 1.25f;
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
					return;
				default:
					return;
				}
			// The skid clip plays once; a following change to Idle then queues the idle loop
			// behind it.
			case AnimationState.Slide:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "skid", false);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "skid one handed weapon", false);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "skid two handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "skid bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "skid spear", false);
					return;
				default:
					return;
				}
			case AnimationState.Jump:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "jump", false);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "jump one handed weapon", false);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "jump two handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "jump bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "jump spear", false);
					return;
				default:
					return;
				}
			// After Jump the airborne clip is queued so the take-off finishes; from any other
			// state it replaces track 0 at once.
			case AnimationState.Airborne:
				if (args.PreviousState == AnimationState.Jump)
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.AddAnimation(0, "airborne", false, 0f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.AddAnimation(0, "airborne one handed weapon", false, 0f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.AddAnimation(0, "airborne two handed weapon", false, 0f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.AddAnimation(0, "airborne bow", false, 0f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.AddAnimation(0, "airborne spear", false, 0f);
						return;
					default:
						return;
					}
				}
				else
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.SetAnimation(0, "airborne", false);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.SetAnimation(0, "airborne one handed weapon", false);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.SetAnimation(0, "airborne two handed weapon", false);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.SetAnimation(0, "airborne bow", false);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.SetAnimation(0, "airborne spear", false);
						return;
					default:
						return;
					}
				}
			// Coming from Airborne, the falling start plays once before the falling loop. From any
			// other state the falling loop is queued with a 0.2 s delay.
			case AnimationState.Fall:
				if (args.PreviousState == AnimationState.Airborne)
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.AddAnimation(0, "falling start", false, 0f);
						this.skeleton.state.AddAnimation(0, "falling", true, 0f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.AddAnimation(0, "falling start one handed weapon", false, 0f);
						this.skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.AddAnimation(0, "falling start two handed weapon", false, 0f);
						this.skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.AddAnimation(0, "falling start bow", false, 0f);
						this.skeleton.state.AddAnimation(0, "falling bow", true, 0f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.AddAnimation(0, "falling start spear", false, 0f);
						this.skeleton.state.AddAnimation(0, "falling spear", true, 0f);
						return;
					default:
						return;
					}
				}
				else
				{
					switch (this.hands.HandWeaponHandle)
					{
					case WeaponHandle.BareHands:
						this.skeleton.state.AddAnimation(0, "falling", true, 0.2f);
						return;
					case WeaponHandle.OneHanded:
						this.skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0.2f);
						return;
					case WeaponHandle.TwoHanded:
						this.skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0.2f);
						return;
					case WeaponHandle.Bow:
						this.skeleton.state.AddAnimation(0, "falling bow", true, 0.2f);
						return;
					case WeaponHandle.Spear:
						this.skeleton.state.AddAnimation(0, "falling spear", true, 0.2f);
						return;
					default:
						return;
					}
				}
			case AnimationState.Crouch:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "crouch down", false);
					this.skeleton.state.AddAnimation(0, "crouch", true, 0f);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "crouch down one handed weapon", false);
					this.skeleton.state.AddAnimation(0, "crouch one handed weapon", true, 0f);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "crouch down two handed weapon", false);
					this.skeleton.state.AddAnimation(0, "crouch two handed weapon", true, 0f);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "crouch down bow", false);
					this.skeleton.state.AddAnimation(0, "crouch bow", true, 0f);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "crouch down spear", false);
					this.skeleton.state.AddAnimation(0, "crouch spear", true, 0f);
					return;
				default:
					return;
				}
			// Records the aim point: the cursor for a player, or the mob's current target position
			// when a BaseMobAI was found. rotationTimer restarts so the spear aim window reopens.
			// The ground clip name is kept for GroundedChanged. The air clip is used only when the
			// entity is not grounded and one is defined, and both clips run at the action's
			// animationSpeed.
			case AnimationState.Attack:
				if (this.mobAI == null)
				{
					this.mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
				}
				else
				{
					this.mousePosAtAttack = this.mobAI.Target.TargetablePosition;
				}
				this.rotationTimer = 0f;
				if (this.hands)
				{
					this.groundAnimation = this.hands.CurrentActionInfo.animationName;
					if (this.entity.Grounded || string.IsNullOrEmpty(this.hands.CurrentActionInfo.airAnimationName))
					{
						this.skeleton.state.SetAnimation(0, this.groundAnimation, false).TimeScale = this.hands.CurrentActionInfo.animationSpeed;
						return;
					}
					this.skeleton.state.SetAnimation(0, this.hands.CurrentActionInfo.airAnimationName, false).TimeScale = this.hands.CurrentActionInfo.animationSpeed;
					return;
				}
				return;
			// Hurt, Knockback, KnockbackEnd and Death give one- and two-handed grips the same
			// one-handed clips.
			case AnimationState.Hurt:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "hit", false);
					return;
				case WeaponHandle.OneHanded:
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "hit one handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "hit bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "hit spear", false);
					return;
				default:
					return;
				}
			// Knockback plays its intro and then a one-shot knock back clip; KnockbackEnd follows
			// later with knock back end and stand up.
			case AnimationState.Knockback:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "knock back intro", false);
					this.skeleton.state.AddAnimation(0, "knock back", false, 0f);
					return;
				case WeaponHandle.OneHanded:
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "knock back intro one handed weapon", false);
					this.skeleton.state.AddAnimation(0, "knock back one handed weapon", false, 0f);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "knock back intro bow", false);
					this.skeleton.state.AddAnimation(0, "knock back bow", false, 0f);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "knock back intro spear", false);
					this.skeleton.state.AddAnimation(0, "knock back spear", false, 0f);
					return;
				default:
					return;
				}
			case AnimationState.KnockbackEnd:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "knock back end", false);
					this.skeleton.state.AddAnimation(0, "stand up", false, 0f);
					return;
				case WeaponHandle.OneHanded:
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
					this.skeleton.state.AddAnimation(0, "stand up one handed weapon", false, 0f);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "knock back end bow", false);
					this.skeleton.state.AddAnimation(0, "stand up bow", false, 0f);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "knock back end spear", false);
					this.skeleton.state.AddAnimation(0, "stand up spear", false, 0f);
					return;
				default:
					return;
				}
			// Death clears track 2 and plays knock back end once, with no stand up queued.
			case AnimationState.Death:
				this.skeleton.state.SetEmptyAnimation(2, 0f);
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "knock back end", false);
					return;
				case WeaponHandle.OneHanded:
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "knock back end bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "knock back end spear", false);
					return;
				default:
					return;
				}
			// The backstep clip loops until the BackStepEnd state replaces it.
			case AnimationState.Backstep:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "backstep", true);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "backstep one handed weapon", true);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "backstep two handed weapon", true);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "backstep bow", true);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "backstep spear", true);
					return;
				default:
					return;
				}
			case AnimationState.BackStepEnd:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "backstep end", false);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "backstep end one handed weapon", false);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "backstep end two handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "backstep end bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "backstep end spear", false);
					return;
				default:
					return;
				}
			// These states use one clip for every grip and ignore the weapon handle.
			case AnimationState.Watering:
				this.skeleton.state.SetAnimation(0, "watering", false);
				return;
			case AnimationState.HarvestUp:
				this.skeleton.state.SetAnimation(0, "harvest", true);
				return;
			case AnimationState.HarvestDown:
				this.skeleton.state.SetAnimation(0, "harvest down", true);
				return;
			case AnimationState.ShortFallImpact:
				this.skeleton.state.SetAnimation(0, "falling end short impact", false);
				return;
			case AnimationState.LongFallImpact:
				this.skeleton.state.SetAnimation(0, "falling end large impact", false);
				return;
			// Entering Sleep hides the main hand; the check at the top of this method unhides it
			// once Sleep ends, as it does for Sit.
			case AnimationState.Sleep:
				if (args.PreviousState != AnimationState.Sleep)
				{
					this.hands.HideMainHand = true;
				}
				this.skeleton.state.SetAnimation(0, "sleeping", false);
				return;
			case AnimationState.Sit:
				switch (this.hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					this.skeleton.state.SetAnimation(0, "sit", false);
					return;
				case WeaponHandle.OneHanded:
					this.skeleton.state.SetAnimation(0, "sit one handed weapon", false);
					return;
				case WeaponHandle.TwoHanded:
					this.skeleton.state.SetAnimation(0, "sit two handed weapon", false);
					return;
				case WeaponHandle.Bow:
					this.skeleton.state.SetAnimation(0, "sit bow", false);
					return;
				case WeaponHandle.Spear:
					this.skeleton.state.SetAnimation(0, "sit spear", false);
					return;
				default:
					return;
				}
			default:
				return;
			}
		}

		/// <summary>
		/// Source of grip, action, bow and holding events; every grip-dependent choice reads
		/// HandWeaponHandle from it.
		/// </summary>
		public Hands hands;

		/// <summary>
		/// Optional; when set, its BackStep event clears track 1.
		/// </summary>
		public BackStepController backstep;

		/// <summary>
		/// Particle effect started and stopped by the Water on and Water off animation events.
		/// </summary>
		public Particle water;

		/// <summary>
		/// Activated by the 'torch' secondary animation and deactivated when track 2 is cleared
		/// through SecondaryAnim.
		/// </summary>
		public ObjectParticleActivator torchFlame;

		/// <summary>
		/// Bones found by name in Start and rotated by the UpdateLocal callback. The world position
		/// of 'arm rotation' gives the shoulder point for aiming.
		/// </summary>
		private global::Spine.Bone arms;

		private global::Spine.Bone leftArm;

		private global::Spine.Bone rightArm;

		private global::Spine.Bone chest1;

		private global::Spine.Bone chest2;

		private global::Spine.Bone chest3;

		private global::Spine.Bone helmetWeight;

		/// <summary>
		/// Rotations captured once in Start; they serve as bases while airborne and for bow aiming.
		/// </summary>
		private float defaultArmRotation;

		private float defaultChest1Rotation;

		private float defaultChest2Rotation;

		private float defaultChest3Rotation;

		private float defaultHelmetWeightRotation;

		/// <summary>
		/// Bases refreshed at the start of each UpdateLocal call: the animated rotations, or the
		/// defaults during Airborne, Jump and Fall.
		/// </summary>
		private float animArmRotation;

		private float animRightArmRotation;

		private float animLeftArmRotation;

		private float animChest1Rotation;

		private float animChest2Rotation;

		private float animChest3Rotation;

		private float animHelmetWeightRotation;

		/// <summary>
		/// Last rotations written by the aim branches. They persist across frames so the return
		/// phases can lerp from them, and they are zeroed after the bow is put away.
		/// </summary>
		private float currentArmRotation;

		private float currentRightArmRotation;

		private float currentLeftArmRotation;

		private float currentChest1Rotation;

		private float currentChest2Rotation;

		private float currentChest3Rotation;

		private float currentHelmetWeightRotation;

		/// <summary>
		/// Seconds since the last aim reset, compared against 0.26 for mining, 0.5 for spear and
		/// 0.3 for bow recoil. Actions, PlayAnimation, the Attack state and every bow-holding frame
		/// set it to 0.
		/// </summary>
		private float rotationTimer;

		/// <summary>
		/// Sound started by the Water on event; null when none is playing.
		/// </summary>
		private SFX watering;

		/// <summary>
		/// Aim angle in degrees from the latest aim branch; the bow recoil branch reuses it after
		/// the bow is no longer held.
		/// </summary>
		private float angle;

		/// <summary>
		/// Set on each frame the bow is held and cleared by the one-frame reset branch of the
		/// UpdateLocal callback.
		/// </summary>
		private bool wasHoldingBow;

		/// <summary>
		/// World point captured when an action or attack starts. The mining and spear branches may
		/// mirror its x across the shoulder and store the result back.
		/// </summary>
		private Vector2 mousePosAtAttack;

		/// <summary>
		/// Reused by WeaponHandleChanged to replay the current state.
		/// </summary>
		private AnimationEventArgs animationEventArgs;

		/// <summary>
		/// Found in a parent during Start; when present, attacks aim at its target instead of the
		/// cursor.
		/// </summary>
		private BaseMobAI mobAI;

		/// <summary>
		/// Ground clip name of the current attack, used by GroundedChanged on landing.
		/// </summary>
		private string groundAnimation;

		/// <summary>
		/// Whether the swim loop is on track 3, so it is started and stopped only on changes.
		/// </summary>
		private bool swimming;

		/// <summary>
		/// Latest state from AnimationStateChanged; the UpdateLocal callback and GroundedChanged
		/// branch on it.
		/// </summary>
		private AnimationState state;

		/// <summary>
		/// Pending RevealMainHand enumerator from the last PlayAnimation, stopped when another call
		/// starts.
		/// </summary>
		private IEnumerator revealMainHandCoroutine;
	}
}
