/*
 * Base component for a dialogue node on the editor grid. It holds the node's id, its outgoing
 * transitions and its key/value parameters, handles selection from pointer events, and shows or
 * hides its handle buttons. Selection changes go through DialogueManager, and the ignoreNext flag
 * with the ReallowSelect coroutine makes a single press select at most once. Deserialize registers
 * the node in DialogueManager.nodes under its id, and DoDelete removes it again. Both binary
 * writers begin with the id.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using RiseUtils;


namespace RiseTalkEditor
{
    public class Node : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public delegate void NodeChangeDelegate();
        /// <summary>
        /// Raised through OnChanged. NodeDrag.Move raises it after every move step.
        /// </summary>
        public event NodeChangeDelegate Changed;

        /// <summary>
        /// Key in DialogueManager.nodes. In SerializeRTBD, a transition target is written as the
        /// target node's id.
        /// </summary>
        public int id;
        public List<NodeTransition> transitions = new List<NodeTransition>();
        public List<StringTuple> parameters = new List<StringTuple>();
        public NodeDrag nodeDrag;
        public Image selection;
        public Button transitionButton;
        public Button deleteButton;
        public Button parameterButton;
        /// <summary>
        /// Set by Select and cleared one frame after a pointer up. In a press with Left Control
        /// held, OnPointerDown selects the node. The click in the same frame as the release then
        /// finds the flag still set and returns, so the node is not immediately toggled back out.
        /// </summary>
        bool ignoreNext = false;
        RectTransform rectTransform;

        /// <summary>
        /// Built from anchoredPosition and sizeDelta, the same values SerializeRTD writes and
        /// Deserialize restores.
        /// </summary>
        public Rect Rect
        {
            get
            {
                return new Rect(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y,
                    rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
            }
        }

        /// <summary>
        /// Caches the RectTransform, which Rect and Deserialize need.
        /// </summary>
        void Awake()
        {
            rectTransform = transform as RectTransform;
        }

        protected virtual void Start()
        {
            HideSelection();
            // Handles start hidden unless Left Alt is held when the node starts.
            if (!Input.GetKey(KeyCode.LeftAlt))
                DeactivateHandles();
        }


        public void AddTransition()
        {
            DialogueManager.Instance.CreateTransition(this, false);
        }

        public void AddParameter()
        {
            parameters.Add(new StringTuple());
        }

        /// <summary>
        /// List.RemoveAt throws ArgumentOutOfRangeException if index is outside the list.
        /// </summary>
        public void RemoveParameter(int index)
        {
            parameters.RemoveAt(index);
        }

        public void OpenParametersPanel()
        {
            ParametersPanel.Instance.Open(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Select();

            // extra timer to acommodate for the OnPointerUp call that's wrongly
            // reinabling select after its clicked
            StartCoroutine(ReallowSelect());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            StartCoroutine(ReallowSelect());
        }

        public void OnPointerDown(PointerEventData evendData)
        {
            // Any press on a node cancels a pending node creation from the grid.
            DialogueManager.Instance.CreatingNode = NodeType.None;

            // end new transition
            if (DialogueManager.Instance.IsMakingTransition)
                DialogueManager.Instance.MarkAsEndNode(this);

            // select only if selection is off
            if (!selection.enabled)
                Select();
        }

        /// <summary>
        /// Waits one frame, so a click arriving in the same frame as the release still sees
        /// ignoreNext set.
        /// </summary>
        IEnumerator ReallowSelect()
        {
            yield return null;
            ignoreNext = false;
        }

        public virtual Color TransitionColor()
        {
            return Color.white;
        }

        /// <summary>
        /// Shows this node's buttons and the delete button of each outgoing transition.
        /// </summary>
        public virtual void ActivateHandles()
        {
            ActivateTransitionButton();
            ActivateDeleteButton();
            ActivateParameterButton();
            foreach (var transition in transitions)
                transition.ActivateDeleteButton();
        }

        public virtual void DeactivateHandles()
        {
            DeactivateTransitionButton();
            DeactivateDeleteButton();
            DeactivateParameterButton();
            foreach (var transition in transitions)
                transition.DeactivateDeleteButton();
        }


        protected virtual void ActivateTransitionButton()
        {
            if (transitionButton)
                transitionButton.gameObject.SetActive(true);
        }

        protected virtual void DeactivateTransitionButton()
        {
            if (transitionButton)
                transitionButton.gameObject.SetActive(false);
        }

        protected virtual void ActivateDeleteButton()
        {
            if (deleteButton)
                deleteButton.gameObject.SetActive(true);
        }

        protected virtual void DeactivateDeleteButton()
        {
            if (deleteButton)
                deleteButton.gameObject.SetActive(false);
        }

        protected virtual void ActivateParameterButton()
        {
            if (parameterButton)
                parameterButton.gameObject.SetActive(true);
        }

        protected virtual void DeactivateParameterButton()
        {
            if (parameterButton)
                parameterButton.gameObject.SetActive(false);
        }

        public virtual void ShowSelection()
        {
            selection.enabled = true;
        }

        public virtual void HideSelection()
        {
            selection.enabled = false;
        }

        /// <summary>
        /// With Left Control held, the node is toggled in or out of the selection. Otherwise it
        /// becomes the only selected node.
        /// </summary>
        public virtual void Select()
        {
            if (ignoreNext)
                return;
            ignoreNext = true;

            if (Input.GetKey(KeyCode.LeftControl))
            { // add node to selection if control is held
                if (DialogueManager.Instance.IsNodeInSelection(this))
                    DialogueManager.Instance.RemoveSelectNode(this);
                else
                    DialogueManager.Instance.AddSelectNode(this);
            }
            else
            { // else clear selection and set this node as selected
                DialogueManager.Instance.SelectNode(this);
            }
        }

        /// <summary>
        /// Nothing is removed unless the user confirms, and confirming runs DoDelete.
        /// </summary>
        public void Delete()
        {
            Confirmation.Instance.Popup("Delete Node", "Are you sure you want to delete this node?",
            DoDelete, Confirmation.ButtonType.YesNo);
        }

        /// <summary>
        /// Removes the node's transitions, its id entry and its selection entry before the
        /// GameObject is destroyed, so DialogueManager keeps no reference to the node.
        /// </summary>
        void DoDelete()
        {
            DialogueManager.Instance.DeleteTransitionsWithNode(this);
            DialogueManager.Instance.nodes.Remove(id);
            DialogueManager.Instance.RemoveSelectNode(this);
            DialogueManager.Instance.SetAsUnsaved();
            Destroy(gameObject);
        }

        public void OnChanged()
        {
            if (Changed != null)
                Changed();
        }

        /// <summary>
        /// Writes the id, then x, y, width and height as floats, then the parameter count and each
        /// key and value, with null written as "". Deserialize reads the same order.
        /// </summary>
        public virtual void SerializeRTD(BinaryWriter writer)
        {
            writer.Write(id);

            var rect = Rect;
            writer.Write(rect.x);
            writer.Write(rect.y);
            writer.Write(rect.width);
            writer.Write(rect.height);

            writer.Write(parameters.Count);
            for (int i = 0; i < parameters.Count; i++)
            {
                writer.Write(parameters[i].key == null ? "" : parameters[i].key);
                writer.Write(parameters[i].value == null ? "" : parameters[i].value);
            }
        }

        /// <summary>
        /// Writes only the first transition: a flag of 1 followed by transitions[0].To.id, or a
        /// flag of 0 when there is none. A node with two transitions writes 1 and the first
        /// target's id.
        /// </summary>
        public virtual void SerializeRTBD(BinaryWriter writer)
        {
            writer.Write(id);
            if (transitions.Count > 0)
            {
                writer.Write(1);
                writer.Write(transitions[0].To.id);
            }
            else
                writer.Write(0);
            writer.Write(parameters.Count);
            for (int i = 0; i < parameters.Count; i++)
            {
                writer.Write(parameters[i].key == null ? "" : parameters[i].key);
                writer.Write(parameters[i].value == null ? "" : parameters[i].value);
            }
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public virtual void ExtractNodeText(JObject json, string lang) { }


        /// <summary>
        /// Read parameters are appended to the existing list, so it is expected to be empty before
        /// loading.
        /// </summary>
        public virtual void Deserialize(BinaryReader reader)
        {
            id = reader.ReadInt32();

            var pos = new Vector2();
            pos.x = reader.ReadSingle();
            pos.y = reader.ReadSingle();

            var size = new Vector2();
            size.x = reader.ReadSingle();
            size.y = reader.ReadSingle();

            // Files with a loaded version below 4 have no parameter block, so reading stops after
            // the size.
            if (RTDSerializer.loadedVersion >= 4)
            {
                int paramCount = reader.ReadInt32();
                for (int i = 0; i < paramCount; i++)
                    parameters.Add(new StringTuple(reader.ReadString(), reader.ReadString()));
            }

            rectTransform.anchoredPosition = pos;
            rectTransform.sizeDelta = size;

            // Adds this node to DialogueManager.nodes under the id just read.
            DialogueManager.Instance.nodes.Add(id, this);
        }
    }
}
