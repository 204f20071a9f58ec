/*
 * Node whose payload is a block of code text. The text is written after the base node data in both
 * binary formats and read back in the same order. Edits mark the dialogue unsaved, and the node
 * grows to fit the input field.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseTalkEditor {
    public class CodeNode : Node {
        #region Public Fields
        public TMP_InputField codeInput;
        #endregion

        #region Public Methods
        public override void SerializeRTD(BinaryWriter writer) {
            base.SerializeRTD(writer);
            writer.Write(codeInput.text);
        }

        public override void SerializeRTBD(BinaryWriter writer) {
            base.SerializeRTBD(writer);
            writer.Write(codeInput.text);
        }

        public override void Deserialize(BinaryReader reader) {
            base.Deserialize(reader);

            codeInput.text = reader.ReadString();
        }

        public void OnEndEdit() {
            DialogueManager.Instance.SetAsUnsaved();
        }

        public void OnValueChanged(string value) {
            RectTransform rt = transform as RectTransform;
            // Rebuilding first makes rt.rect current. The node only grows to the input's height
            // and never shrinks.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            if (rt.rect.height < (codeInput.transform as RectTransform).rect.height) {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (codeInput.transform as RectTransform).rect.height);
            }
        }
        #endregion
    }
}
