using System.Collections.Generic;
using System.IO;

namespace RiseQuest
{
	/// <summary>
	/// Represents a quest stage in the game.
	/// </summary>
	public class RQ_QuestStage
	{
		/// <summary>
		/// The quest who owns this stage.
		/// </summary>
		public RQ_Quest quest;

		/// <summary>
		/// The stage ID.
		/// </summary>
		public string stageID;

		/// <summary>
		/// Whether the stage should be completed automatically.
		/// </summary>
		public bool autocomplete;

		/// <summary>
		/// The stage id to stage when automatic completing is set to true.
		/// </summary>
		public string autocompleteStageID;

		/// <summary>
		/// The rewards of this stage.
		/// </summary>
		public RQ_Reward[] rewards;

		/// <summary>
		/// The variables of this stage.
		/// </summary>
		public Dictionary<string, RQ_Variable> variables = new Dictionary<string, RQ_Variable>();

		/// <summary>
		/// The objectives of this stage.
		/// </summary>
		public Dictionary<string, RQ_Objective> objectives = new Dictionary<string, RQ_Objective>();

		private bool copyStageDescription;
		private string copyStageID;

		/// <summary>
		/// Field order must match the exporter: id, copy flag, optional copy id, autocomplete flag
		/// and id, objectives, variables, then rewards.
		/// </summary>
		public static RQ_QuestStage Deserialize(BinaryReader reader, RQ_Quest quest)
		{
			RQ_QuestStage stage = new RQ_QuestStage();
			stage.quest = quest;
			stage.stageID = reader.ReadString();
			stage.copyStageDescription = reader.ReadBoolean();
			// copyStageID is only present in the stream when the flag is set; reading it
			// unconditionally would shift every later field.
			if (stage.copyStageDescription)
				stage.copyStageID = reader.ReadString();
			stage.autocomplete = reader.ReadBoolean();
			stage.autocompleteStageID = reader.ReadString();

			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				RQ_Objective objective = RQ_Objective.Deserialize(reader, stage);
				// A duplicate objective ID or variable name makes Dictionary.Add throw.
				stage.objectives.Add(objective.objectiveID, objective);
			}

			count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				RQ_Variable variable = RQ_Variable.Deserialize(reader);
				stage.variables.Add(variable.name, variable);
			}

			stage.rewards = new RQ_Reward[reader.ReadInt32()];
			for (int i = 0; i < stage.rewards.Length; i++)
				stage.rewards[i] = RQ_Reward.Deserialize(reader);

			return stage;
		}

		private const string l_description = "description";
		/// <summary>
		/// Looks up langData[questID][stageID]["description"], or the copied stage's entry when
		/// copying is set; throws if langData or any key is missing.
		/// </summary>
		public string Description
		{
			get
			{
				if (copyStageDescription)
					return RQ_QuestManager.Instance.langData[quest.questID][copyStageID][l_description].ToString();
				else
					return RQ_QuestManager.Instance.langData[quest.questID][stageID][l_description].ToString();
			}
		}
	}
}
