/*
 * Describes one configured attack and runs its timeline. Init sorts the action events by time.
 * Attack starts a coroutine on the owning controller that fires each event once its time is
 * reached, then waits until the attack's total time has elapsed before clearing Attacking.
 * StopAttack deactivates the events' hitboxes and clears the flag. It does not stop the coroutine;
 * the controller does that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace EntityManager
{
    [Serializable]
    public class MobAttack
    {
        public string name;
        public string animationName;

        public float time;

        public List<MobActionEvent> actionEvents = new List<MobActionEvent>();

        public int maxDamage;
        public DamageType damageType;
        public HitPower hitpower;
        public SFX hitSound;

        public bool canHurtStrong = true;
        public float strongHurtThreshold = 10;

        public bool canHurtWeak;
        public float weakHurtThreshold = 10;

        public CustomMove customMove;

        public bool Attacking { get; private set; }

        float startTime;

        private EntityController controller;
        [HideInInspector]
        public Entity entity;

        public bool CanHurtStrong
        {
            get
            {
                // Hurt windows count from the latest Attack call. For example, with a threshold of
                // 10 and an attack started at 3 s, this stays true until 13 s.
                return canHurtStrong && Time.time < startTime + strongHurtThreshold;
            }
        }

        public bool CanHurtWeak
        {
            get
            {
                return canHurtWeak && Time.time < startTime + weakHurtThreshold;
            }
        }

        public void Init(EntityController controller, Entity entity)
        {
            this.entity = entity;
            this.controller = controller;

            // DoAttack walks the events in list order and fires the next one only once it is due.
            // Without sorting, a late event at the front would hold back earlier ones.
            actionEvents = actionEvents.OrderBy(a => a.time).ToList();
        }

        public void Attack()
        {
            Attacking = true;
            startTime = Time.time;
            controller.StartCoroutine(DoAttack());
        }

        public void StopAttack()
        {
            for(int i = 0; i < actionEvents.Count; i++)
            {
                if (actionEvents[i].hitbox)
                {
                    actionEvents[i].hitbox.Deactivate();
                }
            }

            Attacking = false;
        }

        IEnumerator DoAttack()
        {
            float timer = 0;

            int index = 0;

            while(index < actionEvents.Count)
            {
                // The loop does not yield after firing, so every event due by the current timer
                // fires in the same frame.
                if(actionEvents[index].time <= timer)
                {
                    actionEvents[index].DoAction(maxDamage, damageType, entity, hitpower, hitSound);
                    index++;
                }
                else
                {
                    timer += Time.deltaTime;
                    yield return null;
                }
            }

            // If time is shorter than the last event's time, this loop is skipped and Attacking
            // clears right after the last event fires.
            while(timer < time)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            Attacking = false;
        }
    }
}
