using TMPro;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// Makes an entity a dialogue actor: it opens its dialogue through GameManager's Dialogue, shows
    /// its lines and choices as speech bubbles above its head, and keeps its name label in step with
    /// showName and allowConversation. The player uses it to speak short remarks.
    /// </summary>
    public class DialogueController : EntityController, IActor
    {
        public bool allowConversation = true;
        public string actorName;
        public string dialogueName;
        public bool showName;
        /// <summary>
        /// World text above the entity showing its name; optional.
        /// </summary>
        public TextMeshPro nameLabel;

        [HideInInspector]
        public NPC npc;

        private bool inDialogue;
        private SpeechBubble bubble;
        private bool bubbleInDialogue;

        public bool InDialogue
        {
            get { return inDialogue; }
        }

        /// <summary>
        /// The entity's own actor name, or the one of its entity data when none was set.
        /// </summary>
        public string ActorName
        {
            get
            {
                if (string.IsNullOrEmpty(actorName) && Owner != null && Owner.entityData != null)
                {
                    return Owner.entityData.actorName;
                }

                return actorName;
            }
        }

        /// <summary>
        /// An NPC's own data decides, then the character's look, then the entity data.
        /// </summary>
        public Gender Gender
        {
            get
            {
                if (npc != null && npc.NpcData != null)
                {
                    return npc.NpcData.gender;
                }

                SpineCharacter character = GetComponentInChildren<SpineCharacter>();
                if (character != null)
                {
                    return character.gender;
                }

                return Owner.entityData.gender;
            }
        }

        /// <summary>
        /// Talking needs conversation allowed, no dialogue running for this actor, a living entity
        /// in its normal state, and an active controller that allows it (not sleeping or sitting).
        /// </summary>
        public bool CanStartConversation
        {
            get
            {
                return allowConversation && !inDialogue && entity != null &&
                    entity.CurrentState == Entity.State.Normal && entity.ActiveController.AllowStartConversation;
            }
        }

        public override bool WantsControl
        {
            get { return inDialogue; }
        }

        /// <summary>
        /// Entity is set by Init; before that (a save loading early) the component on this object is
        /// used.
        /// </summary>
        private Entity Owner
        {
            get { return entity != null ? entity : GetComponent<Entity>(); }
        }

        /// <summary>
        /// Bubbles float half a block above the head.
        /// </summary>
        private Vector3 BubbleOffset
        {
            get { return new Vector3(0.0f, Owner.entityData.height * 0.5f + 0.25f, 0.0f); }
        }

        public override EntityController Init(Entity entity)
        {
            if (npc == null)
            {
                npc = GetComponent<NPC>();
            }

            UpdateNameLabel();
            return base.Init(entity);
        }

        public void Action()
        {
            if (CanStartConversation && !string.IsNullOrEmpty(dialogueName))
            {
                OpenDialogue();
            }
        }

        public void OpenDialogue()
        {
            GameManager.Instance.Dialogue.Start(dialogueName, this);
        }

        public void UpdateNameLabel()
        {
            if (nameLabel == null)
            {
                return;
            }

            bool show = showName && allowConversation && !inDialogue;
            nameLabel.gameObject.SetActive(show);

            if (show)
            {
                // An NPC's own name, else the entity's name (as Entity.Title reads them).
                if (npc == null)
                {
                    npc = GetComponent<NPC>();
                }
                nameLabel.text = npc != null && npc.NpcData != null && !string.IsNullOrEmpty(npc.NpcData.name) ?
                    npc.NpcData.name : Owner.entityData.entityName;
            }
        }

        /// <summary>
        /// The actor stops what it was doing (an NPC's AI waits until the dialogue ends) and, when
        /// the dialogue asks for it, turns to the player.
        /// </summary>
        public void InitDialogue()
        {
            inDialogue = true;
            UpdateNameLabel();

            NpcAI ai = GetComponent<NpcAI>();
            if (ai != null)
            {
                ai.StartDialogue();
            }

            Entity player = GameManager.Instance.player.Entity;
            if (GameManager.Instance.Dialogue.actorsLookAtPlayer && player != Owner)
            {
                Owner.FacingDirection = player.transform.position.x < transform.position.x ? -1 : 1;
            }
        }

        public void FinishDialogue()
        {
            inDialogue = false;
            bubble = null;
            UpdateNameLabel();
        }

        public SpeechBubble DialogueTalk(string text, string sound)
        {
            return DialogueTalk(text, null, sound);
        }

        /// <summary>
        /// Consecutive lines of one actor reuse its open dialogue bubble.
        /// </summary>
        public SpeechBubble DialogueTalk(string text, string animation, string sound)
        {
            text = TextEvaluation.Evaluate(text, this);

            if (!string.IsNullOrEmpty(animation) && Owner.SpineBridge != null)
            {
                Owner.SpineBridge.PlayAnimation(animation);
            }

            if (bubble != null && bubbleInDialogue)
            {
                bubble.Change(text, sound);
                return bubble;
            }

            HideBubble();
            SpeechBubble newBubble = TakeBubble();
            newBubble.Init(transform, BubbleOffset, text, ActorName, sound, true);
            Track(newBubble, true);
            return newBubble;
        }

        public SpeechBubble DialogueChoice(string[] choices, string sound)
        {
            for (int i = 0; i < choices.Length; i++)
            {
                choices[i] = TextEvaluation.Evaluate(choices[i], this);
            }

            if (bubble != null && bubbleInDialogue)
            {
                bubble.Change(choices, sound);
                return bubble;
            }

            HideBubble();
            SpeechBubble newBubble = TakeBubble();
            newBubble.Init(transform, BubbleOffset, ActorName, sound, choices);
            Track(newBubble, true);
            return newBubble;
        }

        /// <summary>
        /// A short remark in a bubble that hides by itself. While a bubble is open, the same text is
        /// not repeated, and other text replaces the shown one or, with enqueue, follows it.
        /// </summary>
        public void Speak(string text, string sound = null, bool enqueue = false)
        {
            if (bubble != null)
            {
                if (bubble.CompareText(text))
                {
                    return;
                }

                if (enqueue)
                {
                    bubble.Enqueue(text, sound);
                }
                else
                {
                    bubble.Change(text, sound);
                }
                return;
            }

            SpeechBubble newBubble = TakeBubble();
            newBubble.Init(transform, BubbleOffset, text, ActorName, sound);
            Track(newBubble, false);
        }

        /// <summary>
        /// Speaks the text of a language key, after what is being said.
        /// </summary>
        public void SpeakCode(string code)
        {
            Speak(LanguageManager.Instance.GetString(code), null, true);
        }

        /// <summary>
        /// A bubble from GameManager's pool, placed on the canvas that holds the bubble container.
        /// </summary>
        private SpeechBubble TakeBubble()
        {
            SpeechBubble newBubble = GameManager.Instance.SpeechBubblePool;
            newBubble.canvas = newBubble.GetComponentInParent<Canvas>();
            return newBubble;
        }

        private void Track(SpeechBubble newBubble, bool dialogue)
        {
            bubble = newBubble;
            bubbleInDialogue = dialogue;
            newBubble.Hid += OnBubbleHid;
        }

        private void OnBubbleHid(object sender, System.EventArgs e)
        {
            if (ReferenceEquals(sender, bubble))
            {
                bubble = null;
            }
        }

        private void HideBubble()
        {
            if (bubble != null)
            {
                SpeechBubble old = bubble;
                bubble = null;
                old.Hide();
            }
        }
    }
}
