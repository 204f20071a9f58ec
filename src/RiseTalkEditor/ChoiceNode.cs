/*
 * Dialogue node that offers a list of Choice answers, each with its own outgoing transition. It
 * creates choices from a prefab, keeps at least one, and passes handle show/hide on to every
 * choice through its events. Deleting a choice also removes that choice's transitions. Its binary
 * data adds the actor name and the choices after the base node data, and Deserialize reads them
 * back in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace RiseTalkEditor {
    public class ChoiceNode : Node {
        #region Delegates
        public delegate void EmptyDelegate();
        #endregion

        #region Events
        public event EmptyDelegate ActivateHandlesEvent;
        public event EmptyDelegate DeactivateHandlesEvent;
        #endregion

        #region Public Fields
        public Choice choicePrefab;
        public Button addChoiceButton;

        public List<Choice> choices = new List<Choice>();
        #endregion

        #region MonoBehaviour Messages
        /// <summary>
        /// Deserialize can add choices before Start runs, so the default empty choice is added only
        /// when none exist yet.
        /// </summary>
        protected override void Start() {
            base.Start();
            if (!Input.GetKey(KeyCode.LeftControl)) {
                DeactivateAddChoiceButton();
            }
            if (choices.Count == 0)
                AddChoice();
        }

        private void OnActivateHandles() {
            if (ActivateHandlesEvent != null)
                ActivateHandlesEvent();
        }

        private void OnDeactivateHandles() {
            if (DeactivateHandlesEvent != null)
                DeactivateHandlesEvent();
        }
        #endregion

        #region Public Methods
        public override void ActivateHandles() {
            base.ActivateHandles();
            OnActivateHandles();
            ActivateAddChoiceButton();
        }

        public override void DeactivateHandles() {
            base.DeactivateHandles();
            OnDeactivateHandles();
            DeactivateAddChoiceButton();
        }

        public void ActivateAddChoiceButton() {
            addChoiceButton.gameObject.SetActive(true);
        }

        public void DeactivateAddChoiceButton() {
            addChoiceButton.gameObject.SetActive(false);
        }

        protected override void ActivateTransitionButton() {
            // Do nothing since choices have their own transition buttons
        }

        protected override void DeactivateTransitionButton() {
            // Do nothing since choices have their own transition buttons
        }

        public bool HaveTransition (Choice choice) {
            foreach (var transition in transitions) {
                if (transition.Choice == choice)
                    return true;
            }
            return false;
        }

        public void AddChoiceFromButton() {
            AddChoice();
        }

        public Choice AddChoice() {
            // choiceNode is set right after instantiation, before the new choice's Start
            // subscribes to this node's events.
            Choice choice = Instantiate(choicePrefab, transform, false);
            choice.choiceNode = this;
            choices.Add(choice);
            OnChanged();
            return choice;
        }

        public void DeleteChoice(Choice choice) {
            choices.Remove(choice);
            // Deletes any transition connected to choice
            for (int i = transitions.Count - 1; i >= 0; i--) {
                if (transitions[i].Choice == choice) {
                    Destroy(transitions[i].gameObject);
                    transitions.RemoveAt(i);
                }
            }
            Destroy(choice.gameObject);
            // Destroy takes effect only at the end of the frame, so OnChanged waits a frame for
            // the removed choice to be gone.
            StartCoroutine(DelayOnChanged());
        }

        IEnumerator DelayOnChanged() {
            yield return null;
            OnChanged();
        }

        public override void SerializeRTD(BinaryWriter writer) {
            base.SerializeRTD(writer);
            writer.Write(((ActorSelector)nodeDrag).actor.Name);
            writer.Write(choices.Count);
            foreach (var choice in choices) {
                choice.SerializeRTD(writer);
            }
        }

        /// <summary>
        /// The runtime format starts with the node id, the actor name and the choice count. Then
        /// comes one transition record per choice, then the parameters as key and value strings,
        /// with null written as empty.
        /// </summary>
        public override void SerializeRTBD(BinaryWriter writer) {
            writer.Write(id);
            writer.Write(((ActorSelector)nodeDrag).actor.Name);
            writer.Write(choices.Count);
            foreach (var choice in choices) {
                choice.SerializeRTBD(writer);
            }
            writer.Write(parameters.Count);
            for (int i = 0; i < parameters.Count; i++) {
                writer.Write(parameters[i].key ?? "");
                writer.Write(parameters[i].value ?? "");
            }
        }

        public override void ExtractNodeText(JObject json, string lang) {
            // Produces "node<id>": { "choice0": ..., "choice1": ... }, holding the trimmed text of
            // each choice in that language.
            var jsonNode = new JObject();
            for (int i = 0; i < choices.Count; i++) {
                choices[i].ExtractText(id, i, jsonNode, lang);
            }
            json["node" + id] = jsonNode;
        }

        public override void Deserialize(BinaryReader reader) {
            // After the base data come the actor name, looked up through the actors panel, then
            // the choice count and each choice's texts.
            base.Deserialize(reader);
            ((ActorSelector)nodeDrag).SelectActor(DialogueManager.Instance.actorsPanel.GetActor(reader.ReadString()));
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) {
                AddChoice().Deserialize(reader);
            }
            // OnChanged is again deferred by a frame, after all loaded choices are added.
            StartCoroutine(DelayOnChanged());
        }
        #endregion
    }
}
