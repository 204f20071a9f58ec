/*
 * Shows an icon for the type of node the user is about to create, read from
 * DialogueManager.Instance.CreatingNode each time Refresh is called. Start hides the image until
 * the first Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RiseTalkEditor {
    public class CreatingNodeIcon : MonoBehaviour {
        #region Public Fields
        /// <summary>
        /// The Image whose sprite and enabled state Refresh changes; the sprite fields below are
        /// the per-type icons.
        /// </summary>
        public Image image;
        public Sprite textNode;
        public Sprite randomNode;
        public Sprite choiceNode;
        public Sprite variableNode;
        public Sprite conditionNode;
        public Sprite questNode;
        public Sprite techNode;
        public Sprite codeNode;
        #endregion
        #region MonoBehaviour Messages
        void Start() {
            image.enabled = false;
        }
        #endregion

        #region Public Methods
        public void Refresh() {
            // NodeType.None hides the image, and each listed type swaps in its sprite and shows
            // it. A type without a case here leaves the image as it was, so a new node type needs
            // both a sprite field and a case.
            switch (DialogueManager.Instance.CreatingNode) {
                case NodeType.None:
                    image.enabled = false;
                    break;
                case NodeType.TextNode:
                    image.sprite = textNode;
                    image.enabled = true;
                    break;
                case NodeType.RandomNode:
                    image.sprite = randomNode;
                    image.enabled = true;
                    break;
                case NodeType.ChoiceNode:
                    image.sprite = choiceNode;
                    image.enabled = true;
                    break;
                case NodeType.VariableNode:
                    image.sprite = variableNode;
                    image.enabled = true;
                    break;
                case NodeType.ConditionNode:
                    image.sprite = conditionNode;
                    image.enabled = true;
                    break;
                case NodeType.QuestNode:
                    image.sprite = questNode;
                    image.enabled = true;
                    break;
                case NodeType.TechNode:
                    image.sprite = techNode;
                    image.enabled = true;
                    break;
                case NodeType.CodeNode:
                    image.sprite = codeNode;
                    image.enabled = true;
                    break;
            }
        }
        #endregion
    }
}
