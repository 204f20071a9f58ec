/*
 * Dialogue line spoken by an actor, holding its text per language in data while the input field
 * shows only the current language. Edits are stored when editing ends. Language switches announced
 * by RiseUtilsManager reload both the field and a reference panel that shows the reference
 * language's text during editing. The project format saves the actor name and every language pair.
 * The export keeps only the actor name in binary and emits the text per language as JSON.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RiseTalkEditor
{
    public class TextNode : Node
    {
        public TMP_InputField text;
        public RectTransform reference;
        public TMP_InputField referenceInput;
        public TextMeshProUGUI actor;
        public Image header;
        /// <summary>
        /// Maps a language name to its text, with one entry per language the node has text in.
        /// </summary>
        public Dictionary<string, string> data = new Dictionary<string, string>();

        protected override void Start()
        {
            base.Start();
            // Subscribed here and removed in OnDestroy, so the node follows language switches only
            // while it exists.
            RiseUtils.RiseUtilsManager.Instance.OnLanguageChanged.AddListener(UpdateLanguage);
            RiseUtils.RiseUtilsManager.Instance.OnRefLanguageChanged.AddListener(UpdateReference);
            reference.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            RiseUtils.RiseUtilsManager.Instance.OnLanguageChanged.RemoveListener(UpdateLanguage);
            RiseUtils.RiseUtilsManager.Instance.OnRefLanguageChanged.RemoveListener(UpdateReference);
        }

        public void OnTextSelect() {
            // The reference panel is shown only when it is enabled, the editing language differs
            // from the reference language and there is reference text to show.
            if (RiseUtils.RiseUtilsManager.Instance.ShowReference && 
                RiseUtils.RiseUtilsManager.Instance.CurrentLanguage != RiseUtils.RiseUtilsManager.Instance.ReferenceLanguage &&
                !string.IsNullOrEmpty(referenceInput.text))
                reference.gameObject.SetActive(true);
        }
        public void OnTextDeselect() {
            reference.gameObject.SetActive(false);
        }

        public void EndTextEdit() {
            string currentLang = RiseUtils.RiseUtilsManager.Instance.CurrentLanguage;

            // Adds or overwrites the current language's entry, so an emptied field stores an empty
            // string rather than removing the entry.
            if (data.ContainsKey(currentLang))
                data[currentLang] = text.text;
            else
                data.Add(currentLang, text.text);

            DialogueManager.Instance.SetAsUnsaved();
        }

        public void UpdateLanguage()
        {
            string currentLang = RiseUtils.RiseUtilsManager.Instance.CurrentLanguage;

            // A language with no entry shows an empty field.
            if (data.ContainsKey(currentLang))
                text.text = data[currentLang];
            else
                text.text = "";
            
            UpdateReference();
        }

        public void UpdateReference()
        {
            string referenceLang = RiseUtils.RiseUtilsManager.Instance.ReferenceLanguage;

            if (data.ContainsKey(referenceLang))
                referenceInput.text = data[referenceLang];
            else
                referenceInput.text = "";
        }

        protected override void ActivateTransitionButton()
        {
            if(transitions.Count == 0)
                base.ActivateTransitionButton();
        }

        #region Serialization

        public override void SerializeRTD(BinaryWriter writer)
        {
            base.SerializeRTD(writer);
            // nodeDrag must be an ActorSelector with an actor. The name is how Deserialize finds
            // that actor again.
            writer.Write((nodeDrag as ActorSelector).actor.Name);
            writer.Write(data.Count);
            foreach (KeyValuePair<string, string> pair in data) {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        public override void SerializeRTBD(BinaryWriter writer)
        {
            base.SerializeRTBD(writer);
            writer.Write((nodeDrag as ActorSelector).actor.Name);
        }

        public override void ExtractNodeText(JObject json, string lang)
        {
            if (data.TryGetValue(lang, out string text))
            {
                // The key is "node" plus the id (node 7 gives node7), and the text is trimmed of
                // surrounding whitespace. No key is added when the language has no text.
                json["node" + id] = text.Trim();
            }
        }

        public override void Deserialize(BinaryReader reader) {
            // After the base data comes the actor name, which is resolved against actors the RTD
            // loader has already read.
            base.Deserialize(reader);
            (nodeDrag as ActorSelector).SelectActor(DialogueManager.Instance.actorsPanel.GetActor(reader.ReadString()));
            int dataCount = reader.ReadInt32();
            // Versions above 4 store language names as keys directly. Older files are read with
            // en-US and pt-BR renamed to english and brazilian, and other keys are kept as they
            // are.
            if (RTDSerializer.loadedVersion > 4) {
                for (int i = 0; i < dataCount; i++) {
                    data.Add(reader.ReadString(), reader.ReadString());
                }
            } else {
                for (int i = 0; i < dataCount; i++) {
                    string lang = reader.ReadString();
                    if (lang == "en-US")
                        lang = "english";
                    else if (lang == "pt-BR")
                        lang = "brazilian";
                    data.Add(lang, reader.ReadString());
                }
            }
            // Shows the loaded text for the current language and the reference language.
            UpdateLanguage();
            UpdateReference();
        }

        #endregion Serialization
    }
}
