/*
 * Drives a boss enemy by acting as its input source. In the Region scene, Start arms the
 * body-contact hitbox, targets the player and plays the intro, music and life bar on fixed delays.
 * It then enters the Aggressive state through FSM. The Aggressive coroutine walks toward the
 * player and picks attacks from per-attack cooldown deadlines. Each attack is published in
 * currentAction for a single frame, which GetKey reports by key name. On death it stops all
 * coroutines, releases the life bar and music, and spawns the drop nine seconds later.
 */
using System;
using UnityEngine;
using System.Collections;
namespace EntityManager
{
	public class AnnukiduAI : BaseMobAI
	{
		public enum State
		{
			None ,
			Stay ,
			Aggressive
		}
		public enum AggressiveState
		{
			Walk ,
			Stomp ,
			FollowOrb ,
			LightningCloud,
			JumpAttack,
			Flip
		}
		public enum Action
		{
			None,
			Stomp,
			FollowOrb,
			LightningCloud,
			JumpAttack,
			Flip
		}
		public MobAttackController attackController;
		public SpineBridgeAnnukidu spineBridge;
		public Music bossMusic;
		public SFX soundIntro;
		public int collisionDamage;
		public HitBox collisionHitbox;
		public Item drop;

		float lastAttackTime;
		DamageInfo dmg;
		/// <summary>
		/// Set by the hitbox Hit event and consumed once per Aggressive loop iteration, where it
		/// pauses walking for 2 seconds.
		/// </summary>
		bool collided;

		[HideInInspector]
		public bool introPlayed;

		public State CurrentState { get { return currentState; } }

		/// <summary>
		/// Outside the Region scene nothing is set up and the state stays None, so FSM is never
		/// called.
		/// </summary>
		IEnumerator Start()
		{
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                this.dmg = DamageInfoFactory.Create(this.collisionDamage, DamageType.Physical, this.entity, HitPower.Strong, null);
                this.collisionHitbox.Activate(this.dmg);
                this.collisionHitbox.Hit += this.OnCollisionHit;
                // Going through the base Target setter registers this entity as aggressive with
                // GameManager, because the previous target was null.
                this.Target = GameManager.Instance.player.Entity;
                yield return null;
                this.spineBridge.PlayIntro();
                // Measured from the frame after setup, the intro sound plays at 2.3 s and the boss
                // music and life bar start at 9.8 s.
                yield return new WaitForSeconds(2.3f);
                AudioManager.Instance.SpawnAndPlay(this.soundIntro, base.transform, false);
                yield return new WaitForSeconds(7.5f);
                AudioManager.Instance.PlayMusic(this.bossMusic, Map.AudioSnapshot.Boss, false, 0f);
                BossLifeBar.Instance.Register(this.entity.EntityInfo);
                // Subscribed only after the intro; the base class also clears Target on death
                // through its own handler.
                this.entity.Death += OnDeath;
                // The state must be set before FSM, which dispatches on currentState; from None it
                // would start nothing.
                this.currentState = State.Aggressive;
                FSM();
            }
			yield break;
		}

		public override bool IsAggressive
		{
			get { return currentState == State.Aggressive; }
		}
		State currentState = State.None;
		Action currentAction = Action.None;

		protected void FSM()
		{
			// Stopping all coroutines first keeps at most one state coroutine running; an active
			// DropDelayed would be cancelled too.
			this.StopAllCoroutines();
			if ( ! this.gameObject.activeInHierarchy ) { return; }
			switch ( this.currentState )
			{
				case State.Stay :
					this.StartCoroutine ( this.Stay () );
					break;
				case State.Aggressive :
					this.StartCoroutine ( this.Aggressive () );
					break;
			}
		}
		void OnCollisionHit (Collider2D collider, HurtBox hurtbox)
		{
			collided = true;
		}

