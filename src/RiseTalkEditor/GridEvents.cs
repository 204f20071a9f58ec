/*
 * Handles pointer input on the empty editor grid. Releasing the right button cancels any pending
 * node creation and opens a context menu whose items call DialogueManager's creators. Releasing
 * the left button creates whichever node type DialogueManager.CreatingNode holds, then clears the
 * selection unless Left Control is held. Pressing the left button cancels any transition being
 * drawn. All the state involved lives in DialogueManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using RiseUtils;


namespace RiseTalkEditor
{
    public class GridEvents : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                DialogueManager.Instance.CreatingNode = NodeType.None; // cancel node creation

                // open context menu
                RiseUtils.ContextMenu.Instance.Clear();
                // The menu offers seven node kinds. A tech node is not among them and is only
                // created through the pending CreatingNode path below.
                RiseUtils.ContextMenu.Instance.AddItem("Create Text Node", DialogueManager.Instance.CreateTextNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Choice Node", DialogueManager.Instance.CreateChoiceNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Random Node", DialogueManager.Instance.CreateRandomNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Variable Node", DialogueManager.Instance.CreateVariableNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Condition Node", DialogueManager.Instance.CreateConditionNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Quest Node", DialogueManager.Instance.CreateQuestNode);
                RiseUtils.ContextMenu.Instance.AddItem("Create Code Node", DialogueManager.Instance.CreateCodeNode);
                RiseUtils.ContextMenu.Instance.Show();
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Each case updates DialogueManager's context mouse position before calling the
                // same creator the context menu uses. NodeType.None, or any type without a case,
                // creates nothing.
                switch (DialogueManager.Instance.CreatingNode)
                {
                    case NodeType.TextNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateTextNode();
                        break;
                    case NodeType.RandomNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateRandomNode();
                        break;
                    case NodeType.ChoiceNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateChoiceNode();
                        break;
                    case NodeType.VariableNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateVariableNode();
                        break;
                    case NodeType.ConditionNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateConditionNode();
                        break;
                    case NodeType.QuestNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateQuestNode();
                        break;
                    case NodeType.TechNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateTechNode();
                        break;
                    case NodeType.CodeNode:
                        DialogueManager.Instance.UpdateContextMousePosition();
                        DialogueManager.Instance.CreateCodeNode();
                        break;
                }

                // Clicking the empty grid clears the selection even right after a node was
                // created. Holding Left Control keeps the selection, matching the way Node.Select
                // uses Control to add nodes.
                if (!Input.GetKey(KeyCode.LeftControl))
                    DialogueManager.Instance.SelectNode((Node)null);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button cancels a transition in progress. A right press lets the
            // context menu open without touching it.
            if (eventData.button == PointerEventData.InputButton.Left)
                DialogueManager.Instance.CancelTransition();
        }
    }
}
