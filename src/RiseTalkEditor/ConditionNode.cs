/*
 * Node that tests a list of Expression rows joined by one operator, chosen in a dropdown where 0
 * means and and any other value means or; it can lead to a normal and a failure transition. The
 * first row is labelled if and the rest show the operator, relabelled when the operator changes or
 * a row is deleted. Handle show/hide also toggles the add button and every row's delete button,
 * and is passed on through its events. The binary data stores the operator, then the rows; the
 * runtime format also stores both target ids.
 */
using RiseUtils;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace RiseTalkEditor {
    public class ConditionNode : Node {
        #region Delegates
        public delegate void EmptyDelegate();
        #endregion

        #region Events
        public event EmptyDelegate ActivateHandlesEvent;
        public event EmptyDelegate DeactivateHandlesEvent;
        #endregion

        #region Public Fields
        public Expression expressionPrefab;
        public Button addExpressionButton;
        public Button failureTransitionButton;
        public RiseUtils.Dropdown expressionType;

        public List<Expression> expressions = new List<Expression>();
        #endregion

        #region Private Fields
        /// <summary>
        /// Set by Init so that Start does not fill the dropdown options again after Deserialize
        /// already did.
        /// </summary>
        bool initialized;
        #endregion

        #region MonoBehaviour Messages
        protected override void Start() {
            base.Start();
            if (!initialized)
                Init();
            // Keeps at least one expression unless Deserialize already added some.
            if (expressions.Count == 0)
                AddExpression();
            expressionType.onValueChanged.AddListener(UpdateExpressions);
            // Editing controls start hidden unless LeftControl is held.
            if (!Input.GetKey(KeyCode.LeftControl)) {
                DeactivateAddExpressionButton();
                DeactivateExpressionsDeleteButton();
            }
        }
        #endregion

        #region Public Methods
        private void Init () {
            initialized = true;
            // Option order fixes the meaning of Value: 0 is and, 1 is or.
            expressionType.SetOptions(new string[] { "and", "or" });
        }

        private void OnActivateHandles() {
            if (ActivateHandlesEvent != null)
                ActivateHandlesEvent();
        }

        private void OnDeactivateHandles() {
            if (DeactivateHandlesEvent != null)
                DeactivateHandlesEvent();
        }

        public override void ActivateHandles() {
            base.ActivateHandles();
            OnActivateHandles();
            ActivateAddExpressionButton();
            ActivateExpressionsDeleteButton();
        }

        public override void DeactivateHandles() {
            base.DeactivateHandles();
            OnDeactivateHandles();
            DeactivateAddExpressionButton();
            DeactivateExpressionsDeleteButton();
        }

        public void ActivateAddExpressionButton() {
            addExpressionButton.gameObject.SetActive(true);
        }

        public void DeactivateAddExpressionButton() {
            addExpressionButton.gameObject.SetActive(false);
        }

        public void ActivateExpressionsDeleteButton() {
            foreach (var expression in expressions) {
                expression.deleteButton.gameObject.SetActive(true);
            }
        }

        public void DeactivateExpressionsDeleteButton() {
            foreach (var expression in expressions) {
                expression.deleteButton.gameObject.SetActive(false);
            }
        }

        protected override void ActivateTransitionButton() {
            // Each button shows only while its kind of transition is missing, so through these
            // buttons the node gets at most one normal and one failure transition. For example,
            // with just a failure transition present, only the normal button appears.
            if (transitions.Count == 0) {
                transitionButton.gameObject.SetActive(true);
                failureTransitionButton.gameObject.SetActive(true);
            }
            else {
                bool normalTransition = false;
                bool failureTransition = false;
                for (int i = 0; i < transitions.Count; i++) {
                    if (transitions[i].IsFailure)
                        failureTransition = true;
                    else
                        normalTransition = true;
                }
                if (!normalTransition)
                    transitionButton.gameObject.SetActive(true);
                if (!failureTransition)
                    failureTransitionButton.gameObject.SetActive(true);
            }
        }

        protected override void DeactivateTransitionButton() {
            transitionButton.gameObject.SetActive(false);
            failureTransitionButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Overrides the colour used for transitions leaving this node.
        /// </summary>
        public override Color TransitionColor() {
            return new Color32(130, 189, 63, 255);
        }

        public void AddFailureTransition() {
            DialogueManager.Instance.CreateTransition(this, true);
        }

        public void AddExpressionFromButton() {
            AddExpression();
        }

        public Expression AddExpression() {
            Expression expression = Instantiate(expressionPrefab, transform, false);
            expression.conditionNode = this;
            // A new row gets the same label UpdateExpressions would give it at its position.
            if (expressions.Count == 0)
                expression.label.text = "if";
            else if (expressionType.Value == 0)
                expression.label.text = "and";
            else
                expression.label.text = "or";
            expressions.Add(expression);
            OnChanged();
            return expression;
        }

        public void DeleteExpression (Expression expression) {
            expressions.Remove(expression);
            Destroy(expression.gameObject);
            // Relabelling makes the next row the new if row when the first one is deleted.
            UpdateExpressions();
            // Destroy is deferred to the end of the frame, so OnChanged waits one frame for the
            // row to be gone.
            StartCoroutine(DelayOnChanged());
        }

        IEnumerator DelayOnChanged() {
            yield return null;
            OnChanged();
        }

        /// <summary>
        /// Matches the dropdown's onValueChanged signature. The index is ignored because the labels
        /// read expressionType.Value.
        /// </summary>
        public void UpdateExpressions(int index) {
            UpdateExpressions();
        }

        public void UpdateExpressions() {
            for (int i = 0; i < expressions.Count; i++) {
                if (i == 0)
                    expressions[i].label.text = "if";
                else if (expressionType.Value == 0)
                    expressions[i].label.text = "and";
                else
                    expressions[i].label.text = "or";
            }
        }

        public override void SerializeRTD(BinaryWriter writer) {
            base.SerializeRTD(writer);
            // Writes the operator, the expression count, then each expression; Deserialize reads
            // this order back.
            writer.Write(expressionType.Value);
            writer.Write(expressions.Count);
            foreach (var expression in expressions) {
                expression.SerializeRTD(writer);
            }
        }

        public override void SerializeRTBD(BinaryWriter writer) {
            writer.Write(id);
            writer.Write(expressionType.Value);
            // OrderBy puts non-failure transitions first, since false sorts before true, and
            // replaces the node's list with the sorted copy.
            if (transitions.Count > 1)
                transitions = transitions.OrderBy(t => t.IsFailure).ToList();
            // Two ids follow, the normal target and then the failure target, with -1 for a missing
            // one. For example, a single failure transition to node 7 writes -1, 7.
            if (transitions.Count == 0) {
                writer.Write(-1);
                writer.Write(-1);
            }
            else if (transitions.Count == 1) {
                if (transitions[0].IsFailure) {
                    writer.Write(-1);
                    writer.Write(transitions[0].To.id);
                }
                else {
                    writer.Write(transitions[0].To.id);
                    writer.Write(-1);
                }
            }
            else {
                writer.Write(transitions[0].To.id);
                writer.Write(transitions[1].To.id);
            }
            writer.Write(expressions.Count);
            foreach (var expression in expressions) {
                expression.SerializeRTBD(writer);
            }
            // Parameters follow as key and value pairs, with null written as an empty string.
            writer.Write(parameters.Count);
            for (int i = 0; i < parameters.Count; i++) {
                writer.Write(parameters[i].key ?? "");
                writer.Write(parameters[i].value ?? "");
            }
        }

        public override void Deserialize(BinaryReader reader) {
            base.Deserialize(reader);
            // Deserialize can run before Start, so the dropdown options are set up here before
            // Value is assigned.
            Init();
            expressionType.Value = reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) {
                AddExpression().Deserialize(reader);
            }
            StartCoroutine(DelayOnChanged());
        }
        #endregion
    }
}
