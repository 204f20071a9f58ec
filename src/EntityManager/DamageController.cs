/*
 * Decides whether an entity reacts to a hit and, once it does, takes over the entity's movement
 * and animation for a hurt or knockback period. WantsHurt filters a DamageInfo; Hurt then stores
 * it, starts the immunity, weak-hit cooldown and hurt timers, and sets a knockback velocity. While
 * WantsControl holds, DoMove decays that velocity and AnimationState picks the animation. All
 * timers are absolute Time.time deadlines.
 */
using UnityEngine;

namespace EntityManager
{
    public class DamageController : EntityController, IDamageController
    {
        public bool hurtMediumAttacks = true;
        public bool applyGravity = true;
        public bool sameHitAnimationForKnockback = true;
        public bool alwaysHurtWhenNotAgressive = true;
        public BaseMobAI ai;

        public float weakHurtTime;
        public float mediumHurtTime;
        public float strongHurtTime;
        public float minKnockbackTime;

        public Vector2 weakKnockbackStrength;
        public Vector2 mediumKnockbackStrength;
        public Vector2 knockbackStrength;

        public bool hurtWeakAttacks;
        [Range(0f, 1f)]
        public float hurtWeakPorcentage;
        public float hurtWeakCooldown;
        /// <summary>
        /// Horizontal speed below which MoveInX snaps the velocity to zero instead of decaying it
        /// further.
        /// </summary>
        public float ignoreSpeed = 0.1f;

        public bool knockbackWithStrongAttacks;
        public bool wantsControlUntilGrounded;

        public float immunityTime;
        /// <summary>
        /// Absolute Time.time until which WantsHurt rejects hits, except those let through for a
        /// non-aggressive AI.
        /// </summary>
        float immunityTimer;

        public SFX[] hitSounds;
        SFX selectedHitSound;

        protected bool knockback;
        protected bool groundedLastCheck;

        protected float weakCooldownTimer;

        /// <summary>
        /// Deadline that WantsControl compares against; knockbackTimer is the earliest time
        /// KnockbackEnd may be shown.
        /// </summary>
        protected float timer;
        protected float knockbackTimer;

        protected DamageInfo lastDamageInfo;

        public event GameManager.EmptyDelegate OnHurt;

        public override EntityController Init(Entity entity)
        {
            // hitSounds must not be null; the Random is seeded by this GameObject's instance ID,
            // so the same object keeps the same pick.
            if (hitSounds.Length > 0)
                selectedHitSound = Utils.RandomArray(hitSounds, new System.Random(gameObject.GetInstanceID()));

            return base.Init(entity);
        }

        public virtual bool WantsHurt(DamageInfo info)
        {
            if (info.HitPower == HitPower.None)
                return false;

            if (!entity.ActiveController.CanHurt)
                return false;

            if (ai && !ai.AllowHurt)
                return false;

            // Checked before immunity and hit power, so a non-aggressive AI is hurt even while
            // immune and by weak hits with no roll.
            if (alwaysHurtWhenNotAgressive && ai && !ai.IsAggressive)
                return true;

            if (immunityTimer > Time.time)
                return false;

            if (info.HitPower == HitPower.Strong)
                return true;

            if (hurtMediumAttacks && info.HitPower == HitPower.Medium)
                return true;

            // A weak hit needs the option on, the active controller allowing weak hurt, the
            // cooldown from the last Hurt expired, and a passed random roll.
            if (hurtWeakAttacks && info.HitPower == HitPower.Weak && entity.ActiveController.CanHurtWeak && Time.time > weakCooldownTimer && Random.value <= hurtWeakPorcentage)
                return true;

            return false;
        }

