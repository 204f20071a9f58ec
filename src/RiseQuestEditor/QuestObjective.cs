/*
 * Holds one objective of a quest stage: its name text per language, a type, an optional target
 * item or entity, a quantity, an event name and a flag. SerializeRQBD writes the fields without
 * any text, and SerializeLangData puts the name for one language into a stage's JSON object.
 * SerializeRQD writes everything, names included, and DeserializeRQD reads that same layout back
 * in the same order. Item and entity are stored by id with 0 meaning none. On load, a nonzero id
 * is turned back into an object through ItemFactory or the entity database.
 */
namespace RiseQuestEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using RiseQuest;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;
    using RiseUtils;

    public class QuestObjective
    {
        public string ID;
        /// <summary>
        /// Name text keyed by language. SerializeLangData looks up one key, and SerializeRQD writes
        /// every pair.
        /// </summary>
        public Dictionary<string, string> nameData = new Dictionary<string, string>();

        public bool optional = false;

        public ObjectiveType type;
        public Item item = null;
        public int quantity = 1;
        public EntityManager.EntityData entity = null;

        public string eventName;
        public bool boolValue = false;

        /// <summary>
        /// Writes ID, optional, type as one byte, quantity, item id, entity id, event name and
        /// flag, in that order. Names are left out of this layout.
        /// </summary>
        public void SerializeRQBD(BinaryWriter writer)
        {
            writer.Write(ID);
            writer.Write(optional);
            writer.Write((byte)type);
            writer.Write(quantity);
            if (item != null)
            {
                writer.Write(item.id);
            }
            else
            {
                writer.Write((int)0);
            }

            if (entity != null)
            {
                writer.Write(entity.id);
            }
            else
            {
                writer.Write((int)0);
            }
            writer.Write(eventName ?? "");
            writer.Write(boolValue);
        }

        /// <summary>
        /// Sets the name for lang on the stage object, under this objective's ID. A missing
        /// language is rethrown with the objective ID and language in the message, and the original
        /// exception is kept as the inner one.
        /// </summary>
        public void SerializeLangData(JObject stageJson, string lang)
        {
            try
            {
                stageJson[ID] = nameData[lang];
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new System.Collections.Generic.KeyNotFoundException("Objective " + ID + " name not found in language: " + lang, e);
            }
        }

        /// <summary>
        /// Layout read by DeserializeRQD: ID, the name count, that many key/value string pairs,
        /// then the same fields as SerializeRQBD. A change here must be mirrored there.
        /// </summary>
        public void SerializeRQD(BinaryWriter writer)
        {
            writer.Write(ID);

            writer.Write(nameData.Count);

            foreach (KeyValuePair<string, string> text in nameData)
            {
                writer.Write(text.Key);
                writer.Write(text.Value);
            }

            writer.Write(optional);
            writer.Write((byte)type);
            writer.Write(quantity);
            // 0 is written for a missing item, and DeserializeRQD treats 0 as no item. An item
            // whose id is 0 therefore reads back as null.
            if (item != null)
            {
                writer.Write(item.id);
            }
            else
            {
                writer.Write((int)0);
            }

            if (entity != null)
            {
                writer.Write(entity.id);
            }
            else
            {
                writer.Write((int)0);
            }
            // BinaryWriter cannot write a null string, so a null event name goes out as empty and
            // reads back as an empty string.
            writer.Write(eventName ?? "");
            writer.Write(boolValue);
        }

        public void DeserializeRQD(BinaryReader reader)
        {
            ID = reader.ReadString();
            int count = reader.ReadInt32();
            for (int j = 0; j < count; j++)
            {
                string nameLang = reader.ReadString();
                // Keys pt-BR and en-US are stored as brazilian and english, and any other key is
                // kept as read. Add throws if the key is already present, for example in a file
                // holding both en-US and english, or on an objective already filled.
                if (nameLang == "pt-BR") nameLang = "brazilian";
                if (nameLang == "en-US") nameLang = "english";

                nameData.Add(nameLang, reader.ReadString());
            }

            optional = reader.ReadBoolean();
            type = (ObjectiveType)reader.ReadByte();
            quantity = reader.ReadInt32();
            int itemID = reader.ReadInt32();
            if (itemID != 0)
            {
                item = ItemFactory.CreateFromID(itemID);
            }

            int entityID = reader.ReadInt32();
            if (entityID != 0)
            {
                entity = EntityManager.EntityDatabase.Instance.entities[entityID];
            }

            eventName = reader.ReadString();
            boolValue = reader.ReadBoolean();
        }
    }
}