		IEnumerator Stay ()
		{
			this.ResetInputs();
			while ( this.currentState == State.Stay )
			{
				yield return  new WaitForSeconds(5f);
			}
			this.FSM ();
		}
		/// <summary>
		/// Cooldowns are absolute Time.time deadlines, and 0 means ready at once. After the 4 s
		/// opening wait, Follow Orb is blocked for 8 s and Jump Attack for 30 s.
		/// </summary>
		IEnumerator Aggressive ()
		{
			AggressiveState state = AggressiveState.Walk;

			yield return new WaitForSeconds(4f);

			float direction = (this.entity.InitialSide == SideDirection.Left) ? -1 : 1;

			float followOrbTimer = Time.time + 8;
			float lightningCloudTimer = 0;
			float stompTimer = 0;
			float minWalkTimer = Time.time + 3.5f;
			float jumpTimer = Time.time + 30;
			float collisionTimer = 0;

			// Inputs and the action are cleared on every pass, so x is nonzero only on frames
			// where Walk or Flip sets it.
			while ( this.currentState == State.Aggressive )
			{
				this.currentAction = Action.None;
				this.ResetInputs();
				
				switch ( state )
				{
					case AggressiveState.Walk :
						{

							float distanceFromTarget = this.DistanceFromTarget();
							float time = Time.time;

							// DistanceFromTarget is in half-units, so ±2 is one world unit. For
							// example, with direction 1 and distance -3 the target is behind the
							// boss, and it flips.
							if (direction > 0 && distanceFromTarget < -2 || direction < 0 && distanceFromTarget > 2) {

								state = AggressiveState.Flip;

							} else {
								// After every attack minWalkTimer is pushed 2 s ahead, which
								// forces a walk between attacks. Checks run in priority order:
								// jump, lightning, stomp, orb. Each random roll happens once per
								// frame, so these are per-frame chances. A break inside an if
								// leaves the switch with the new state.
								if (time > minWalkTimer) {
									if (time > jumpTimer)
									{
										// A jump happens when the target is more than 40
										// half-units (20 world units) away, or by a 3% chance each
										// frame.
										if (Mathf.Abs(distanceFromTarget) > 40 || UnityEngine.Random.value < 0.03f)
										{
											state = AggressiveState.JumpAttack;
											break;
										}

									}
									if (time > lightningCloudTimer && UnityEngine.Random.value < 0.3f)
									{
										state=AggressiveState.LightningCloud;
										break;
									}

									if (time > stompTimer && UnityEngine.Random.value < 0.6f) {
					
										// A stomp happens only when the target is in front and
										// less than 12 half-units away.
										if ((direction < 0 && distanceFromTarget > -12 && distanceFromTarget < 0)
											|| (direction > 0 && distanceFromTarget < 12 && distanceFromTarget > 0))
										{
											state = AggressiveState.Stomp;
											break;
										}
									}
									if (time > followOrbTimer && UnityEngine.Random.value < 0.1f)
									{
										state = AggressiveState.FollowOrb;
										break;
									}
								}
								// During the 2 s after a body hit, x stays 0 from ResetInputs, so
								// the boss stands still.
								if (time > collisionTimer) {
									x = direction;
								}
							}
						
						break;
				}
					case AggressiveState.FollowOrb :
					{
						// The action is set, held for one frame, then cleared, so GetKey returns
						// true for exactly that frame.
						currentAction = Action.FollowOrb;
						yield return null;
						currentAction=Action.None;
						// The effect ramps from 0.35 to 1 at 1 per second, taking about 0.65 s. It
						// holds for 1.6 s, then ramps back down.
						float effect = 0.35f;
						while (effect < 1) {
							effect += Time.deltaTime;
							this.spineBridge.SetEffectStrength (effect);
							yield return null;
						}
						yield return new WaitForSeconds (1.6f);
						while (effect > 0.35f) {
							effect -= Time.deltaTime;
							this.spineBridge.SetEffectStrength (effect);
							yield return null;
						}
						this.spineBridge.SetEffectStrength (0.35f);
						followOrbTimer = Time.time + 16;
						state = AggressiveState.Walk;
						minWalkTimer = Time.time + 2;
					}
					break;
					case AggressiveState.LightningCloud :
						currentAction=Action.LightningCloud;
					yield return null;
					currentAction=Action.None;
					yield return new WaitForSeconds(3.8f);
					lightningCloudTimer=Time.time+18;
					state=AggressiveState.Walk;
					minWalkTimer=Time.time+2;
						break;

					case AggressiveState.Stomp :
						currentAction=Action.Stomp;
					yield return null;
					currentAction=Action.None;
					yield return new WaitForSeconds(1);
					stompTimer=Time.time+6;
					state=AggressiveState.Walk;
					minWalkTimer=Time.time+2;
						break;
					case AggressiveState.JumpAttack:
						currentAction=Action.JumpAttack;
						yield return null;
						currentAction=Action.None;
						yield return new WaitForSeconds(1);
						// The body hitbox is off from 1 s to 2.5 s after the jump starts, then
						// re-armed with the same damage info.
						collisionHitbox.Deactivate();
						yield return new WaitForSeconds(1.5f);
						collisionHitbox.Activate(dmg);
						yield return new WaitForSeconds(1);
						jumpTimer = Time.time + 15;
						state = AggressiveState.Walk;
						minWalkTimer = Time.time + 2;
                        break;
					
					case AggressiveState.Flip:
						{
							float effect = 0.35f;
							// The effect rises to 10 at 83 per second, about 0.12 s. Then the X
							// scale squeezes from 1 to 0.25 at 60 per second, clamped. The new
							// direction is fed as input for one frame before scale and effect are
							// restored.
							while (effect < 10)
							{
								effect += Time.deltaTime * 83f;
								this.spineBridge.SetEffectStrength(effect);
								yield return null;
							}


							float scale = 1;
							while (scale > 0.25f)
							{
								scale -= Time.deltaTime * 60;
								if (scale < 0.25f) { scale = 0.25f; }
                                this.transform.localScale = new Vector3(scale, 1, 1);
								yield return null;
							}
							direction *= -1;
							x = direction;
							yield return null;
							x = 0;
							while (scale < 1)
							{
								scale += Time.deltaTime * 60;
								if (scale > 1) { scale = 1; }
                                this.transform.localScale = new Vector3(scale, 1, 1);
								yield return null;
							}
							while (effect >  0.35f)
							{
								effect -= Time.deltaTime * 83f;
								this.spineBridge.SetEffectStrength(effect);
								yield return null;
							}
							this.spineBridge.SetEffectStrength(0.35f);
							yield return new WaitForSeconds(1);
							state = AggressiveState.Walk;
							minWalkTimer = Time.time + 2;
						}
						break;
				}
				// This yield gives every iteration at least one frame, including Walk, which has
				// no wait of its own.
				yield return null;
				if (collided)
				{
                    collided = false;
					collisionTimer = Time.time + 2;
				}
			}
			FSM ();
		}

