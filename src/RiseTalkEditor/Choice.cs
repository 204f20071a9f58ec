/*
 * Holds one answer of a choice node as text per language, keyed by language code in data. The
 * input field shows the current language's entry, and an optional popup shows the reference
 * language's entry; both refresh when the language events fire. The choice also shows or hides its
 * own transition and delete buttons when its node raises its handle events. It writes its texts
 * and its outgoing transition into the two binary formats and into a JSON text export.
 */
using System.Collections.Generic;
using System.IO;
using RiseUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace RiseTalkEditor {
    public class Choice : MonoBehaviour {
        #region Public Fields
        [HideInInspector]
        public ChoiceNode choiceNode;

        public TMP_InputField text;
        public Button deleteButton;
        public Button transitionButton;
        public RectTransform reference;
        public TMP_InputField referenceInput;

        public Dictionary<string, string> data = new Dictionary<string, string>();
        #endregion

        #region MonoBehaviour Messages
        /// <summary>
        /// choiceNode must be set before Start runs, since both subscriptions go through it.
        /// </summary>
        void Start () {
            choiceNode.ActivateHandlesEvent += ActivateHandles;
            choiceNode.DeactivateHandlesEvent += DeactivateHandles;
            // Handles start hidden unless LeftControl is held while the choice is created.
            if (!Input.GetKey(KeyCode.LeftControl)) {
                DeactivateHandles();
            }
            RiseUtilsManager.Instance.OnLanguageChanged.AddListener(UpdateLanguage);
            RiseUtilsManager.Instance.OnRefLanguageChanged.AddListener(UpdateReference);
            reference.gameObject.SetActive(false);
        }
        #endregion

        #region Public Methods
        public void AddTransition() {
            DialogueManager.Instance.CreateChoiceTransition(choiceNode, this);
        }

        public void Delete() {
            choiceNode.DeleteChoice(this);
        }

        public void OnTextSelect() {
            // The reference popup appears only when references are enabled, the reference language
            // differs from the current one, and there is reference text to show.
            if (RiseUtilsManager.Instance.ShowReference && 
                RiseUtilsManager.Instance.CurrentLanguage != RiseUtilsManager.Instance.ReferenceLanguage &&
                !string.IsNullOrEmpty(referenceInput.text)) {
                reference.gameObject.SetActive(true);
            }
        }

        public void OnTextDeselect() {
            reference.gameObject.SetActive(false);
        }

        /// <summary>
        /// Saves the edited text under the current language, overwriting any earlier entry.
        /// </summary>
        public void EndTextEdit() {
            var lang = RiseUtilsManager.Instance.CurrentLanguage;
            if (data.ContainsKey(lang))
                data[lang] = text.text;
            else
                data.Add(lang, text.text);
        }

        public void UpdateLanguage() {
            var lang = RiseUtilsManager.Instance.CurrentLanguage;
            if (data.ContainsKey(lang))
                text.text = data[lang];
            else
                text.text = "";
            UpdateReference();
        }

        public void UpdateReference() {
            var lang = RiseUtilsManager.Instance.ReferenceLanguage;
            if (data.ContainsKey(lang))
                referenceInput.text = data[lang];
            else
                referenceInput.text = "";
        }

        public float GetHeight() {
            // If Normalize maps -rectHeight..0 linearly onto 0..1, a choice at posY -50 in a
            // parent 200 high gives 1 - 0.75 = 0.25. The result is its distance from the top as a
            // fraction of the parent height.
            float rectHeight = (transform.parent as RectTransform).sizeDelta.y;
            float posY = (transform as RectTransform).anchoredPosition.y;
            return 1 - Utils.Normalize(posY, -rectHeight, 0);
        }

        public void ActivateHandles() {
            ActivateTransitionButton();
            ActivateDeleteButton();
        }

        public void DeactivateHandles() {
            DeactivateTransitionButton();
            DeactivateDeleteButton();
        }

        public void ActivateTransitionButton() {
            // The button stays hidden once this choice already leads somewhere, so each choice
            // gets at most one transition through it.
            if (!choiceNode.HaveTransition(this))
                transitionButton.gameObject.SetActive(true);
        }

        public void DeactivateTransitionButton() {
            transitionButton.gameObject.SetActive(false);
        }

        public void ActivateDeleteButton() {
            deleteButton.gameObject.SetActive(true);
        }

        public void DeactivateDeleteButton() {
            deleteButton.gameObject.SetActive(false);
        }

        public void SerializeRTD(BinaryWriter writer) {
            // Layout is the entry count, then key and value strings in dictionary order.
            // Deserialize reads the same layout back.
            writer.Write(data.Count);
            foreach (var pair in data) {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        public void SerializeRTBD(BinaryWriter writer) {
            // Writes true and the target node id for the first transition leaving this choice, or
            // false when it has none.
            for (int i = 0; i < choiceNode.transitions.Count; i++) {
                if (choiceNode.transitions[i].Choice == this) {
                    writer.Write(true);
                    writer.Write(choiceNode.transitions[i].To.id);
                    return;
                }
            }
            writer.Write(false);
        }

        public void ExtractText(int nodeID, int choiceIndex, JObject jsonNode, string lang) {
            // A language with no entry adds no key, so the JSON for a node can skip choice
            // indices.
            if (data.TryGetValue(lang, out string txt)) {
                jsonNode["choice" + choiceIndex] = txt.Trim();
            }
        }

        public void Deserialize(BinaryReader reader) {
            int count = reader.ReadInt32();
            // Files from version 4 and earlier stored en-US and pt-BR, which are renamed to the
            // current codes on load. Other codes pass through unchanged.
            if (RTDSerializer.loadedVersion > 4) {
                for (int i = 0; i < count; i++) {
                    data.Add(reader.ReadString(), reader.ReadString());
                }
            }
            // Updates language code from old rtd file
            else {
                for (int i = 0; i < count; i++) {
                    string lang = reader.ReadString();
                    if (lang == "en-US")
                        lang = "english";
                    else if (lang == "pt-BR")
                        lang = "brazilian";
                    data.Add(lang, reader.ReadString());
                }
            }
            UpdateLanguage();
            UpdateReference();
        }
        #endregion

        #region Event Handlers
        void OnDestroy () {
            choiceNode.ActivateHandlesEvent -= ActivateHandles;
            choiceNode.DeactivateHandlesEvent -= DeactivateHandles;
            RiseUtilsManager.Instance.OnLanguageChanged.RemoveListener(UpdateLanguage);
            RiseUtilsManager.Instance.OnRefLanguageChanged.RemoveListener(UpdateReference);
        }
        #endregion
    }
}
