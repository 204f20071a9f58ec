/*
 * Chooses and runs one attack from the list when the input holds that attack's name. It keeps
 * control while any attack is in progress. Init hooks death and initializes each attack with this
 * controller as its coroutine host. Action starts the first matching attack and, if it has one,
 * its custom move; DoMove then drives that move instead of default movement. On loss of control,
 * or on death, all coroutines stop and the current attack is stopped and cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace EntityManager
{
    /// <summary>
    /// Controls a sequence of attacks an entity can do. Takes the input from an AI.
    /// </summary>
    public class MobAttackController : EntityController, ICustomController
    {
        //List of attacks.
        public List<MobAttack> attacks = new List<MobAttack>();

        /// <summary>
        /// This stays set after the attack's timeline finishes, until OnLoseControl clears it.
        /// CanHurt, CanHurtWeak and DoMove all read it.
        /// </summary>
        private MobAttack currentMobAttack;

        protected BaseMobAI ai;

        public MobAttack CurrentMobAttack
        {
            get
            {
                return currentMobAttack;
            }
        }

        private void Start()
        {
            // Action and subclasses read ai.Target, so a BaseMobAI component is expected on the
            // same GameObject.
            ai = GetComponent<BaseMobAI>();
        }

        public bool Attacking
        {
            get
            {
                // Every attack is checked, not only the current one.
                for (int i = 0; i < attacks.Count; i++)
                {
                    if (attacks[i].Attacking)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override EntityController Init(Entity entity)
        {
            // Death is treated as a loss of control with no successor controller.
            entity.Death += Death;
            for (int i = 0; i < attacks.Count; i++)
            {
                attacks[i].Init(this, entity);
            }

            return base.Init(entity);
        }

        void Death(object sender, EventArgs args)
        {
            OnLoseControl(null);
        }

        public override bool CanHurt
        {
            get
            {
                return currentMobAttack != null && currentMobAttack.CanHurtStrong;
            }
        }

        public override bool CanHurtWeak
        {
            get
            {
                return currentMobAttack != null && currentMobAttack.CanHurtWeak;
            }
        }

        public virtual bool WantsAction
        {
            get
            {
                for (int i = 0; i < attacks.Count; i++)
                {
                    if (entity.Input.GetKey(attacks[i].name))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public virtual void Action()
        {
            for (int i = 0; i < attacks.Count; i++)
            {
                // The input is read with GetKey, so a held key counts. When several attack names
                // are held, the first in list order wins.
                if (entity.Input.GetKey(attacks[i].name))
                {
                    currentMobAttack = attacks[i];
                    currentMobAttack.Attack();
                    if (currentMobAttack.customMove != null)
                    {
                        currentMobAttack.customMove.StartMove(entity, ai.Target);
                    }
                    return;
                }
            }
        }

        public override void DoMove()
        {
            if(currentMobAttack != null && currentMobAttack.customMove != null)
            {
                currentMobAttack.customMove.DoMove();
            }
            else
            { 
                entity.DefaultDoMove();
            }
        }

        public override AnimationState AnimationState
        {
            get
            {
                return AnimationState.Attack;
            }
        }

        public override bool WantsControl
        {
            get
            {
                return Attacking;
            }
        }

        public override bool ShouldApplyGravity
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanStopOtherMovement
        {
            get
            {
                return false;
            }
        }

        public override void OnLoseControl(EntityController forController)
        {
            // The attacks' DoAttack coroutines run on this controller, so stopping them here ends
            // their timelines. StopAttack then clears Attacking and deactivates the hitboxes.
            StopAllCoroutines();
            if(currentMobAttack != null)
            {
                currentMobAttack.StopAttack();
                currentMobAttack = null;
            }
        }
    }
}
