using System.IO;

namespace RiseTalk
{
    /// <summary>
    /// Adds a quest to the player, moves it to a stage or completes it.
    /// </summary>
    public class RT_Quest : RT_Node
    {
        public string questID;
        /// <summary>
        /// 0 = Add Quest, 1 = Change State, 2 = Complete, as the editor's dropdown.
        /// </summary>
        public byte action;
        public string stageID;

        public override void Execute()
        {
            switch (action)
            {
                case 0:
                    GameManager.Instance.player.AddQuest(questID);
                    break;
                case 1:
                    GameManager.Instance.player.ChangeQuestStage(questID, stageID);
                    break;
                case 2:
                    GameManager.Instance.player.CompleteQuest(questID);
                    break;
            }
        }

        /// <summary>
        /// Reads QuestNode.SerializeRTBD: the base fields, quest id, action byte, stage id.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            questID = reader.ReadString();
            action = reader.ReadByte();
            stageID = reader.ReadString();
        }
    }
}
