/*
 * Holds one stage reward: its type, an optional item with a quantity, a name and the ID of an
 * objective. SerializeRQBD and SerializeRQD write the same layout. DeserializeRQD reads it back in
 * that order and turns a nonzero item id into an item through ItemFactory.
 */
namespace RiseQuestEditor
{
    using System.IO;
    using RiseQuest;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;
    using RiseUtils;

    public class QuestReward
    {
        public RewardType type;
        public Item item = null;
        public int quantity = 1;

        public string name;

        public string objectiveID;

        public void SerializeRQBD(BinaryWriter writer)
        {
            writer.Write((byte)type);
            writer.Write(quantity);
            // 0 stands for no item, so DeserializeRQD leaves item null when it reads 0.
            if (item != null)
            {
                writer.Write(item.id);
            }
            else
            {
                writer.Write((int)0);
            }

            writer.Write(name ?? "");
            writer.Write(objectiveID ?? "");
        }

        public void SerializeRQD(BinaryWriter writer)
        {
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

            // Null strings are written as empty, so they come back as empty strings rather than
            // null.
            writer.Write(name ?? "");
            writer.Write(objectiveID ?? "");
        }

        public void DeserializeRQD(BinaryReader reader)
        {

            type = (RewardType)reader.ReadByte();
            quantity = reader.ReadInt32();
            int itemID = reader.ReadInt32();
            if (itemID != 0)
            {
                item = ItemFactory.CreateFromID(itemID);
            }

            name = reader.ReadString();
            objectiveID = reader.ReadString();
        }
    }
}
