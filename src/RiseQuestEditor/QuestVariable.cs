/*
 * One named variable of a stage, with a type and a string value. SerializeRQBD refuses an empty
 * name or value with an exception naming the quest, while SerializeRQD writes nulls as empty
 * strings. DeserializeRQD reads type, name and value back in that order.
 */
namespace RiseQuestEditor
{
    using System;
    using System.IO;
    using RiseQuest;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;
    using RiseUtils;

    public class QuestVariable
    {
        public VariableType type;
        public string name;
        public string value;

        /// <summary>
        /// Each check runs after the bytes before it are written, so a thrown error leaves a partly
        /// written record in the stream.
        /// </summary>
        public void SerializeRQBD(BinaryWriter writer, Quest quest)
        {
            writer.Write((byte)type);
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception($"Error: Variable name must not be empty. From quest: {quest.questID}");
            }
            writer.Write(name);
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception($"Error: Variable value must not be empty. From quest: {quest.questID}");
            }
            writer.Write(value);
        }

        public void SerializeRQD(BinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write(name ?? "");
            writer.Write(value ?? "");
        }

        public void DeserializeRQD(BinaryReader reader)
        {
            type = (VariableType)reader.ReadByte();
            name = reader.ReadString();
            value = reader.ReadString();
        }
    }
}
