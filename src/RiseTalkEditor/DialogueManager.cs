/*
 * Runs a node-graph dialogue editor: it owns every node and transition on the grid canvas and
 * turns mouse and keyboard input into node creation, linking, selection and dragging. Nodes live
 * in the nodes dictionary under integer ids from a running counter, and each transition is kept in
 * the outgoing list of its From node. Node-creation methods, transition methods and drag handlers
 * all mark the dialogue unsaved. Save, load, new and quit check that flag first and may ask to
 * save; file work goes to two serializers, with one format for save/open and one for export.
 */
using RiseUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RiseTalkEditor
{
    /// <summary>
    /// Scene-wide editor controller, reached through the static Instance set in Awake.
    /// </summary>
    public class DialogueManager : MonoBehaviour
    {
        public RiseUtilsManager riseUtilsManager;

        /// <summary>
        /// A fixed scale factor exposed to other code; nothing in this class reads it.
        /// </summary>
        public const float canvasScale = 0.01217f;

        /// <summary>
        /// Derived from savePath, which every save and load sets to the chosen file.
        /// </summary>
        [HideInInspector] public string saveName;
        /// <summary>
        /// Empty means the dialogue has no file yet, so Save and the SaveAnd* methods open a file
        /// picker instead of writing.
        /// </summary>
        [HideInInspector] public string savePath;

        /// <summary>
        /// Offset added to the mouse x and subtracted from its y in MouseRect.
        /// </summary>
        public float gridRadius;

        public Canvas uiCanvas;
        public Canvas gridCanvas;

        public RectTransform nodesTransform;
        public RectTransform transitionsTransform;

        /// <summary>
        /// Replaced by a new instance in DoNewDialogue; at startup it is the scene's existing start
        /// node and gets the first id.
        /// </summary>
        public StartNode startNode;

        public CreatingNodeIcon creatingNodeIcon;

        [Header("Prefabs")]
        public NodeTransition transitionPrefab;
        public StartNode startNodePrefab;
        public TextNode textNodePrefab;
        public RandomNode randomNodePrefab;
        public ChoiceNode choiceNodePrefab;
        public VariableNode variableNodePrefab;
        public ConditionNode conditionNodePrefab;
        public QuestNode questNodePrefab;
        public TechNode techNodePrefab;
        public CodeNode codeNodePrefab;

        [Header("Side Panels")]
        public ActorsPanel actorsPanel;

        /// <summary>
        /// Every node on the grid, keyed by its id; transitions made from ids look up both ends
        /// here.
        /// </summary>
        public Dictionary<int, Node> nodes = new Dictionary<int, Node>();

        /// <summary>
        /// False until the end of the Start coroutine, and again after any edit until the next
        /// save, load or new dialogue.
        /// </summary>
        private bool saved = false;
        /// <summary>
        /// The setter also refreshes creatingNodeIcon, so assigning None, as Escape and every
        /// Create*Node do, updates the icon too.
        /// </summary>
        public NodeType CreatingNode
        {
            get { return creatingNode; }
            set 
            { 
                creatingNode = value;
                creatingNodeIcon.Refresh();
            }
        }
        private NodeType creatingNode;

        private List<Node> selectedNodes = new List<Node>();
        public List<Node> SelectedNodes
        {
            get { return selectedNodes; }
            set { selectedNodes = value; } 
        }

        public bool IsMakingTransition
        {
            get { return makingTransition != null; }
        }

        /// <summary>
        /// Mouse position in the grid canvas's unscaled local units as a zero-size rect; e.g. world
        /// mouse (2, 3), scale 0.5 and gridRadius 10 give (2/0.5 + 10, 3/0.5 - 10) = (14, -4).
        /// </summary>
        public Rect MouseRect
        {
            get {
                Vector2 mouse = GetGridMousePosition();

                mouse.x = mouse.x / gridCanvas.transform.localScale.x + (gridRadius);
                mouse.y = mouse.y / gridCanvas.transform.localScale.y - (gridRadius);

                return new Rect(mouse, Vector2.zero);
            }
        }


        RTDSerializer rtdSerializer;
        RTBDSerializer rtbdSerializer;

        /// <summary>
        /// Spawn point for nodes, captured by UpdateContextMousePosition and not re-read at
        /// creation time.
        /// </summary>
        Vector2 mousePos;

        /// <summary>
        /// Next id to hand out; always above every id in nodes after a load.
        /// </summary>
        int nodeCounter;

        /// <summary>
        /// Alt state from the previous frame, so handles toggle only when the key changes state,
        /// not every frame it is held.
        /// </summary>
        bool altLastFrame;

        /// <summary>
        /// The transition being drawn from a node, which follows the mouse until MarkAsEndNode or
        /// CancelTransition.
        /// </summary>
        NodeTransition makingTransition;

        public static DialogueManager Instance
        {
            get { return instance; }
        }

        static DialogueManager instance;
        /// <summary>
        /// Set just before Application.Quit so the next WantsToQuit call returns true without
        /// asking again.
        /// </summary>
        private bool forceQuitting;

        public bool Saved
        {
            get { return saved; }
        }

        #region Functions

        public void SetAsUnsaved()
        {
            saved = false;
        }

        /// <summary>
        /// Runs as a coroutine: it registers the scene's start node, creates both serializers, and
        /// shrinks the window by 4 pixels each way for one frame before restoring the size read at
        /// the start.
        /// </summary>
        private IEnumerator Start()
        {
            startNode.id = GenerateNodeID();
            nodes.Add(startNode.id, startNode);

            rtdSerializer = new RTDSerializer();
            rtbdSerializer = new RTBDSerializer();

            int width = Screen.width;
            int height = Screen.height;
            Screen.SetResolution(width - 4, height - 4, Screen.fullScreen);

            yield return null;

            Screen.SetResolution(width, height, Screen.fullScreen);

            // Adds an InputManager only if none exists in the scene, so there is never a second
            // one from here.
            if (FindObjectOfType<InputManager>() == null)
            {
                GameObject go = new GameObject("InputManager");
                go.AddComponent<InputManager>();
            }

            // Set last, so Saved reads false while this coroutine is still running.
            saved = true;
        }
        /// <summary>
        /// Handles per-frame input: clears non-text focus, moves any transition being drawn,
        /// toggles node handles with Left Alt, cancels node placement with Escape and saves on
        /// Ctrl+S.
        /// </summary>
        private void Update()
        {
            RemoveSelection();

            if (makingTransition != null)
            {
                makingTransition.UpdateTransition();
            }

            // Handles stay off while a transition is being drawn; if one starts while Alt is held,
            // the else branch turns them off.
            if (Input.GetKey(KeyCode.LeftAlt) && !IsMakingTransition)
            {
                if (!altLastFrame)
                {
                    altLastFrame = true;
                    foreach (Node node in nodes.Values)
                    {
                        node.ActivateHandles();
                    }
                }
            }
            else
            {
                if (altLastFrame)
                {
                    altLastFrame = false;
                    foreach (Node node in nodes.Values)
                    {
                        node.DeactivateHandles();
                    }
                }
            }


            if ((Input.GetKey(KeyCode.Escape)))
            {
                if (CreatingNode != NodeType.None)
                    CreatingNode = NodeType.None;
            }

            // GetKeyDown on S makes this fire once per press, even with Control held.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
            {
                Save();
            }
        }

        /// <summary>
        /// Clears UI focus unless it is on a TMP input field, so clicked buttons lose focus but
        /// text fields keep the cursor.
        /// </summary>
        public void RemoveSelection()
        {
            if (EventSystem.current.currentSelectedGameObject != null &&
                EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() == null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Stores the grid mouse position for later use; the Create*Node methods place their node
        /// at this stored point, not at the current cursor.
        /// </summary>
        public void UpdateContextMousePosition()
        {
            mousePos = GetGridMousePosition();
        }

        public void StartCreatingTextNode()
        {
            CreatingNode = NodeType.TextNode;
        }
        public void StartCreatingRandomNode()
        {
            CreatingNode = NodeType.RandomNode;
        }
        public void StartCreatingChoiceNode()
        {
            CreatingNode = NodeType.ChoiceNode;
        }
        public void StartCreatingVariableNode()
        {
            CreatingNode = NodeType.VariableNode;
        }
        public void StartCreatingConditionNode()
        {
            CreatingNode = NodeType.ConditionNode;
        }
        public void StartCreatingQuestNode()
        {
            CreatingNode = NodeType.QuestNode;
        }
        public void StartCreatingTechNode()
        {
            CreatingNode = NodeType.TechNode;
        }
        public void StartCreatingCodeNode()
        {
            CreatingNode = NodeType.CodeNode;
        }
        /// <summary>
        /// Each Create*Node method ends placement mode, spawns its prefab at the stored mousePos
        /// under nodesTransform, gives it a fresh id, registers it and marks the dialogue unsaved.
        /// </summary>
        public void CreateTextNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(textNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateRandomNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(randomNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateChoiceNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(choiceNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateVariableNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(variableNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateConditionNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(conditionNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateQuestNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(questNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateTechNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(techNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }
        public void CreateCodeNode()
        {
            CreatingNode = NodeType.None;

            Node newNode = Instantiate(codeNodePrefab, mousePos, Quaternion.identity, nodesTransform);
            newNode.id = GenerateNodeID();
            nodes.Add(newNode.id, newNode);

            SetAsUnsaved();
        }

        /// <summary>
        /// Only spawns the prefab matching the type; it does not set an id, add the node to nodes
        /// or mark unsaved, so the caller must do that. Unmatched or null types log an error and
        /// return null.
        /// </summary>
        public Node CreateNode(Type type)
        {
            if (type == typeof(TextNode))
                return Instantiate(textNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(ChoiceNode))
                return Instantiate(choiceNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(RandomNode))
                return Instantiate(randomNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(VariableNode))
                return Instantiate(variableNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(ConditionNode))
                return Instantiate(conditionNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(QuestNode))
                return Instantiate(questNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(TechNode))
                return Instantiate(techNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(CodeNode))
                return Instantiate(codeNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == typeof(StartNode))
                return Instantiate(startNodePrefab, mousePos, Quaternion.identity, nodesTransform);

            if (type == null)
                Debug.LogError("Node not created. Type is null.");
            else
                Debug.LogError("Node not created. Type: " + type);

            return null;
        }
        /// <summary>
        /// Starts drawing a transition from a node; it is not added to from.transitions until
        /// MarkAsEndNode, and CancelTransition destroys it.
        /// </summary>
        public void CreateTransition(Node from, bool isFailure)
        {
            makingTransition = Instantiate(transitionPrefab, transitionsTransform, false);

            makingTransition.From = from;
            makingTransition.IsFailure = isFailure;
        }

        /// <summary>
        /// Builds a finished transition straight from ids; the dictionary indexer throws if either
        /// id is missing from nodes.
        /// </summary>
        public void CreateTransition(int idFrom, int idTo, bool isFailure)
        {
            NodeTransition nt = Instantiate(transitionPrefab, transitionsTransform, false);

            nt.From = nodes[idFrom];
            nt.To = nodes[idTo];
            nt.IsFailure = isFailure;
            nt.From.transitions.Add(nt);

            SetAsUnsaved();
        }

        /// <summary>
        /// Like the first CreateTransition but tied to one of a choice node's choices; it sets no
        /// failure flag.
        /// </summary>
        public void CreateChoiceTransition(ChoiceNode from, Choice choice)
        {
            makingTransition = Instantiate(transitionPrefab, transitionsTransform, false);

            makingTransition.Choice = choice;
            makingTransition.From = from;
        }

        /// <summary>
        /// idChoice is an index into the from node's choices list; a from node that is not a
        /// ChoiceNode makes the cast yield null.
        /// </summary>
        public void CreateChoiceTransition(int idFrom, int idTo, int idChoice)
        {
            NodeTransition nt = Instantiate(transitionPrefab, transitionsTransform, false);

            nt.Choice = (nodes[idFrom] as ChoiceNode).choices[idChoice];
            nt.From = nodes[idFrom];
            nt.To = nodes[idTo];
            nt.From.transitions.Add(nt);

            SetAsUnsaved();
        }

        /// <summary>
        /// Converts the screen mouse point into the UI canvas's local rect space, then back to
        /// world space so it can be compared with transform positions.
        /// </summary>
        public Vector3 GetUIMousePosition()
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(uiCanvas.transform as RectTransform, Input.mousePosition, uiCanvas.worldCamera, out pos);

            return uiCanvas.transform.TransformPoint(pos);
        }
        public Vector3 GetGridMousePosition()
        {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(gridCanvas.transform as RectTransform, Input.mousePosition, gridCanvas.worldCamera, out pos);

            return gridCanvas.transform.TransformPoint(pos);
        }

        /// <summary>
        /// Ends the transition being drawn: sets its target, adds it to the source node's outgoing
        /// list and clears makingTransition.
        /// </summary>
        public void MarkAsEndNode(Node to)
        {
            if (makingTransition != null)
                makingTransition.To = to;

            makingTransition.From.transitions.Add(makingTransition);
            makingTransition = null;

            SetAsUnsaved();
        }
        public void CancelTransition()
        {
            if (makingTransition != null)
            {
                Destroy(makingTransition.gameObject);
                makingTransition = null;
            }
        }

        /// <summary>
        /// With unsaved changes, Yes saves and then starts a new dialogue, and No discards the
        /// changes and starts one.
        /// </summary>
        public void NewDialogue()
        {
            if (saved)
            {
                DoNewDialogue();
                return;
            }

            Confirmation.Instance.Popup("New", "Do you want to save the current dialogue before create a new one?",
                () => SaveAndNew(), DoNewDialogue, Confirmation.ButtonType.YesNo);
        }
        /// <summary>
        /// Clear resets the counter, so the new start node gets id 0; the dialogue counts as saved
        /// since there is nothing to lose.
        /// </summary>
        public void DoNewDialogue()
        {
            Clear();

            savePath = "";
            saveName = "";

            startNode = Instantiate(startNodePrefab, nodesTransform);
            startNode.id = GenerateNodeID();
            nodes.Add(startNode.id, startNode);

            saved = true;
        }

        /// <summary>
        /// With no file yet, the picker is opened for an rtd file and DoSave runs when one is
        /// chosen; otherwise it writes to the current file.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(savePath))
            {
                SaveWindow.Instance.Popup(SaveWindow.Type.Save, "rtd", DoSave);
                return;
            }

            DoSave(savePath);
        }
        public void SaveAndLoad()
        {
            if (string.IsNullOrEmpty(savePath))
            {
                SaveWindow.Instance.Popup(SaveWindow.Type.Save, "rtd", DoSaveAndLoad);
                return;
            }

            DoSaveAndLoad(savePath);
        }
        public void SaveAndNew()
        {
            if (string.IsNullOrEmpty(savePath))
            {
                SaveWindow.Instance.Popup(SaveWindow.Type.Save, "rtd", DoSaveAndNew);
                return;
            }

            DoSaveAndNew(savePath);
        }
        public void SaveAndQuit()
        {
            if (string.IsNullOrEmpty(savePath))
            {
                SaveWindow.Instance.Popup(SaveWindow.Type.Save, "rtd", DoSaveAndQuit);
                return;
            }

            DoSaveAndQuit(savePath);
        }
        /// <summary>
        /// Each Do* save records the path and its bare name, e.g. dialogs/intro.rtd gives saveName
        /// intro, writes the file and sets saved.
        /// </summary>
        private void DoSave(string path)
        {
            savePath = path;
            saveName = Path.GetFileNameWithoutExtension(savePath);

            rtdSerializer.Save(path);

            saved = true;

            MessageManager.Instance.AddMessage("Saved");
        }
        private void DoSaveAndLoad(string path)
        {
            savePath = path;
            saveName = Path.GetFileNameWithoutExtension(savePath);

            rtdSerializer.Save(path);

            saved = true;

            MessageManager.Instance.AddMessage("Saved");

            LoadPopup();
        }
        private void DoSaveAndNew(string path)
        {
            savePath = path;
            saveName = Path.GetFileNameWithoutExtension(savePath);

            rtdSerializer.Save(path);

            saved = true;

            MessageManager.Instance.AddMessage("Saved");

            DoNewDialogue();
        }
        /// <summary>
        /// Quits through ForceQuit, so WantsToQuit lets the quit through without a second prompt.
        /// </summary>
        private void DoSaveAndQuit(string path)
        {
            savePath = path;
            saveName = Path.GetFileNameWithoutExtension(savePath);

            rtdSerializer.Save(path);

            saved = true;

            ForceQuit();
        }

        /// <summary>
        /// Always opens the picker and never changes savePath or the saved flag, so an export does
        /// not count as a save.
        /// </summary>
        public void Export()
        {
            SaveWindow.Instance.Popup(SaveWindow.Type.Export, "", DoExport);
        }
        private void DoExport(string path)
        {
            rtbdSerializer.Save(path);

            MessageManager.Instance.AddMessage("Exported");
        }

        /// <summary>
        /// Same prompt flow as NewDialogue, but it ends in the open-file picker.
        /// </summary>
        public void Load()
        {
            if (saved)
            {
                LoadPopup();
                return;
            }

            Confirmation.Instance.Popup("Open", "Do you want to save the current dialogue before open a new one?",
                () => SaveAndLoad(), LoadPopup, Confirmation.ButtonType.YesNo);
        }
        public void LoadPopup()
        {
            SaveWindow.Instance.Popup(SaveWindow.Type.Open, "rtd", DoLoad);
        }
        /// <summary>
        /// Clears the editor, loads the file, then moves the counter past the loaded ids so new
        /// nodes cannot reuse one.
        /// </summary>
        private void DoLoad(string path)
        {
            Clear();

            savePath = path;
            saveName = Path.GetFileNameWithoutExtension(savePath);

            rtdSerializer.Load(path);
            UpdateNodeCounter();

            saved = true;
        }
        /// <summary>
        /// Destroys all node objects and every child of transitionsTransform, clears the
        /// collections and the linked panels, and resets the id counter to 0.
        /// </summary>
        public void Clear()
        {
            foreach (var node in nodes.Values)
            {
                Destroy(node.gameObject);
            }
            // Walks the children from last to first.
            for (int i = transitionsTransform.childCount - 1; i >= 0; --i)
            {
                Destroy(transitionsTransform.GetChild(i).gameObject);
            }

            nodes.Clear();
            selectedNodes.Clear();
            riseUtilsManager.Clear();
            actorsPanel.Clear();

            nodeCounter = 0;
        }

        /// <summary>
        /// Removes every transition into or out of the node, scanning all nodes' outgoing lists.
        /// </summary>
        public void DeleteTransitionsWithNode(Node node)
        {
            foreach (var n in nodes.Values)
            {
                // Backward loop so RemoveAt does not shift the entries still to be visited.
                for (int i = n.transitions.Count - 1; i >= 0; i--)
                {
                    if (n.transitions[i].To == node || n.transitions[i].From == node)
                    {
                        Destroy(n.transitions[i].gameObject);

                        n.transitions.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Post-increment: returns the current counter, then bumps it, so ids run 0, 1, 2...
        /// </summary>
        private int GenerateNodeID()
        {
            return nodeCounter++;
        }
        /// <summary>
        /// Sets the counter to one more than the largest id in nodes; e.g. ids {0, 3, 7} give 8,
        /// and an empty dictionary gives 0.
        /// </summary>
        private void UpdateNodeCounter()
        {
            nodeCounter = 0;

            if (nodes.Count == 0)
                return;

            foreach (int id in nodes.Keys)
            {
                if (id >= nodeCounter)
                    nodeCounter = id + 1;
            }
        }

        /// <summary>
        /// Replaces the selection: hides every current highlight, then selects the one node; a null
        /// node leaves nothing selected.
        /// </summary>
        public void SelectNode(Node node)
        {
            foreach (var n in selectedNodes)
                n.HideSelection();

            selectedNodes.Clear();

            AddSelectNode(node);
        }
        public void AddSelectNode(Node node)
        {
            if (node != null)
            {
                selectedNodes.Add(node);
                node.ShowSelection();
            }
        }
        /// <summary>
        /// The node is un-highlighted even if it was not in the selection.
        /// </summary>
        public void RemoveSelectNode(Node node)
        {
            selectedNodes.Remove(node);
            node.HideSelection();
        }
        public bool IsNodeInSelection(Node node)
        {
            if (selectedNodes.Contains(node)) return true;
            return false;
        }

        /// <summary>
        /// Must run before OnDragSelection: each selected node stores its offset from the mouse so
        /// the group keeps its layout while moving.
        /// </summary>
        public void OnBeginDragSelection()
        {
            foreach (var node in selectedNodes)
                node.nodeDrag.CalculateDifference();
        }
        /// <summary>
        /// Hides the context menu, moves each selected node to the mouse plus its stored offset,
        /// and marks unsaved on every drag step.
        /// </summary>
        public void OnDragSelection()
        {
            RiseUtils.ContextMenu.Instance.Hide();
            foreach (var node in selectedNodes)
                node.nodeDrag.Move();

            SetAsUnsaved();
        }
        #endregion

        /// <summary>
        /// Stops this object's coroutines, then returns true only if there is nothing to save or a
        /// forced quit is under way. Otherwise it shows a save prompt offering SaveAndQuit or
        /// ForceQuit and returns false.
        /// </summary>
        public bool WantsToQuit()
        {
            StopAllCoroutines();

            if (saved || forceQuitting) return true;

            Confirmation.Instance.Popup("Quit", "Do you want to save the current dialogue before quitting?", 
                SaveAndQuit, ForceQuit, Confirmation.ButtonType.YesNo);

            return false;
        }
        public void ForceQuit()
        {
            forceQuitting = true;
            Application.Quit();
        }

        #region Singleton
        /// <summary>
        /// Keeps the first instance; any later DialogueManager destroys its whole GameObject and
        /// leaves Instance unchanged.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }
        #endregion
    }
}
