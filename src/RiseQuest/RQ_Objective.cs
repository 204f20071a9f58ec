/*
 * Static definition of one objective, read from a binary stream field by field. Its type decides
 * which of quantity, itemID, entityID, eventName and boolValue ObjectiveStatus consults, yet all
 * of them are always read.
 */
using System.IO;

namespace RiseQuest
{
    public struct RQ_Objective
    {
        public RQ_QuestStage questStage;

        public string objectiveID;
        public bool optional;
        public ObjectiveType type;

        public int quantity;
        public int itemID;
        public int entityID;
        public string eventName;
        public bool boolValue;

        public string Name
        {
            get
            {
                // Looked up in the language data by quest ID, then stage ID, then objective ID.
                return RQ_QuestManager.Instance.langData[questStage.quest.questID][questStage.stageID][objectiveID].ToString();
            }
        }

        public static RQ_Objective Deserialize(BinaryReader reader, RQ_QuestStage questStage)
        {
            RQ_Objective o = new RQ_Objective();
            o.questStage = questStage;

            o.objectiveID = reader.ReadString();
            o.optional = reader.ReadBoolean();
            // The type is stored as a single byte and cast to ObjectiveType.
            o.type = (ObjectiveType)reader.ReadByte();

            o.quantity = reader.ReadInt32();
            o.itemID = reader.ReadInt32();
            o.entityID = reader.ReadInt32();
            o.eventName = reader.ReadString();
            o.boolValue = reader.ReadBoolean();

            return o;
        }
    }
}
