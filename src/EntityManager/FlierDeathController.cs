/*
 * Handles a flier's death. It unregisters the entity from GameManager, plays the death sound and,
 * if destroyOnDeath is set, removes the object after destroyDelay, optionally through the spine
 * bridge's disintegrate effect. Entities that belong to a chunk are only deactivated, while others
 * are destroyed. It always wants control, and its animation state reports Death once, then FallEnd
 * when grounded or Fall while airborne.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace EntityManager
{
    public class FlierDeathController : EntityController, IDeathController
    {
        public bool destroyOnDeath;
        public float destroyDelay;
        public bool useShaderHideEffect;
        public SpineBridge spineBridge;

        public SFX deathSound;
        
        private bool justDied;
        
        public override int FacingDirection
        {
            get { return 0; }
        }

        public void Die()
        {
            var gameManager = GameManager.Instance;
            gameManager.UnregisterEntity(entity);

            justDied = true;
            
            AudioManager.Instance.SpawnAndPlay(deathSound, transform);

            if(destroyOnDeath)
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

        private IEnumerator DoDisable()
        {
            yield return new WaitForSeconds(destroyDelay);
            if(useShaderHideEffect)
            {
                // With the shader effect, deactivation waits until Desintegrate invokes the
                // callback.
                spineBridge.Desintegrate(JustDisable);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private IEnumerator DoDestroy()
        {
            yield return new WaitForSeconds(destroyDelay);
            if (useShaderHideEffect)
            {
                spineBridge.Desintegrate(JustDestroy);
            }
            else
            {
                // Destroys the entity's GameObject, not only this component's object.
                Destroy(entity.gameObject);
            }
        }
        private void JustDisable()
        {
            gameObject.SetActive(false);
        }
        private void JustDestroy()
        {
            Destroy(entity.gameObject);
        }
        
        public override AnimationState AnimationState
        {
            get
            {
                // justDied is cleared on the first read, so Death is returned to one query only.
                if (justDied)
                {
                    justDied = false;
                    return AnimationState.Death;
                }
                if (entity.Grounded)
                {
                    return AnimationState.FallEnd;
                }
                return AnimationState.Fall;
            }
        }

        public override bool WantsControl
        {
            get { return true; }
        }
    }
}
