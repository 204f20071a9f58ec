/*
 * Node carrying one tech ID text field, saved after the base node data in both formats and read
 * back from the same position. Its transition button appears only while it has no outgoing
 * transition.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RiseTalkEditor
{
    public class TechNode : Node
    {
        public TMP_InputField techID;
        public Color transitionColor;

        bool initialized;

        public override Color TransitionColor()
        {
            return transitionColor;
        }

        public override void SerializeRTD(BinaryWriter writer)
        {
            base.SerializeRTD(writer);
            // A null text is written as an empty string, so a string is always there to read back.
            writer.Write(techID.text ?? "");
        }

        public override void SerializeRTBD(BinaryWriter writer)
        {
            base.SerializeRTBD(writer);
            writer.Write(techID.text ?? "");
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            techID.text = reader.ReadString();
        }

        protected override void ActivateTransitionButton() 
        {
            if(transitions.Count == 0)
                base.ActivateTransitionButton();
        }
    }
}
