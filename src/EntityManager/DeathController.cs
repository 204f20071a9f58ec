/*
 * Handles an entity's death: Die unregisters it from the GameManager, opens a short knockback
 * window, plays a delayed death sound and, when destroyOnDeath is set, schedules removal after
 * destroyDelay. Entities with a chunk are deactivated and others destroyed, optionally after the
 * SpineBridge disintegrate effect calls back. While dying the controller keeps control, showing
 * Knockback until the window has passed on the ground, then Death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
    public class DeathController : EntityController, IDeathController
    {
        public bool destroyOnDeath;
        public float destroyDelay;
        public float knockbackTime = 0.25f;
        public float soundDelay;
        public bool useShaderHideEffect;
        public SpineBridge spineBridge;

        public SFX[] deathSounds;
        SFX selectedDeathSound;

        public NPC npc;

        float knockbackTimer;

        public override int FacingDirection => 0;

        public override EntityController Init(Entity entity)
        {
            // As with hit sounds, deathSounds must not be null and the pick is fixed per
            // GameObject instance ID.
            if (deathSounds.Length > 0)
                selectedDeathSound = Utils.RandomArray(deathSounds, new System.Random(gameObject.GetInstanceID()));

            return base.Init(entity);
        }
        public void Die()
        {
            GameManager.Instance.UnregisterEntity(entity);

            knockbackTimer = Time.time + knockbackTime;

            if (selectedDeathSound)
            {
                SFX sfx = AudioManager.Instance.Spawn(selectedDeathSound, transform);
                // A null from Spawn skips the sound.
                if(sfx != null)
                {
                    sfx.PlayDelayed(soundDelay);
                }
            }

            if (destroyOnDeath)
            {
                if(entity.chunk != null)
                {
                    StartCoroutine(DoDisable());
                }
                else
                {
                    StartCoroutine(DoDestroy());
                }
            }
        }

        IEnumerator DoDisable()
        {
            yield return new WaitForSeconds(destroyDelay);

            // With the effect on, deactivation waits until Desintegrate calls JustDisable.
            if (useShaderHideEffect)
                spineBridge.Desintegrate(JustDisable);
            else
                gameObject.SetActive(false);
        }

        IEnumerator DoDestroy()
        {
            yield return new WaitForSeconds(destroyDelay);

            // Destroys the entity's GameObject, whereas DoDisable only deactivates this
            // controller's own GameObject.
            if (useShaderHideEffect)
                spineBridge.Desintegrate(JustDestroy);
            else
                Destroy(entity.gameObject);
        }

        void JustDisable()
        {
            gameObject.SetActive(false);
        }

        void JustDestroy()
        {
            Destroy(entity.gameObject);
        }

        public override AnimationState AnimationState
        {
            get
            {
                if (Time.time > knockbackTimer &&
                    entity.Grounded)
                    return AnimationState.Death;
                else
                    return AnimationState.Knockback;
            }
        }

        public override bool WantsControl => true;
    }
}
