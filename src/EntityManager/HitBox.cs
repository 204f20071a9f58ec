using UnityEngine;
using UnityEngine.Events;

namespace EntityManager
{
    /// <summary>
    /// Hitbox used to hit colliders in the "Hurt" layer.
    /// </summary>
    public class HitBox : MonoBehaviour
    {
        /// <summary>
        /// The entity that this Hitbox belongs to.
        /// </summary>
        public Entity entity;

        /// <summary>
        /// This Hitbox can deactivate itself after contact with a HurtBox.
        /// </summary>
        public bool deactivateOnHit;

        /// <summary>
        /// This Hitbox can deactivate itself after contact with a collider.
        /// </summary>
        public bool deactivateOnCollision;

        /// <summary>
        /// This Hitbox always does damage to HurtBoxes it hits
        /// </summary>
        public bool constant;

        /// <summary>
        /// This Hitbox is a environmental hazard and will set HurtBox's lastHazardTime property when dealing damage.
        /// </summary>
        public bool isHazard;

        /// <summary>
        /// Particle effect that spawns on contact with HurtBox.
        /// </summary>
        public Particle spawnOnHit;

        /// <summary>
        /// Particle effect that spawns on contact with a collider.
        /// </summary>
        public Particle spawnOnCollision;

        /// <summary>
        /// Sound that plays on hit.
        /// </summary>
        public SFX soundOnHit;

        /// <summary>
        /// The deactivate events fire after physics is already off, so a handler sees IsActive() as
        /// false.
        /// </summary>
        public delegate void DeactivatedDelegate(HitBox hitbox);
        public delegate void HitDelegate(Collider2D collider, HurtBox hurtbox);

        /// <summary>
        /// Event that gets called when this hitbox deactivates after contact with a HurtBox.
        /// </summary>
        public event DeactivatedDelegate DeactivatedByHit;

        /// <summary>
        /// Event that gets called when this hitbox deactivates because of a collision.
        /// </summary>
        public event DeactivatedDelegate DeactivatedByCollision;

        /// <summary>
        /// Event that gets called when this hitbox deactivates for whatever reason.
        /// </summary>
        public event DeactivatedDelegate OnDeactivate;

        private Rigidbody2D rb;
        private DamageInfo damageInfo;

        private int terrainLayer;

        /// <summary>
        /// Whether a damage instance will be send when contact with Hurtbox occurs.
        /// </summary>
        [HideInInspector]
        public bool doDamage;

        void Awake()
        {
            rb = GetComponent<Rigidbody2D>();
            // GetMask gives a bit mask, not a layer index; OnTriggerEnter2D tests it with a shift
            // and an AND.
            terrainLayer = LayerMask.GetMask("Terrain");
        }

        public void Activate(DamageInfo info)
        {
            damageInfo = info;
            // Turning simulation on or off on the Rigidbody2D is the active state; IsActive reads
            // it back.
            rb.simulated = true;
        }

        public void UpdateDamageInfo(DamageInfo info)
        {
            damageInfo = info;
        }

        public void DeactivateByHit()
        {
            rb.simulated = false;
            if (DeactivatedByHit != null)
            {
                DeactivatedByHit(this);
            }
            if (OnDeactivate != null)
            {
                OnDeactivate(this);
            }
        }

        public void DeactivateByCollision()
        {
            rb.simulated = false;
            if (DeactivatedByCollision != null)
            {
                DeactivatedByCollision(this);
            }
            if (OnDeactivate != null)
            {
                OnDeactivate(this);
            }
        }

        public void Deactivate()
        {
            rb.simulated = false;
            if (OnDeactivate != null)
            {
                OnDeactivate(this);
            }
        }

        public bool IsActive()
        {
            return rb.simulated;
        }

        /// <summary>
        /// Event that gets called when hitting Hurtbox.
        /// </summary>
        public event HitDelegate Hit;

        void OnHit(Collider2D collider, HurtBox hurtbox)
        {
            if (Hit != null)
            {
                Hit(collider, hurtbox);
            }
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if(spawnOnCollision != null)
            {
                ParticleManager.Instance.Spawn(spawnOnCollision, transform.position).Play();
            }

            if (deactivateOnCollision)
            {
                // Touching a receiving zone or a projectile-defense collider does not end the
                // hitbox; only other solid contacts do.
                if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Hurt") &&
                    collision.collider.gameObject.layer != LayerMask.NameToLayer("ProjectileDefense"))
                {
                    DeactivateByCollision();
                }
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            // Hits are only processed in the Region scene and never during dialogue.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                if (GameManager.Instance.State == GameState.Dialogue)
                {
                    return;
                }

                if (((1 << collision.gameObject.layer) & terrainLayer) != 0)
                {
                    return;
                }

                HurtBox hurtbox = collision.GetComponentInParent<HurtBox>();

                // Protected or stopped entities are skipped, as are colliders with no HurtBox in
                // their parents.
                if (hurtbox == null || hurtbox.entity.protection || hurtbox.entity.CurrentState == Entity.State.Stopped)
                {
                    return;
                }

                // A hitbox with no owner hits everything; an owned one never hits its own entity
                // and hits others only when the faction matrix allows it.
                if (entity == null || (entity != hurtbox.entity && FactionMatrix.Instance.Get(entity.faction, hurtbox.entity.faction)))
                {
                    DoHit(hurtbox, collision);
                }
            }
        }

        private void DoHit(HurtBox hurtbox, Collider2D collider)
        {
            if (hurtbox)
            { 
                if (soundOnHit != null)
                {
                    AudioManager.Instance.SpawnAndPlay(soundOnHit, transform, false);
                }
                Vector3 point = collider.bounds.ClosestPoint(transform.position);

                if(spawnOnHit != null)
                {
                    ParticleManager.Instance.Spawn(spawnOnHit, point).Play();
                }

                // Set before the Hit event so a handler can clear it to cancel the damage while
                // sound, particles and deactivation still happen.
                doDamage = true;

                OnHit(collider, hurtbox);

                if (doDamage)
                {
                    // The stored info is replaced with a new one built from it before the contact
                    // point, direction and hitbox are filled in.
                    damageInfo = DamageInfoFactory.Create(damageInfo);

                    damageInfo.ContactPoint = point;
                    if (hurtbox.spawnBlood)
                    {
                        GameObject.Instantiate(GameManager.Instance.bloodPrefab, damageInfo.ContactPoint, Quaternion.identity);
                    }

                    // Knockback direction reduces each axis to -1, 0 or 1. For example, an offset
                    // of (3.2, -0.4) becomes (1, -1). When the damage has no source entity, the
                    // hitbox's own position stands in as the origin.
                    Vector2 direction = hurtbox.entity.TargetablePosition - (damageInfo.Entity != null ? damageInfo.Entity.TargetablePosition : (Vector2)transform.position);
                    if (direction.x != 0)
                    {
                        direction.x = direction.x < 0 ? -1 : 1;
                    }
                    if (direction.y != 0)
                    {
                        direction.y = direction.y < 0 ? -1 : 1;
                    }

                    damageInfo.Direction = direction;

                    damageInfo.Hitbox = this;

                    hurtbox.Hit(damageInfo, isHazard);
                }
            }

            // Runs even when the hurtbox is null or damage was cancelled.
            if (deactivateOnHit)
            {
                DeactivateByHit();
            }
        }
    }
}