        public virtual void Hurt(DamageInfo info)
        {
            entity.forceNextStateChange = true;
            // Each hurt restarts immunity and, below, the weak-hit cooldown, both measured from
            // now.
            immunityTimer = immunityTime + Time.time;

            if (selectedHitSound)
                AudioManager.Instance.SpawnAndPlay(selectedHitSound, transform);

            weakCooldownTimer = Time.time + hurtWeakCooldown;

            lastDamageInfo = info;

            if (knockbackWithStrongAttacks)
            {
                // With this option only strong hits start a knockback; medium and weak hits both
                // use weakHurtTime.
                if (info.HitPower == HitPower.Strong)
                {
                    knockback = true;
                    timer = Time.time + strongHurtTime;
                    knockbackTimer = Time.time + minKnockbackTime;
                }
                else
                    timer = Time.time + weakHurtTime;
            }
            else
            {
                switch (info.HitPower)
                {
                    case HitPower.Strong: timer = Time.time + strongHurtTime; break;
                    case HitPower.Medium: timer = Time.time + mediumHurtTime; break;
                    case HitPower.Weak: timer = Time.time + mediumHurtTime; break;
                }
            }

            // Upward motion is cut first; strong and medium knockback below then overwrite both
            // axes anyway.
            if (entity.Velocity.y > 0)
                entity.SetVelocityY(0);

            if (info.HitPower == HitPower.Strong)
            {
                // FacingDirection reads the lastDamageInfo stored above, so the push follows the
                // hit: Direction.x = 1 gives FacingDirection -1 and, with knockbackStrength (5,
                // 3), a velocity of (5, 3).
                entity.Velocity = new Vector2(FacingDirection * -1 * knockbackStrength.x,
                                                knockbackStrength.y);
            }
            else if (info.HitPower == HitPower.Medium)
            {
                entity.Velocity = new Vector2(FacingDirection * -1 * mediumKnockbackStrength.x,
                                                mediumKnockbackStrength.y);
            }
            else
            {
                if(weakKnockbackStrength.x > 0 || weakKnockbackStrength.y > 0)
                {
                    entity.Velocity = new Vector2(FacingDirection * -1 * weakKnockbackStrength.x,
                                                weakKnockbackStrength.y);
                }
            }
            if (OnHurt != null)
                OnHurt();
        }

        /// <summary>
        /// Negation happens before the int cast, which truncates: Direction.x of -1 gives 1, while
        /// 0.5 gives 0 and so no horizontal knockback.
        /// </summary>
        public override int FacingDirection => (int)-lastDamageInfo.Direction.x;

        public override AnimationState AnimationState 
        {
            get
            {
                if (knockback && !sameHitAnimationForKnockback)
                {
                    if (Time.time > knockbackTimer &&
                        entity.Grounded)
                        return AnimationState.KnockbackEnd;
                    else
                        return AnimationState.Knockback;
                }
                else
                    return AnimationState.Hurt;
            }
        }

        public override bool WantsControl
        {
            get
            {
                // While airborne in knockback, control is kept whatever the timer says; the first
                // grounded check afterwards, or the first after Hurt since groundedLastCheck
                // starts false, restarts the period as strongHurtTime from landing.
                if(knockback && wantsControlUntilGrounded)
                {
                    if(entity.Grounded)
                    {
                        if(!groundedLastCheck)
                            timer = Time.time + strongHurtTime;
                    }
                    else
                    {
                        groundedLastCheck = false;
                        return true;
                    }

                    groundedLastCheck = true;
                }

                return Time.time < timer;
            }
        }

        public override void OnLoseControl(EntityController forController)
        {
            knockback = false;
            groundedLastCheck = false;
        }

        public override void DoMove()
        {
            MoveInX();
            if (!applyGravity)
                MoveInY();
        }

        protected virtual void MoveInX()
        {
            // Velocity shrinks by three times itself per second: at 6 with deltaTime 0.02 it drops
            // by 0.36 to 5.64; a sign flip from a long frame is clamped to zero below.
            float deceleration = 3;

            if (entity.Velocity.x > 0)
            {
                entity.AddVelocity(-entity.Velocity.x * deceleration * Time.deltaTime, 0);

                if(entity.Velocity.x < 0 || entity.Velocity.x < ignoreSpeed)
                    entity.SetVelocityX(0);
            }
                
            else if(entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * deceleration * Time.deltaTime, 0);

                if (entity.Velocity.x > 0 || entity.Velocity.x > -ignoreSpeed)
                    entity.SetVelocityX(0);
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0);
        }

        protected virtual void MoveInY()
        {
            float deceleration = 3;

            // Same decay as MoveInX but without the ignoreSpeed cutoff, so the speed reaches zero
            // only through the sign-flip clamp.
            if (entity.Velocity.y > 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * deceleration * Time.deltaTime);

                if (entity.Velocity.y < 0)
                    entity.SetVelocityY(0);
            }

            else if (entity.Velocity.y < 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * deceleration * Time.deltaTime);

                if (entity.Velocity.y > 0)
                    entity.SetVelocityY(0);
            }

            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }

        public override bool ShouldApplyGravity => applyGravity;

        public void AddImmunity(float time)
        {
            // Replaces the deadline rather than extending it, so a shorter time cuts an existing
            // immunity short.
            immunityTimer = Time.time + time;
        }
    }
}
