/*
 * Keeps a looping flight sound in step with a flier's state. The field instance holds the one
 * sound this handler plays. Every start checks that it is empty, and every stop clears it, so the
 * handler never runs two at once. Start subscribes to the entity's events and starts the sound
 * only when the entity is airborne in the Region scene. Grounded changes stop or restart it until
 * death. Sleep animation stops it, and Fly or FlyUp restarts it. Death stops it and sets dead,
 * which blocks grounded-driven restarts.
 */
using UnityEngine;

namespace EntityManager
{
    public class FlierSoundHandler : MonoBehaviour
    {
        public Entity entity;
        public SFX fly;

        private SFX instance;

        private bool dead;
        
        void Start()
        {
            entity.GroundedChange += OnGroundedChange;
            entity.Death += OnDeath;
            entity.ChangeAnimationState += AnimationStateChange;
            
            if (!entity.ReallyGrounded && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                instance = AudioManager.Instance.SpawnAndPlay(fly, transform);
            }
        }

        private void AnimationStateChange(object sender, AnimationEventArgs e)
        {
            if (e.State == AnimationState.Sleep)
            {
                if (instance)
                {
                    instance.Stop();
                    instance = null;
                }
            }
            else if (e.State == AnimationState.Fly || e.State == AnimationState.FlyUp)
            {
                if (!instance)
                {
                    instance = AudioManager.Instance.SpawnAndPlay(fly, transform);
                }
            }
        }

        public void OnGroundedChange(object sender, GroundedEventArgs args)
        {
            if (!dead)
            {
                if (args.Grounded)
                {
                    if (instance)
                    {
                        instance.Stop();
                        instance = null;
                    }
                }
                else
                {
                    if (!instance)
                    {
                        instance = AudioManager.Instance.SpawnAndPlay(fly, transform);
                    }
                }
            }
        }

        public void OnDeath(object sender, DamageInfoEventArgs args)
        {
            dead = true;
            if (instance)
            {
                instance.Stop();
                instance = null;
            }
            
        }
    }
}
