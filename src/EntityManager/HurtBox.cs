using System;
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// A Hurtbox is a Collider that gets hit by a Hitbox. It should belong to a GameObject that also has an Entity component.
    /// </summary>
    public class HurtBox : MonoBehaviour
    {
        /// <summary>
        /// The entity that this Hurtbox belongs to.
        /// </summary>
        public Entity entity;

        public NPC npc;

        /// <summary>
        /// Whether the defense stat of the targeted entity counts.
        /// </summary>
        public bool ignoreDefense;

        /// <summary>
        /// This hurtbox cannot receive damage;
        /// </summary>
        public bool nullDamage;

        /// <summary>
        /// Whether this hurtbox can change colliders when the entity crouches.
        /// </summary>
        public bool hasCrouch;

        /// <summary>
        /// The normal standing collider.
        /// </summary>
        public Collider2D standing;

        /// <summary>
        /// The collider that gets enabled when crouching.
        /// </summary>
        public Collider2D crouching;

        public Collider2D alternative;

        public Rigidbody2D rb;

        public bool spawnBlood;

        /// <summary>
        /// Time of the last hazard hit.
        /// </summary>
        [HideInInspector]
        public float lastHazardTime;

        /// <summary>
        /// Event subscriptions happen before the one-frame wait; hiding the alternative collider
        /// and disabling the crouch collider happen after it.
        /// </summary>
        IEnumerator Start()
        {
            if (entity.protection)
            {
                rb.simulated = false;
            }

            entity.ProtectionChange += OnProtectionChange;
            entity.Death += OnDeath;
            entity.Respawn += OnRespawn;

            if (hasCrouch)
            {
                entity.CrouchChange += CrouchChange;
            }

            yield return null;

            if (alternative)
            {
                alternative.gameObject.SetActive(false);
            }

            if (crouching)
            {
                crouching.enabled = false;
            }
        }

        /// <summary>
        /// A protected entity is untouchable because its hurtbox body stops simulating.
        /// </summary>
        void OnProtectionChange(bool active)
        {
            rb.simulated = !active;
        }

        /// <summary>
        /// This needs both standing and crouching to be set whenever hasCrouch is on.
        /// </summary>
        void CrouchChange(bool crouched)
        {
            crouching.enabled = crouched;
            standing.enabled = !crouched;
        }

        void OnRespawn(object sender, EventArgs args)
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Called by a Hitbox after contact.
        /// </summary>
        /// <param name="info">DamageInfo struct that contains information about the hit.</param>
        public void Hit(DamageInfo info)
        {
            if (info.Sound)
            {
                AudioManager.Instance.SpawnAndPlay(info.Sound, entity.transform, false);
            }
            if (!nullDamage)
            {
                entity.Damage(info, ignoreDefense);
            }
        }

        /// <summary>
        /// Called by a Hitbox after contact. Records when the last hazard hit happened.
        /// </summary>
        /// <param name="info">DamageInfo struct that contains information about the hit.</param>
        /// <param name="isHazard">Whether the hit is a hazard hit.</param>
        public void Hit(DamageInfo info, bool isHazard)
        {
            // A stopped entity ignores hits entirely, so no hazard time is recorded either.
            if(entity.CurrentState == Entity.State.Stopped)
            {
                return;
            }

            if (isHazard)
            {
                lastHazardTime = Time.time;
            }

            Hit(info);
        }

        /// <summary>
        /// The whole hurtbox object is hidden on death and shown again by OnRespawn.
        /// </summary>
        void OnDeath(object sender, DamageInfoEventArgs args)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Enable alternative Collider.
        /// </summary>
        public void EnableAlternative()
        {
            standing.gameObject.SetActive(false);
            alternative.gameObject.SetActive(true);
        }

        /// <summary>
        /// Disable alternative Collider.
        /// </summary>
        public void DisableAlternative()
        {
            alternative.gameObject.SetActive(false);
            standing.gameObject.SetActive(true);
        }
    }
}
