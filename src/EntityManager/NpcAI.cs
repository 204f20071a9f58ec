/*
 * Base for NPC mobs that pause their behaviour during dialogue: StartDialogue stops every
 * coroutine and clears inputs, then InDialogue polls once a second until the dialogue ends and
 * calls the subclass's FSM to resume.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
    public abstract class NpcAI : BaseMobAI
    {
        protected abstract void FSM();

        public virtual void StartDialogue()
        {
            StopAllCoroutines();
            ResetInputs();
            StartCoroutine(InDialogue());
        }

        protected virtual IEnumerator InDialogue()
        {
            WaitForSeconds time = new WaitForSeconds(1);
            while (entity.DialogueController.InDialogue)
            {
                yield return time;
            }
            FSM();
        }
    }
}
