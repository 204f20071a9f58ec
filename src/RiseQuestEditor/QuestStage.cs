/*
 * Models one quest stage: descriptions per language, whether the description is its own or taken
 * from another stage, an optional autocomplete target, and lists of objectives, variables and
 * rewards. Each serializer writes the stage's own fields, then each list as a count followed by
 * its items, and hands every item to that item's method for the same format. SerializeLangData
 * builds the stage's text JSON for one language. DeserializeRQD rebuilds a stage from what
 * SerializeRQD wrote. Name exposes stageID to dropdown lists.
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

    public class QuestStage : IDropdownItem
    {
        public string Name { get => stageID; }
        public enum DescriptionType
        {
            Unique,
            CopyStage
        }

        public string stageID;
        public Dictionary<string, string> description = new Dictionary<string, string>();
        public DescriptionType descriptionType = DescriptionType.Unique;
        public string copyStageID;
        public bool autocomplete = false;
        public string autocompleteStageID;

        public List<QuestObjective> objectives = new List<QuestObjective>();
        public List<QuestVariable> variables = new List<QuestVariable>();
        public List<QuestReward> rewards = new List<QuestReward>();


        /// <summary>
        /// Rejects a stage without an ID before anything is written, naming the quest in the
        /// message. The flag written next is true only for CopyStage, and only then does
        /// copyStageID follow it.
        /// </summary>
        public void SerializeRQBD(BinaryWriter writer, Quest quest)
        {
            if (string.IsNullOrEmpty(stageID))
            {
                throw new Exception($"Error: StageID must not be empty. From quest: {quest.questID}");
            }
            writer.Write(stageID);

            if (descriptionType == DescriptionType.CopyStage)
            {
                writer.Write(true);
                writer.Write(copyStageID);
            }
            else
            {
                writer.Write(false);
            }

            writer.Write(autocomplete);
            writer.Write(autocompleteStageID ?? "");

            writer.Write(objectives.Count);
            for (int i = 0; i < objectives.Count; i++)
            {
                objectives[i].SerializeRQBD(writer);
            }

            writer.Write(variables.Count);
            for (int i = 0; i < variables.Count; i++)
            {
                variables[i].SerializeRQBD(writer, quest);
            }

            writer.Write(rewards.Count);
            for (int i = 0; i < rewards.Count; i++)
            {
                rewards[i].SerializeRQBD(writer);
            }
        }
        /// <summary>
        /// Builds one JSON object per stage and stores it on questJson under stageID, so of two
        /// stages sharing an ID only the last one remains. A description is looked up only for
        /// Unique stages. A CopyStage stage gets an object holding just its objective names, one
        /// property per objective ID.
        /// </summary>
        public void SerializeLangData(JObject questJson, string lang)
        {
            JObject stage = new JObject();
            if (descriptionType == DescriptionType.Unique)
            {
                try
                {
                    stage["description"] = description[lang];

                }
                catch (KeyNotFoundException e)
                {
                    throw new KeyNotFoundException("Quest Stage " + stageID + " doesn't have description in language: " + lang, e);
                }
            }

            for (int i = 0; i < objectives.Count; ++i)
            {
                objectives[i].SerializeLangData(stage, lang);
            }
            questJson[stageID] = stage;
        }
        /// <summary>
        /// Unlike SerializeRQBD, this writes the description type as a byte and copyStageID in
        /// every case, followed by all description pairs. DeserializeRQD must read in exactly this
        /// order.
        /// </summary>
        public void SerializeRQD(BinaryWriter writer)
        {
            writer.Write(stageID ?? "");
            writer.Write((byte)descriptionType);
            writer.Write(copyStageID ?? "");

            writer.Write(description.Count);

            foreach (KeyValuePair<string, string> text in description)
            {
                writer.Write(text.Key);
                writer.Write(text.Value);
            }

            writer.Write(autocomplete);
            writer.Write(autocompleteStageID ?? "");

            writer.Write(objectives.Count);
            foreach (QuestObjective objective in objectives)
            {
                objective.SerializeRQD(writer);
            }

            writer.Write(variables.Count);
            foreach (QuestVariable variable in variables)
            {
                variable.SerializeRQD(writer);
            }

            writer.Write(rewards.Count);
            foreach (QuestReward reward in rewards)
            {
                reward.SerializeRQD(writer);
            }
        }

        public void DeserializeRQD(BinaryReader reader)
        {
            stageID = reader.ReadString();
            descriptionType = (DescriptionType)reader.ReadByte();
            copyStageID = reader.ReadString();
            int count;
            {
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string nameLang = reader.ReadString();
                    // Same key renaming as in QuestObjective: pt-BR becomes brazilian and en-US
                    // becomes english. Add throws if the renamed key already exists.
                    if (nameLang == "pt-BR") nameLang = "brazilian";
                    if (nameLang == "en-US") nameLang = "english";

                    description.Add(nameLang, reader.ReadString());
                }
            }

            autocomplete = reader.ReadBoolean();
            autocompleteStageID = reader.ReadString();

            // count is reused for each list. The lists are appended to, so this expects a newly
            // created stage; every item is built new and filled from the reader.
            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                QuestObjective objective = new QuestObjective();
                objective.DeserializeRQD(reader);
                objectives.Add(objective);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                QuestVariable variable = new QuestVariable();
                variable.DeserializeRQD(reader);
                variables.Add(variable);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                QuestReward reward = new QuestReward();
                reward.DeserializeRQD(reader);
                rewards.Add(reward);
            }
        }
    }
}
