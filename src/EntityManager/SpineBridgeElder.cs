/*
 * Drives a Spine skeleton for an elder character by mapping game events onto layered animation
 * tracks. Track 0 carries locomotion and attack bodies, track 1 one-shot actions and bow draws,
 * track 2 the looping secondary (torch) animation, track 3 swimming, and track 4 hit flashes.
 * Start subscribes to entity, hands and backstep events and caches bones with their starting
 * rotations. It then hooks a per-frame UpdateLocal callback that bends arm, chest and helmet bones
 * toward an aim point while mining, spear attacking or aiming a bow, and eases them back
 * afterwards. The handlers and that callback share state, rotationTimer, angle and
 * mousePosAtAttack.
 */
using System;
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace EntityManager
{
	public class SpineBridgeElder : SpineBridge, IVisibleRefresh
	{
		/// <summary>
		/// Source of weapon, action, bow and secondary-animation events, and of the Mining,
		/// HoldingBow and BowReloaded flags that the per-frame callback branches on.
		/// </summary>
		public Hands hands;

		/// <summary>
		/// Optional; Start subscribes to it only when it is assigned.
		/// </summary>
		public BackStepController backstep;

		public Particle water;

		public ObjectParticleActivator torchFlame;

		/// <summary>
		/// Bones looked up by name in Start; they stay unset until the first frame has passed.
		/// </summary>
		private Bone arms;

		private Bone leftArm;

		private Bone rightArm;

		private Bone chest1;

		private Bone chest2;

		private Bone chest3;

		private Bone helmetWeight;

		/// <summary>
		/// Bone rotations read once in Start; the callback uses them as the baseline while airborne
		/// and as the reference for additive bow offsets.
		/// </summary>
		private float defaultArmRotation;

		private float defaultChest1Rotation;

		private float defaultChest2Rotation;

		private float defaultChest3Rotation;

		private float defaultHelmetWeightRotation;

		/// <summary>
		/// Rotations the animation produced this frame, or the start defaults while Airborne, Jump
		/// or Fall, so aim offsets are added to a known pose.
		/// </summary>
		private float animArmRotation;

		private float animRightArmRotation;

		private float animLeftArmRotation;

		private float animChest1Rotation;

		private float animChest2Rotation;

		private float animChest3Rotation;

		private float animHelmetWeightRotation;

		/// <summary>
		/// Rotations written back to the bones; they persist between frames so Mathf.Lerp can ease
		/// from them toward a target.
		/// </summary>
		private float currentArmRotation;

		private float currentRightArmRotation;

		private float currentLeftArmRotation;

		private float currentChest1Rotation;

		private float currentChest2Rotation;

		private float currentChest3Rotation;

		private float currentHelmetWeightRotation;

		/// <summary>
		/// Seconds since the current aim window began; reset by PlayAnimation, Acting, an Attack
		/// state and every bow-holding frame, then compared to 0.26, 0.5 or 0.3 depending on the
		/// branch.
		/// </summary>
		private float rotationTimer;

		/// <summary>
		/// Handle of the looping watering sound, or null when none is playing.
		/// </summary>
		private SFX watering;

		/// <summary>
		/// Last aim angle in degrees; kept between frames so the post-release bow branch keeps the
		/// pose of the last aimed frame.
		/// </summary>
		private float angle;

		private bool wasHoldingBow;

		/// <summary>
		/// World-space aim point captured when an attack or action starts; the callback may mirror
		/// its x in place.
		/// </summary>
		private Vector2 mousePosAtAttack;

		private AnimationEventArgs animationEventArgs;

		/// <summary>
		/// Null when the parent has no BaseMobAI, in which case attacks aim at the mouse rather
		/// than a mob target.
		/// </summary>
		private BaseMobAI mobAI;

		/// <summary>
		/// Ground version of the current attack, used by GroundedChanged to swap an air attack over
		/// on landing.
		/// </summary>
		private string groundAnimation;

		/// <summary>
		/// Guards StartSwimming and StopSwimming so track 3 is set only when the swim state
		/// actually changes.
		/// </summary>
		private bool swimming;

		private AnimationState state;

		/// <summary>
		/// Pending RevealMainHand coroutine; PlayAnimation stops it before starting a new one so an
		/// older timer cannot unhide the hand early.
		/// </summary>
		private IEnumerator revealMainHandCoroutine;

		private IEnumerator Start()
		{
			// Subscriptions and bone lookups below run one frame after the component starts.
			yield return null;
			mobAI = GetComponentInParent<BaseMobAI>();
			entity.ChangeAnimationState += AnimationStateChanged;
			entity.Damaged += Damaged;
			entity.Death += Damaged;
			entity.GroundedChange += GroundedChanged;
			entity.RegisterVisibleRefresh(this);
			hands.WeaponHandleChanged += WeaponHandleChanged;
			hands.Acting += Acting;
			hands.StartHoldingBow += StartHoldingBow;
			hands.ReleaseBow += ReleaseBow;
			hands.SecondaryAnimChanged += SecondaryAnim;
			hands.MainHandChanged += MainHandChanged;
			if ((bool)backstep)
			{
				backstep.BackStep += OnBackStep;
			}
			base.skeleton.state.Event += OnEvent;
			// Applies the hands' current secondary animation once so the track 2 state and torch
			// flame match from the start.
			SecondaryAnim(this, new ActionEventArgs(hands.SecondaryAnim, 1f));
			animationEventArgs = new AnimationEventArgs(AnimationState.Idle, AnimationState.Idle);
			arms = base.skeleton.skeleton.FindBone("arm rotation");
			rightArm = base.skeleton.skeleton.FindBone("right arm");
			leftArm = base.skeleton.skeleton.FindBone("left arm");
			chest1 = base.skeleton.skeleton.FindBone("chest1");
			chest2 = base.skeleton.skeleton.FindBone("chest2");
			chest3 = base.skeleton.skeleton.FindBone("chest3");
			helmetWeight = base.skeleton.skeleton.FindBone("helmet weight");
			defaultArmRotation = arms.rotation;
			defaultChest1Rotation = chest1.rotation;
			defaultChest2Rotation = chest2.rotation;
			defaultChest3Rotation = chest3.rotation;
			defaultHelmetWeightRotation = helmetWeight.rotation;
			// Runs on each skeleton update after the animation has posed the bones. It reads that
			// pose, then overrides bone rotations for the active aiming mode; the branches are
			// checked in order, so mining wins over spear and spear over bow.
			base.skeleton.UpdateLocal += delegate
			{
				if (state == AnimationState.Airborne || state == AnimationState.Jump || state == AnimationState.Fall)
				{
					animArmRotation = defaultArmRotation;
					animRightArmRotation = defaultArmRotation;
					animLeftArmRotation = defaultArmRotation;
					animChest1Rotation = defaultChest1Rotation;
					animChest2Rotation = defaultChest2Rotation;
					animChest3Rotation = defaultChest3Rotation;
					animHelmetWeightRotation = defaultHelmetWeightRotation;
				}
				else
				{
					animArmRotation = arms.rotation;
					animRightArmRotation = rightArm.rotation;
					animLeftArmRotation = leftArm.rotation;
					animChest1Rotation = chest1.rotation;
					animChest2Rotation = chest2.rotation;
					animChest3Rotation = chest3.rotation;
					animHelmetWeightRotation = helmetWeight.rotation;
				}
				// Mining: for the first 0.26 s the bones aim at mousePosAtAttack, then they ease
				// back toward the animated pose. The blend factor is deltaTime*13, about 0.22 per
				// frame at 60 fps.
				if (hands.Mining)
				{
					float blend = Time.deltaTime * 13f;
					if (rotationTimer > 0.26f)
					{
						currentRightArmRotation = Mathf.Lerp(currentRightArmRotation, animRightArmRotation, blend);
						currentLeftArmRotation = Mathf.Lerp(currentLeftArmRotation, animLeftArmRotation, blend);
						currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, animChest1Rotation, blend);
						currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, animChest2Rotation, blend);
						currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, animChest3Rotation, blend);
						rightArm.rotation = currentRightArmRotation;
						leftArm.rotation = currentLeftArmRotation;
						chest1.rotation = currentChest1Rotation;
						chest2.rotation = currentChest2Rotation;
						chest3.rotation = currentChest3Rotation;
					}
					else
					{
						rotationTimer += Time.deltaTime;
						// Shoulder in world space: the transform position plus the "arm rotation"
						// bone's world offset.
						Vector2 shoulderPos = new Vector2(base.transform.position.x + arms.WorldX, base.transform.position.y + arms.WorldY);
						// Mirrors a target left of the shoulder to the right so the angle stays
						// between -90 and 90; skeleton flipping handles facing. Shoulder x 5,
						// target x 2 becomes 2 + 3*2 = 8.
						if (mousePosAtAttack.x < shoulderPos.x)
						{
							mousePosAtAttack.x += (shoulderPos.x - mousePosAtAttack.x) * 2f;
						}
						angle = Mathf.Atan2(mousePosAtAttack.y - shoulderPos.y, mousePosAtAttack.x - shoulderPos.x) * 180f / (float)Math.PI;
						// Negative angles are nudged up by 10 before clamping; -30 becomes -20 and
						// -5 becomes 5.
						if (angle < 0f)
						{
							angle += 10f;
						}
						angle = Mathf.Clamp(angle, -60f, 75f);
						if (angle >= 0f)
						{
							currentArmRotation = animArmRotation + angle;
							currentRightArmRotation = animRightArmRotation + angle * 0.75f;
							// The left arm counter-rotates only while the entity is not
							// ReallyGrounded.
							currentLeftArmRotation = animLeftArmRotation - ((!entity.ReallyGrounded) ? (angle * 0.6f) : 0f);
							currentChest1Rotation = animChest1Rotation + angle * 0.07f;
							currentChest2Rotation = animChest2Rotation + angle * 0.08f;
							currentChest3Rotation = animChest3Rotation + angle * 0.1f;
						}
						else
						{
							currentArmRotation = animArmRotation + angle * 0.6f;
							currentRightArmRotation = animRightArmRotation + angle * 0.45f;
							currentLeftArmRotation = animLeftArmRotation - angle * 0.4f;
							currentChest1Rotation = animChest1Rotation + angle * 0.12f;
							currentChest2Rotation = animChest2Rotation + angle * 0.15f;
							currentChest3Rotation = animChest3Rotation + angle * 0.2f;
						}
						arms.rotation = currentArmRotation;
						rightArm.rotation = currentRightArmRotation;
						leftArm.rotation = currentLeftArmRotation;
						chest1.rotation = currentChest1Rotation;
						chest2.rotation = currentChest2Rotation;
						chest3.rotation = currentChest3Rotation;
					}
				}
				else if (state == AnimationState.Attack && hands.HandWeaponHandle == WeaponHandle.Spear)
				{
					float blend = Time.deltaTime * 10f;
					if (rotationTimer > 0.5f)
					{
						currentRightArmRotation = Mathf.Lerp(currentRightArmRotation, animRightArmRotation, blend);
						currentLeftArmRotation = Mathf.Lerp(currentLeftArmRotation, animLeftArmRotation, blend);
						currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, animChest1Rotation, blend);
						currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, animChest2Rotation, blend);
						currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, animChest3Rotation, blend);
						rightArm.rotation = currentRightArmRotation;
						leftArm.rotation = currentLeftArmRotation;
						chest1.rotation = currentChest1Rotation;
						chest2.rotation = currentChest2Rotation;
						chest3.rotation = currentChest3Rotation;
					}
					else
					{
						Vector2 shoulderPos = new Vector2(base.transform.position.x + arms.WorldX, base.transform.position.y + arms.WorldY);
						if (mousePosAtAttack.x < shoulderPos.x)
						{
							mousePosAtAttack.x += (shoulderPos.x - mousePosAtAttack.x) * 2f;
						}
						angle = Mathf.Atan2(mousePosAtAttack.y - shoulderPos.y, mousePosAtAttack.x - shoulderPos.x) * 180f / (float)Math.PI;
						if (angle < 0f)
						{
							angle += 10f;
						}
						angle = Mathf.Clamp(angle, -60f, 75f);
						if (angle >= 0f)
						{
							currentRightArmRotation = animRightArmRotation + angle * 0.6f;
							// The left arm turns 1.5 times as far as the right; at angle 40 that
							// is 40*0.9 = 36 degrees against 24.
							currentLeftArmRotation = animLeftArmRotation + angle * 0.6f * 1.5f;
							currentChest1Rotation = animChest1Rotation + angle * 0.15f;
							currentChest2Rotation = animChest2Rotation + angle * 0.2f;
							currentChest3Rotation = animChest3Rotation + angle * 0.25f;
						}
						else
						{
							currentRightArmRotation = animRightArmRotation + angle * 0.25f;
							currentLeftArmRotation = animLeftArmRotation + angle * 0.25f * 1.5f;
							currentChest1Rotation = animChest1Rotation + angle * 0.2f;
							currentChest2Rotation = animChest2Rotation + angle * 0.25f;
							currentChest3Rotation = animChest3Rotation + angle * 0.3f;
						}
						rightArm.rotation = currentRightArmRotation;
						leftArm.rotation = currentLeftArmRotation;
						chest1.rotation = currentChest1Rotation;
						chest2.rotation = currentChest2Rotation;
						chest3.rotation = currentChest3Rotation;
					}
					rotationTimer += Time.deltaTime;
				}
				else if (hands.HoldingBow)
				{
					// Bow aiming: marks the bow as held and pins the timer at 0, so the
					// post-release branch starts a fresh 0.3 s hold. It follows the live mouse
					// each frame and does not clamp the angle.
					wasHoldingBow = true;
					rotationTimer = 0f;
					Vector2 worldCoordinates = BlockRaycast.GetWorldCoordinates();
					Vector2 shoulderPos = new Vector2(base.transform.position.x + arms.WorldX, base.transform.position.y + arms.WorldY);
					if (worldCoordinates.x < shoulderPos.x)
					{
						worldCoordinates.x += (shoulderPos.x - worldCoordinates.x) * 2f;
					}
					// 57.29578 converts radians to degrees; the angle is then lowered by 5.
					angle = Mathf.Atan2(worldCoordinates.y - shoulderPos.y, worldCoordinates.x - shoulderPos.x) * 57.29578f;
					angle -= 5f;
					float blend = Time.deltaTime * 10f;
					if (angle >= 0f)
					{
						currentArmRotation = Mathf.Lerp(currentArmRotation, animArmRotation + angle * 0.45f, blend);
						currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, angle * 0.1f, blend);
						currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, angle * 0.15f, blend);
						currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, angle * 0.2f, blend);
						currentHelmetWeightRotation = Mathf.Lerp(currentHelmetWeightRotation, (0f - angle) * 0.3f, blend);
					}
					else
					{
						currentArmRotation = Mathf.Lerp(currentArmRotation, animArmRotation + angle * 0.25f, blend);
						currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, angle * 0.2f, blend);
						currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, angle * 0.25f, blend);
						currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, angle * 0.3f, blend);
						currentHelmetWeightRotation = Mathf.Lerp(currentHelmetWeightRotation, (0f - angle) * 0.15f, blend);
					}
					arms.rotation = currentArmRotation;
					// Chest and helmet offsets are added on top of the posed rotation rather than
					// replacing it, unlike the arm bone.
					chest1.rotation += animChest1Rotation + currentChest1Rotation - defaultChest1Rotation;
					chest2.rotation += animChest2Rotation + currentChest2Rotation - defaultChest2Rotation;
					chest3.rotation += animChest3Rotation + currentChest3Rotation - defaultChest3Rotation;
					helmetWeight.rotation += animHelmetWeightRotation + currentHelmetWeightRotation - defaultHelmetWeightRotation;
				}
				else if (!hands.BowReloaded)
				{
					float blend = Time.deltaTime * 5f;
					if (rotationTimer > 0.3f)
					{
						currentArmRotation = Mathf.Lerp(currentArmRotation, animArmRotation, blend);
						currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, animChest1Rotation, blend);
						currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, animChest2Rotation, blend);
						currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, animChest3Rotation, blend);
						currentHelmetWeightRotation = Mathf.Lerp(currentHelmetWeightRotation, animHelmetWeightRotation, blend);
						arms.rotation = currentArmRotation;
						chest1.rotation = currentChest1Rotation;
						chest2.rotation = currentChest2Rotation;
						chest3.rotation = currentChest3Rotation;
						helmetWeight.rotation = currentHelmetWeightRotation;
						return;
					}
					rotationTimer += Time.deltaTime;
					if (angle >= 0f)
					{
						currentArmRotation = animArmRotation + angle * 0.6f;
						currentChest1Rotation = animChest1Rotation + angle * 0.05f;
						currentChest2Rotation = animChest2Rotation + angle * 0.15f;
						currentChest3Rotation = animChest3Rotation + angle * 0.2f;
						currentHelmetWeightRotation = animHelmetWeightRotation - angle * 0.3f;
					}
					else
					{
						currentArmRotation = animArmRotation + angle * 0.25f;
						currentChest1Rotation = animChest1Rotation + angle * 0.2f;
						currentChest2Rotation = animChest2Rotation + angle * 0.25f;
						currentChest3Rotation = animChest3Rotation + angle * 0.3f;
						currentHelmetWeightRotation = animHelmetWeightRotation - angle * 0.15f;
					}
					arms.rotation = currentArmRotation;
					chest1.rotation = currentChest1Rotation;
					chest2.rotation = currentChest2Rotation;
					chest3.rotation = currentChest3Rotation;
					helmetWeight.rotation = currentHelmetWeightRotation;
				}
				else if (wasHoldingBow)
				{
					wasHoldingBow = false;
					currentArmRotation = 0f;
					currentHelmetWeightRotation = 0f;
					currentChest1Rotation = 0f;
					currentChest2Rotation = 0f;
					currentChest3Rotation = 0f;
				}
			};
			// Starts the plain idle loop on track 0.
			base.skeleton.state.SetAnimation(0, "idle elder", true);
		}

		/// <summary>
		/// Landing during an attack switches track 0 to the ground version of the attack at the
		/// same track time, so the swing continues from the same point.
		/// </summary>
		private void GroundedChanged(object sender, GroundedEventArgs args)
		{
			if (state == AnimationState.Attack && args.Grounded)
			{
				float trackTime = base.skeleton.state.GetCurrent(0).TrackTime;
				TrackEntry next = base.skeleton.state.SetAnimation(0, groundAnimation, false);
				next.TimeScale = 0f;
				next.TrackTime = trackTime;
				next.TimeScale = 1f;
			}
		}

		/// <summary>
		/// Handles Spine timeline events. Footstep, Jump and Fall pick a sound kind, and the two
		/// water events start or stop the particle and looping sound.
		/// </summary>
		private void OnEvent(TrackEntry trackEntry, Spine.Event e)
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
				water.Play();
				watering = AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.watering, base.transform);
				break;
			case "Water off":
				water.Stop();
				if ((bool)watering)
				{
					watering.Stop();
				}
				watering = null;
				break;
			}
			if (soundKind <= 0)
			{
				return;
			}
			Vector3 position = base.transform.position;
			ushort surfaceId = 0;
			int probeSteps = 0;
			// Probes the cell 0.25 below the transform and, if it finds nothing, once more 0.25
			// lower, so there are at most two probes. Coverage on a cell takes precedence over its
			// block id.
			do
			{
				position.y -= 0.25f;
				ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(position);
				surfaceId = (ushort)(int)Region.Instance.GetCoverage(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
				if (surfaceId <= 0)
				{
					surfaceId = (ushort)(int)Region.Instance.GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
				}
				probeSteps++;
			}
			while (surfaceId == 0 && probeSteps <= 1);
			// Ids missing from the item database, and items that are neither Coverage nor Block,
			// play no sound.
			if (!ItemDatabase.Instance.items.TryGetValue(surfaceId, out var item))
			{
				return;
			}
			// A Coverage or Block item can leave a sound slot empty, and then that sound is
			// skipped.
			if (item is Coverage)
			{
				switch (soundKind)
				{
				case 1:
					if ((bool)(item as Coverage).footstep)
					{
						AudioManager.Instance.SpawnAndPlay((item as Coverage).footstep, base.transform);
					}
					break;
				case 2:
					if ((bool)(item as Coverage).jump)
					{
						AudioManager.Instance.SpawnAndPlay((item as Coverage).jump, base.transform);
					}
					break;
				case 3:
					if ((bool)(item as Coverage).fall)
					{
						AudioManager.Instance.SpawnAndPlay((item as Coverage).fall, base.transform);
					}
					break;
				}
			}
			else
			{
				if (!(item is Block))
				{
					return;
				}
				switch (soundKind)
				{
				case 1:
					if ((bool)(item as Block).footstep)
					{
						AudioManager.Instance.SpawnAndPlay((item as Block).footstep, base.transform);
					}
					break;
				case 2:
					if ((bool)(item as Block).jump)
					{
						AudioManager.Instance.SpawnAndPlay((item as Block).jump, base.transform);
					}
					break;
				case 3:
					if ((bool)(item as Block).fall)
					{
						AudioManager.Instance.SpawnAndPlay((item as Block).fall, base.transform);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Resets bones to the setup pose and sets facing. With invertedDirection false, a
		/// LastFacedDirection below zero flips X; invertedDirection swaps which sign flips.
		/// </summary>
		public void Refresh()
		{
			base.skeleton.skeleton.SetBonesToSetupPose();
			if ((entity.invertedDirection ? (entity.LastFacedDirection > 0) : (entity.LastFacedDirection < 0)))
			{
				base.skeleton.skeleton.FlipX = true;
			}
			else
			{
				base.skeleton.skeleton.FlipX = false;
			}
		}

		/// <summary>
		/// Plays a one-shot or looping animation on track 1 and returns how long the caller should
		/// treat it as busy. With the default negative time and no loop, the length is duration +
		/// 0.05. For a 1.0 s clip an empty animation is queued at 1.05 s, the hand is revealed
		/// after 1.05 s, and 0.8 is returned.
		/// </summary>
		public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f)
		{
			if (revealMainHandCoroutine != null)
			{
				StopCoroutine(revealMainHandCoroutine);
			}
			hands.HideMainHand = hideMainHand;
			rotationTimer = 0f;
			TrackEntry trackEntry = base.skeleton.state.SetAnimation(1, animName, loop);
			if (time < 0f && !loop)
			{
				float paddedDuration = trackEntry.animation.duration + 0.05f;
				base.skeleton.state.AddEmptyAnimation(1, 0.001f, paddedDuration);
				revealMainHandCoroutine = RevealMainHand(paddedDuration);
				StartCoroutine(revealMainHandCoroutine);
				return paddedDuration - 0.25f;
			}
			// A zero time, or a loop with a negative time, schedules no clearing and no hand
			// reveal and returns 100000 as an effectively endless duration.
			if (time == 0f || (loop && time < 0f))
			{
				return 100000f;
			}
			// With an explicit positive time, the track is cleared and the hand is revealed after
			// that time.
			base.skeleton.state.AddEmptyAnimation(1, 0.001f, time);
			revealMainHandCoroutine = RevealMainHand(time);
			StartCoroutine(revealMainHandCoroutine);
			return time;
		}

		public override bool IsExecutingAnimation()
		{
			// True while track 1 has a current entry, the track used by actions, PlayAnimation and
			// the bow handlers.
			return base.skeleton.state.GetCurrent(1) != null;
		}

		public IEnumerator RevealMainHand(float delay)
		{
			yield return new WaitForSeconds(delay);
			hands.HideMainHand = false;
		}

		/// <summary>
		/// Fades track 1 out over 0.2 s.
		/// </summary>
		public override void RemoveAnimation()
		{
			base.skeleton.state.SetEmptyAnimation(1, 0.2f);
		}

		/// <summary>
		/// Overlays the "hit bright" flash on track 4 and clears it after one play; it is also
		/// wired to the Death event.
		/// </summary>
		protected void Damaged(object sender, DamageInfoEventArgs args)
		{
			TrackEntry trackEntry = base.skeleton.state.SetAnimation(4, "hit bright", false);
			base.skeleton.state.AddEmptyAnimation(4, 0f, trackEntry.animation.duration);
		}

		/// <summary>
		/// A non-empty name loops on track 2 and lights the torch flame; an empty or null name
		/// clears track 2 at once and puts the flame out.
		/// </summary>
		protected void SecondaryAnim(object sender, ActionEventArgs args)
		{
			if (!string.IsNullOrEmpty(args.AnimationName))
			{
				base.skeleton.state.SetAnimation(2, args.AnimationName, true);
				torchFlame.Activate();
			}
			else
			{
				base.skeleton.state.SetEmptyAnimation(2, 0f);
				torchFlame.Deactivate();
			}
		}

		/// <summary>
		/// Starts an action: it captures the aim point and resets the timer so the mining or spear
		/// aim window begins, then plays the clip at the requested speed. Track 1 is cleared 0.05 s
		/// after the clip's length.
		/// </summary>
		protected void Acting(object sender, ActionEventArgs args)
		{
			rotationTimer = 0f;
			mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
			TrackEntry trackEntry = base.skeleton.state.SetAnimation(1, args.AnimationName, false);
			trackEntry.TimeScale = args.AnimationSpeed;
			base.skeleton.state.AddEmptyAnimation(1, 0.001f, trackEntry.animation.duration + 0.05f);
		}

		/// <summary>
		/// Cuts track 1 immediately, with no mix.
		/// </summary>
		public void OnBackStep(object sender, EventArgs args)
		{
			base.skeleton.state.ClearTrack(1);
		}

		protected void StartHoldingBow(object sender, ActionEventArgs args)
		{
			// Plays the draw clip and queues the looping "bow reloaded" pose with a -0.1 delay,
			// which places it relative to the end of the draw.
			base.skeleton.state.SetAnimation(1, args.AnimationName, false);
			base.skeleton.state.AddAnimation(1, "bow reloaded", true, -0.1f);
		}

		/// <summary>
		/// Runs as a coroutine because the release blend is adjusted over several frames.
		/// </summary>
		protected void ReleaseBow(object sender, ActionEventArgs args)
		{
			StartCoroutine(DoReleaseBow(args.AnimationName));
		}

		protected void StartSwimming()
		{
			swimming = true;
			base.skeleton.state.SetAnimation(3, "swim", true);
		}

		protected void StopSwimming()
		{
			swimming = false;
			base.skeleton.state.SetEmptyAnimation(3, 0.2f);
		}

		/// <summary>
		/// Plays the release clip and queues track 1 to clear after it. After 0.333 s the entry's
		/// MixTime is set to 1 and lowered by 5 per second, clamped at 0, which takes about 0.2 s.
		/// </summary>
		private IEnumerator DoReleaseBow(string animationName)
		{
			TrackEntry entry = base.skeleton.state.SetAnimation(1, animationName, false);
			base.skeleton.state.AddEmptyAnimation(1, 0.1f, entry.animation.duration);
			yield return new WaitForSeconds(0.333f);
			entry.MixTime = 1f;
			while (entry.MixTime > 0f)
			{
				entry.MixTime -= Time.deltaTime * 5f;
				if (entry.MixTime < 0f)
				{
					entry.MixTime = 0f;
				}
				yield return null;
			}
		}

		/// <summary>
		/// A new main-hand item drops any track 1 action at once.
		/// </summary>
		protected void MainHandChanged(object sender, EventArgs args)
		{
			base.skeleton.state.SetEmptyAnimation(1, 0f);
		}

		/// <summary>
		/// Re-sends the current state as both previous and new so track 0 can pick the staff or
		/// plain variant. For Idle this reaches the plain SetAnimation branches, because previous
		/// equals new.
		/// </summary>
		protected void WeaponHandleChanged(object sender, WeaponHandleEventArgs args)
		{
			animationEventArgs.UpdateAnimationEventArgs(entity.AnimationState, entity.AnimationState);
			AnimationStateChanged(this, animationEventArgs);
		}

		/// <summary>
		/// Any state change, including a re-sent one, stops active watering effects. Leaving Sleep
		/// or Sit unhides the main hand, and the swim track is synced to whether the active
		/// controller is an ISwimController.
		/// </summary>
		protected void AnimationStateChanged(object sender, AnimationEventArgs args)
		{
			if ((bool)watering)
			{
				water.Stop();
				watering.Stop();
				watering = null;
			}
			if ((args.PreviousState == AnimationState.Sleep && args.State != AnimationState.Sleep) || (args.PreviousState == AnimationState.Sit && args.State != AnimationState.Sit))
			{
				hands.HideMainHand = false;
			}
			state = args.State;
			if (entity.ActiveController is ISwimController)
			{
				if (!swimming)
				{
					StartSwimming();
				}
			}
			else if (swimming)
			{
				StopSwimming();
			}
			switch (args.State)
			{
			// Coming from Fall or Crouch, a transition clip plays and idle is queued after it;
			// after Slide or Attack, idle is queued behind the current clip. Any non-zero weapon
			// handle selects the staff idle.
			case AnimationState.Idle:
				if (args.PreviousState == AnimationState.Fall)
				{
					base.skeleton.state.SetAnimation(0, "falling end", false);
					if (hands.HandWeaponHandle != 0)
					{
						base.skeleton.state.AddAnimation(0, "idle elder staff", true, 0f);
					}
					else
					{
						base.skeleton.state.AddAnimation(0, "idle elder", true, 0f);
					}
				}
				else if (args.PreviousState == AnimationState.Crouch)
				{
					base.skeleton.state.SetAnimation(0, "crouch up", false);
					if (hands.HandWeaponHandle != 0)
					{
						base.skeleton.state.AddAnimation(0, "idle elder staff", true, 0f);
					}
					else
					{
						base.skeleton.state.AddAnimation(0, "idle elder", true, 0f);
					}
				}
				else if (args.PreviousState == AnimationState.Slide || args.PreviousState == AnimationState.Attack)
				{
					if (hands.HandWeaponHandle != 0)
					{
						base.skeleton.state.AddAnimation(0, "idle elder staff", true, 0f);
					}
					else
					{
						base.skeleton.state.AddAnimation(0, "idle elder", true, 0f);
					}
				}
				else if (hands.HandWeaponHandle != 0)
				{
					base.skeleton.state.SetAnimation(0, "idle elder staff", true);
				}
				else
				{
					base.skeleton.state.SetAnimation(0, "idle elder", true);
				}
				break;
			case AnimationState.Walk:
				if (hands.HandWeaponHandle != 0)
				{
					base.skeleton.state.SetAnimation(0, "walk elder staff", true);
				}
				else
				{
					base.skeleton.state.SetAnimation(0, "walk elder", true);
				}
				break;
			case AnimationState.BackWalk:
				base.skeleton.state.SetAnimation(0, "walk back", true);
				break;
			case AnimationState.Run:
				// Both run directions play at 1.25 times speed.
				base.skeleton.state.SetAnimation(0, "run", true).TimeScale = 1.25f;
				break;
			case AnimationState.BackRun:
				base.skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
				break;
			case AnimationState.Slide:
				base.skeleton.state.SetAnimation(0, "skid", false);
				break;
			case AnimationState.Jump:
				base.skeleton.state.SetAnimation(0, "jump", false);
				break;
			case AnimationState.Airborne:
				// After Jump, airborne is queued behind the jump clip instead of cutting it off.
				if (args.PreviousState == AnimationState.Jump)
				{
					base.skeleton.state.AddAnimation(0, "airborne", false, 0f);
				}
				else
				{
					base.skeleton.state.SetAnimation(0, "airborne", false);
				}
				break;
			case AnimationState.Fall:
				// From Airborne, the start clip plays before the falling loop; from any other
				// state, the loop is queued with a 0.2 delay.
				if (args.PreviousState == AnimationState.Airborne)
				{
					base.skeleton.state.AddAnimation(0, "falling start", false, 0f);
					base.skeleton.state.AddAnimation(0, "falling", true, 0f);
				}
				else
				{
					base.skeleton.state.AddAnimation(0, "falling", true, 0.2f);
				}
				break;
			case AnimationState.Crouch:
				base.skeleton.state.SetAnimation(0, "crouch down", false);
				base.skeleton.state.AddAnimation(0, "crouch", true, 0f);
				break;
			case AnimationState.Attack:
				// Aim point for attack bending: the mouse for a character without a mob AI,
				// otherwise the mob's target position.
				if (mobAI == null)
				{
					mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
				}
				else
				{
					mousePosAtAttack = mobAI.Target.TargetablePosition;
				}
				rotationTimer = 0f;
				if ((bool)hands)
				{
					groundAnimation = hands.CurrentActionInfo.animationName;
					// The air variant is used only when the entity is off the ground and one is
					// defined; otherwise the ground clip plays, at the action's speed either way.
					if (entity.Grounded || string.IsNullOrEmpty(hands.CurrentActionInfo.airAnimationName))
					{
						base.skeleton.state.SetAnimation(0, groundAnimation, false).TimeScale = hands.CurrentActionInfo.animationSpeed;
					}
					else
					{
						base.skeleton.state.SetAnimation(0, hands.CurrentActionInfo.airAnimationName, false).TimeScale = hands.CurrentActionInfo.animationSpeed;
					}
				}
				break;
			case AnimationState.Hurt:
				base.skeleton.state.SetAnimation(0, "hit", false);
				break;
			case AnimationState.Knockback:
				base.skeleton.state.SetAnimation(0, "knock back intro", false);
				base.skeleton.state.AddAnimation(0, "knock back", false, 0f);
				break;
			case AnimationState.KnockbackEnd:
				base.skeleton.state.SetAnimation(0, "knock back end", false);
				base.skeleton.state.AddAnimation(0, "stand up", false, 0f);
				break;
			case AnimationState.Death:
				// Clears the secondary track and plays the knockback landing as the death pose.
				base.skeleton.state.SetEmptyAnimation(2, 0f);
				base.skeleton.state.SetAnimation(0, "knock back end", false);
				break;
			case AnimationState.Backstep:
				base.skeleton.state.SetAnimation(0, "backstep intro", false);
				base.skeleton.state.AddAnimation(0, "backstep", true, 0f);
				break;
			case AnimationState.BackStepEnd:
				base.skeleton.state.SetAnimation(0, "backstep end", false);
				break;
			case AnimationState.Plowing:
				base.skeleton.state.SetAnimation(0, "plowing", true);
				break;
			case AnimationState.Watering:
				base.skeleton.state.SetAnimation(0, "watering", false);
				break;
			case AnimationState.HarvestUp:
				base.skeleton.state.SetAnimation(0, "harvest", true);
				break;
			case AnimationState.HarvestDown:
				base.skeleton.state.SetAnimation(0, "harvest down", true);
				break;
			case AnimationState.ShortFallImpact:
				base.skeleton.state.SetAnimation(0, "falling end short impact", false);
				break;
			case AnimationState.LongFallImpact:
				base.skeleton.state.SetAnimation(0, "falling end large impact", false);
				break;
			case AnimationState.Sleep:
				// Hides the main hand on entering sleep; it is unhidden on leaving Sleep at the
				// top of this method.
				if (args.PreviousState != AnimationState.Sleep)
				{
					hands.HideMainHand = true;
				}
				base.skeleton.state.SetAnimation(0, "sleeping", false);
				break;
			case AnimationState.Sit:
				// Weapon handles not listed here leave track 0 unchanged when sitting.
				switch (hands.HandWeaponHandle)
				{
				case WeaponHandle.BareHands:
					base.skeleton.state.SetAnimation(0, "sit", false);
					break;
				case WeaponHandle.OneHanded:
					base.skeleton.state.SetAnimation(0, "sit one handed weapon", false);
					break;
				case WeaponHandle.TwoHanded:
					base.skeleton.state.SetAnimation(0, "sit two handed weapon", false);
					break;
				case WeaponHandle.Bow:
					base.skeleton.state.SetAnimation(0, "sit bow", false);
					break;
				case WeaponHandle.Spear:
					base.skeleton.state.SetAnimation(0, "sit spear", false);
					break;
				}
				break;
			}
		}
	}
}
