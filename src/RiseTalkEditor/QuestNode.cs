/*
 * Dialogue node that names a quest, an action chosen from a three-option dropdown and, for the
 * Change State action only, a stage ID. Init fills the dropdown and hooks its change event. Start
 * runs Init unless it has already run, and Deserialize runs it before restoring values. Both save
 * formats append the three fields after the base node data, in the order Deserialize reads them
 * back.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RiseTalkEditor
{
    public class QuestNode : Node
    {
        public TMP_InputField questID;
        public RiseUtils.Dropdown actionDropdown;
        public TMP_InputField stageID;
        public Color transitionColor;

        bool initialized;

        public override Color TransitionColor()
        {
            return transitionColor;
        }

        protected override void Start()
        {
            base.Start();
            if(!initialized)
                Init();
        }

        public void Init() {
            initialized = true;
            actionDropdown.SetOptions(new string[] { "Add Quest", "Change State", "Complete" });
            actionDropdown.onValueChanged.AddListener(OnActionChanged);
            stageID.gameObject.SetActive(false);
        }


        public void OnActionChanged(int value) {
            // Index 1 is Change State, the only action that uses a stage field.
            stageID.gameObject.SetActive(value == 1);
        }

        public override void SerializeRTD(BinaryWriter writer)
        {
            base.SerializeRTD(writer);
            writer.Write(questID.text ?? "");
            // RTD stores the action index as a 32-bit int, which matches ReadInt32 in Deserialize.
            // The RTBD export below stores it as a single byte.
            writer.Write(actionDropdown.Value);
            writer.Write(stageID.text ?? "");
        }

        public override void SerializeRTBD(BinaryWriter writer)
        {
            base.SerializeRTBD(writer);
            writer.Write(questID.text ?? "");
            writer.Write((byte)actionDropdown.Value);
            writer.Write(stageID.text ?? "");
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Init();
            questID.text = reader.ReadString();
            actionDropdown.Value = reader.ReadInt32();
            stageID.text = reader.ReadString();
        }
    }
}