		void OnDeath (object sender, DamageInfoEventArgs args)
		{
			this.ResetInputs ();
			// The drop coroutine is started after StopAllCoroutines; started before it, it would
			// be cancelled.
			this.StopAllCoroutines ();
			this.collisionHitbox.Deactivate ();
			BossLifeBar.Instance.Release ();
			AudioManager.Instance.PlayMusic ("none", Map.AudioSnapshot.Boss, true, 0f);
			GameManager.Instance.player.SetBool ("AnnukiduDead", true);
			GameManager.Instance.CamTrack.Earthquake (5, 8, 9, 3, 1);
			this.StartCoroutine (this.DropDelayed (9));
		}
		IEnumerator DropDelayed (float delay)
		{
			yield return new WaitForSeconds (delay);
			UnityEngine.Object.Instantiate (GameManager.Instance.pickupSpecial, this.entity.TargetablePosition, Quaternion.identity).Item = this.drop;
			yield break;
		}

		public override bool AllowHurt
		{
			get { return false; }
		}

		/// <summary>
		/// Replaces the base method without calling it, so "Jump" and any unknown key return false
		/// here.
		/// </summary>
		public override bool GetKey (string key)
		{
			switch (key)
			{
				case "Follow Orb":
					return this.currentAction == Action.FollowOrb;
				case "Jump Attack":
					return this.currentAction == Action.JumpAttack;
				case "Lightning Cloud":
					return this.currentAction == Action.LightningCloud;
				case "Stomp":
					return this.currentAction == Action.Stomp;
			}
			return false;
		}
	}
}
