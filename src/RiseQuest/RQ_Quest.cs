/*
 * Quest definition read from a binary stream: ID, category, a count-prefixed list of stages, then
 * the ID of the first stage. The first-stage ID must name one of the stages just read.
 */
using System.Collections.Generic;
using System.IO;

namespace RiseQuest
{
    public class RQ_Quest
    {
        public string questID;
        public string category;

        public Dictionary<string, RQ_QuestStage> stages = new Dictionary<string, RQ_QuestStage>();
        public RQ_QuestStage firstStage;

        public string Name
        {
            get
            {
                // Looked up in the language data under the quest ID and the "name" key.
                return RQ_QuestManager.Instance.langData[questID]["name"].ToString();
            }
        }

        public static RQ_Quest Deserialize(BinaryReader reader)
        {
            RQ_Quest q = new RQ_Quest();
            q.questID = reader.ReadString();
            q.category = reader.ReadString();

            int stageCount = reader.ReadInt32();
            for (int i = 0; i < stageCount; i++)
            {
                RQ_QuestStage qs = RQ_QuestStage.Deserialize(reader, q);
                // Stage IDs must be unique within a quest, because Dictionary.Add throws on a
                // duplicate key.
                q.stages.Add(qs.stageID, qs);
            }

            // The indexer throws KeyNotFoundException if the stored ID is not among the stages.
            q.firstStage = q.stages[reader.ReadString()];
            return q;
        }

        public bool HasStage(string stageID)
        {
            return stages.ContainsKey(stageID);
        }
    }
}
