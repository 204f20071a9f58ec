using System;
using System.IO;
using System.Linq;
using GameHostProgram;
using RiseQuest;
using RiseTalk;
using UnityEngine;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
	public class EditorsTests
	{
		// Quest and dialogue exports are read by the game from StreamingAssets: the job tests point the game
		// (GAME_ASSETS) at a copy of Assets in a temporary folder and export into it.
		static void UseTempAssets()
		{
			Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			string source = Application.dataPath;
			string target = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid().ToString("N"));
			foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(source, target));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
				File.Copy(file, file.Replace(source, target));
			Environment.SetEnvironmentVariable("GAME_ASSETS", target);
		}

		static GameHost StartWithTempAssets(string scene)
		{
			UseTempAssets();
			return TestHost.Start(scene);
		}


		[Fact]
		public void QuestEditorExportIsReadByTheGamesQuestManager()
		{
			try
			{
				GameHost host = StartWithTempAssets("RiseQuest");
				string saves = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "quests");
				Directory.CreateDirectory(saves);
				Run(host, "click AddQuest", "type QuestViewer/QuestID well", "type QuestViewer/QuestName \"Find the well\"",
					"click AddStage", "type Stage/StageID search", "type Stage/Description/Text \"Look for the well\"",
					"click AddObjective", "type ObjectiveViewer(Clone)/ID drink", "type ObjectiveViewer(Clone)/Name \"Drink water\"",
					// The first stage is set when a quest is selected, here after saving and opening the quest file.
					"click Menu/Save", "type SaveWindow/Path \"" + saves + "\"", "type SaveWindow/FileName quests", "click SaveWindow/Confirm",
					"click Menu/Open", "type SaveWindow/Path \"" + saves + "\"", "click FileItem(Clone)", "click SaveWindow/Confirm",
					"click Quest(Clone)", "click Menu/Export", "type SaveWindow/Path \"" + Application.streamingAssetsPath + "\"", "click SaveWindow/Confirm");
				Assert.Contains("Exported", host.Screen("Messages"));

				RQ_QuestManager.Instance.Load();
				Assert.True(RQ_QuestManager.Instance.TryGetQuest("well", out RQ_Quest quest));
				Assert.Equal(2, RQ_QuestManager.Instance.version);
				Assert.Equal("Find the well", quest.Name);
				Assert.Equal("search", quest.firstStage.stageID);
				Assert.Equal("Look for the well", quest.firstStage.Description);
				RQ_Objective objective = quest.firstStage.objectives["drink"];
				Assert.Equal("Drink water", objective.Name);
				Assert.Equal(ObjectiveType.Collect, objective.type);
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		[Fact]
		public void DialogueEditorExportIsWalkedByTheGameWithAChoice()
		{
			try
			{
				GameHost host = StartWithTempAssets("RiseTalk");
				string saves = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "dialogues");
				Directory.CreateDirectory(saves);
				Run(host, "click NodeButtons/ChoiceNode", "click GridCanvas/Grid", "type ChoiceNode(Clone)/Choice(Clone)/Text \"Yes please\"",
					"click NodeButtons/TextNode", "click GridCanvas/Grid", "type TextNode(Clone)/Text \"Hello there\"",
					// Links are made holding Alt, which shows the nodes' link buttons.
					"key down LeftAlt", "frames 2", "click StartNode/AddTransition", "click ChoiceNode(Clone)",
					"click Choice(Clone)/AddTransition", "click TextNode(Clone)", "key up LeftAlt",
					"click Menu/Save", "type SaveWindow/Path \"" + saves + "\"", "type SaveWindow/FileName greet", "click SaveWindow/Confirm",
					"click Menu/Export", "type SaveWindow/Path \"" + Application.streamingAssetsPath + "\"", "click SaveWindow/Confirm");
				Assert.True(File.Exists(Path.Combine(saves, "greet.rtd")));

				RT_Dialogue dialogue = new RT_Dialogue();
				Assert.True(dialogue.Load("greet"));
				dialogue.Start();
				RT_ChoiceNode choice = Assert.IsType<RT_ChoiceNode>(dialogue.GetCurrentNode());
				Assert.Equal(new[] { "Yes please" }, choice.ChoicesAsString());
				dialogue.Continue(0);
				Assert.Equal("Hello there", Assert.IsType<RT_TextNode>(dialogue.GetCurrentNode()).Text);
				dialogue.Continue();
				Assert.Null(dialogue.GetCurrentNode());
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		[Fact]
		public void MapEditorTriggerIsSavedAndFoundAgainAfterReopening()
		{
			GameHost host = TestHost.Start("MapEditor");
			string maps = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "maps");
			Directory.CreateDirectory(maps);
			Run(host, "mouse move 400 300", "key down LeftControl", "key tap T", "key up LeftControl", "click TriggerViewer(Clone)",
				"click ActionInspector(Clone)/Content/Rows/Add", "click ActionViewer(Clone)/Type", "click ActionViewer(Clone)/TypeOptions/AddMessage",
				"type ActionViewer(Clone)/Value1/Field Hello",
				"click ConditionInspector(Clone)/Content/Rows/Add", "click ConditionViewer(Clone)/Type", "click ConditionViewer(Clone)/TypeOptions/Int",
				"type ConditionViewer(Clone)/Name gold", "click ConditionViewer(Clone)/Operator/Field", "click Operator/Options/>",
				"type ConditionViewer(Clone)/Value 3", "frames 2",
				"click TopBar/Save", "type SaveWindow/Path \"" + maps + "\"", "type SaveWindow/FileName island", "click SaveWindow/Confirm");
			Assert.True(File.Exists(Path.Combine(maps, "island.roam")));

			MapEditor.MapEditorManager editor = MapEditor.MapEditorManager.Instance;
			Run(host, "click TopBar/New");
			Assert.Empty(editor.triggers);
			Run(host, "click TopBar/Open", "type SaveWindow/Path \"" + maps + "\"", "click FileItem(Clone)", "click SaveWindow/Confirm");

			MapEditor.TriggerViewer trigger = Assert.Single(editor.triggers);
			EventAction action = Assert.Single(trigger.actions.actions);
			Assert.Equal(EventAction.ActionType.AddMessage, action.actionType);
			Assert.Equal("Hello", action.value1);
			Condition condition = Assert.Single(trigger.activationCondition.conditions);
			Assert.Equal(Condition.ConditionType.Int, condition.type);
			Assert.Equal("gold", condition.name);
			Assert.Equal(Condition.OperatorType.GreaterThan, condition.operatorType);
			Assert.Equal(3, condition.value1);
		}

		[Fact]
		public void MapEditorTogglesTriggersAndLightAndDragsAMarkerWithTheMouse()
		{
			GameHost host = TestHost.Start("MapEditor");
			MapEditor.MapEditorManager editor = MapEditor.MapEditorManager.Instance;
			Run(host, "mouse move 400 300", "key down LeftControl", "key tap T", "key up LeftControl");
			MapEditor.TriggerViewer trigger = Assert.Single(editor.triggers);
			Vector3 start = trigger.transform.position;
			Run(host, "mouse down", "frames 1", "mouse move 412 300", "frames 1", "mouse move 520 300", "frames 2", "mouse up", "frames 2");
			Assert.True(trigger.transform.position.x > start.x + 1f, "dragged to " + trigger.transform.position);
			Assert.False(Region.Instance.map.Saved);

			// Hidden triggers are neither drawn nor caught by the mouse.
			Run(host, "click TopBar/ToggleTrigger");
			Assert.Equal(0, editor.overlayCamera.cullingMask & (1 << LayerMask.NameToLayer("Trigger")));
			Vector3 moved = trigger.transform.position;
			Run(host, "mouse down", "frames 1", "mouse move 532 300", "frames 1", "mouse move 640 300", "frames 2", "mouse up", "frames 2");
			Assert.Equal(moved, trigger.transform.position);

			Run(host, "click TopBar/ToggleLight");
			Assert.False(Light2D.LightingSystem.Instance.renderObstacles);
			Assert.True(editor.maxAmbientLight.enabled);
			Run(host, "key tap L");
			Assert.True(Light2D.LightingSystem.Instance.renderObstacles);
			Assert.False(editor.maxAmbientLight.enabled);
		}

		[Fact]
		public void MapEditorAmbientIsChosenFromItsWindowInTheContextMenu()
		{
			GameHost host = TestHost.Start("MapEditor");
			Run(host, "key down LeftControl", "key tap Escape", "key up LeftControl", "click ContextButton(Clone)", "click SelectAmbientWindow/Cave");
			Assert.Equal("Cave", MapEditor.MapEditorManager.Instance.currentAmbient.id);
			Assert.DoesNotContain("SelectAmbientWindow", host.Screen());
		}

		// ---- Rules the jobs rest on ----

		/// <summary>A dialogue whose player values are held here instead of by the game's player.</summary>
		sealed class Values : RT_Dialogue
		{
			public override string GetString(string key) { return key == "name" ? "Ana" : ""; }
			public override int GetInt(string key) { return key == "gold" ? 5 : 0; }
			public override float GetFloat(string key) { return key == "heat" ? 1.5f : 0f; }
			public override bool GetBool(string key) { return key == "met"; }
		}

		static RT_Expression Variable(byte varType, string name, object value, string comparator)
		{
			return new RT_Expression { expressionType = 0, varType = varType, varName = name, varValue = value, comparator = comparator };
		}

		[Theory]
		[InlineData("=", 5, true)]
		[InlineData("!=", 5, false)]
		[InlineData(">", 4, true)]
		[InlineData(">", 5, false)]
		[InlineData("<", 6, true)]
		[InlineData(">=", 5, true)]
		[InlineData("<=", 4, false)]
		[InlineData("?", 5, true)]
		public void DialogueConditionComparesAnIntVariableByItsComparator(string comparator, int value, bool expected)
		{
			Assert.Equal(expected, Variable(2, "gold", value, comparator).Evaluate(new Values()));
		}

		[Theory]
		[InlineData(0, "name", "Ana", "=", true)]
		[InlineData(0, "name", "Ana", "!=", false)]
		[InlineData(1, "met", true, "=", true)]
		[InlineData(1, "met", true, "!=", false)]
		[InlineData(3, "heat", 1f, ">", true)]
		[InlineData(3, "heat", 1.5f, "<", false)]
		[InlineData(4, "gold", "", "=", false)]
		public void DialogueConditionReadsTheVariableOfItsKind(byte varType, string name, object value, string comparator, bool expected)
		{
			Assert.Equal(expected, Variable(varType, name, value, comparator).Evaluate(new Values()));
		}

		[Theory]
		[InlineData(0, new[] { true, true }, 10)]
		[InlineData(0, new[] { true, false }, 20)]
		[InlineData(0, new bool[0], 10)]
		[InlineData(1, new[] { false, true }, 10)]
		[InlineData(1, new[] { false, false }, 20)]
		[InlineData(1, new bool[0], 20)]
		public void ConditionNodeTakesTheTrueOrFalseLinkByAndOrOr(int andOr, bool[] results, int next)
		{
			RT_ConditionNode node = new RT_ConditionNode { dialogue = new Values(), expressionType = andOr, transitions = new[] { 10, 20 } };
			node.expressions = results.Select(r => Variable(2, "gold", r ? 5 : 4, "=")).ToArray();
			node.Execute();
			Assert.Equal(next, node.GetNextNode());
		}

		static void WriteAll(BinaryWriter w, object[] fields)
		{
			foreach (object f in fields)
			{
				if (f is string) w.Write((string)f);
				else if (f is bool) w.Write((bool)f);
				else if (f is int) w.Write((int)f);
				else if (f is float) w.Write((float)f);
				else w.Write((byte)f);
			}
		}

		/// <summary>Reads one action written in the given older layout; the bytes after it must still be in step.</summary>
		static EventAction LoadAction(byte version, EventAction.ActionType type, params object[] fields)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(version);
			w.Write("event");
			w.Write(1);
			w.Write(2);
			w.Write(1);
			w.Write((byte)type);
			WriteAll(w, fields);
			w.Write(12345);
			stream.Position = 0;
			BinaryReader r = new BinaryReader(stream);
			EventActionGroup group = EventActionGroup.LoadFromStream(r);
			Assert.Equal(12345, r.ReadInt32());
			Assert.Equal("event", group.name);
			Assert.Equal(new Vector2i(1, 2), group.root);
			return Assert.Single(group.actions);
		}

		[Fact]
		public void EventActionsOfOlderVersionsLoadWithTheirDefaults()
		{
			EventAction dialogue = LoadAction(2, EventAction.ActionType.StartDialogue, "npc", "greet");
			Assert.Equal(true, dialogue.value3);
			Assert.Null(dialogue.value4);
			dialogue = LoadAction(6, EventAction.ActionType.StartDialogue, "npc", "greet", false);
			Assert.Equal(false, dialogue.value3);
			Assert.Null(dialogue.value4);
			Assert.Equal(false, LoadAction(9, EventAction.ActionType.StartDialogue, "npc", "greet", true, false).value4);

			EventAction walk = LoadAction(1, EventAction.ActionType.Walk, "npc", 3, 4);
			Assert.Equal(new object[] { false, false }, new[] { walk.value2, walk.value3 });
			Assert.Equal(new Vector2i(3, 4), walk.pos1);
			walk = LoadAction(3, EventAction.ActionType.Walk, "npc", true, 3, 4);
			Assert.Equal(new object[] { true, false }, new[] { walk.value2, walk.value3 });

			EventAction camera = LoadAction(5, EventAction.ActionType.MoveCamera, 7, 8);
			Assert.Null(camera.value1);
			Assert.Equal(new Vector2i(7, 8), camera.pos1);
			Assert.Equal(2.5f, LoadAction(6, EventAction.ActionType.MoveCamera, 2.5f, 7, 8).value1);

			Assert.Equal(false, LoadAction(4, EventAction.ActionType.CutsceneMode, true).value3);
			Assert.Equal(false, LoadAction(7, EventAction.ActionType.PlayAnimation, "npc", "wave").value3);
			Assert.Equal("second", LoadAction(8, EventAction.ActionType.SetCheckpoint, "first", "second").value1);
			Assert.Equal("only", LoadAction(9, EventAction.ActionType.SetCheckpoint, "only").value1);
		}

		[Fact]
		public void ConditionsAreStoredWithOnlyTheValueTheirTypeHas()
		{
			ConditionGroup group = new ConditionGroup();
			group.conditions = new[]
			{
				new Condition { type = Condition.ConditionType.String, name = "greeting\r\n", value1 = "hel\nlo", operatorType = Condition.OperatorType.NotEquals },
				new Condition { type = Condition.ConditionType.HasQuest, name = "well", operatorType = Condition.OperatorType.NotEquals },
				new Condition { type = Condition.ConditionType.HasItem, name = "Apple", operatorType = Condition.OperatorType.GreaterOrEqual },
				new Condition { type = Condition.ConditionType.Float, name = "heat", value1 = 2.5f, operatorType = Condition.OperatorType.LessThan },
				new Condition { type = Condition.ConditionType.Time, name = "rest", value1 = true },
			};
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			group.SaveToStream(w);
			w.Write(12345);
			stream.Position = 0;
			BinaryReader r = new BinaryReader(stream);
			Condition[] read = ConditionGroup.LoadFromStream(r).conditions;
			Assert.Equal(12345, r.ReadInt32());

			Assert.Equal(new[] { "greeting", "well", "Apple", "heat", "rest" }, read.Select(c => c.name));
			Assert.Equal(new object[] { "hello", null, 0, 2.5f, true }, read.Select(c => c.value1));
			Assert.Equal(group.conditions.Select(c => c.operatorType), read.Select(c => c.operatorType));
		}

		[Fact]
		public void DialogueFilesOfVersionOneAndTextFallBackToEnglish()
		{
			try
			{
				UseTempAssets();
				string folder = Application.streamingAssetsPath;
				using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "old.rtbd"))))
				{
					w.Write(1);                             // version 1
					w.Write(1); w.Write("Bob");            // actors
					w.Write(3);
					w.Write("StartNode"); w.Write(4); w.Write(1); w.Write(7); w.Write(0);
					// A choice node of version 1: each choice has a string before its link.
					w.Write("ChoiceNode"); w.Write(7); w.Write("Bob"); w.Write(2);
					w.Write("old"); w.Write(false);
					w.Write("old"); w.Write(true); w.Write(9);
					w.Write(0);
					w.Write("TextNode"); w.Write(9); w.Write(0); w.Write(0); w.Write("Bob");
				}
				RT_Dialogue dialogue = new RT_Dialogue { currentLanguage = "pt" };
				Assert.False(dialogue.Load("old"));
				Assert.Equal(new[] { "Bob" }, dialogue.actors);

				Directory.CreateDirectory(Path.Combine(folder, "Lang", "en"));
				File.WriteAllText(Path.Combine(folder, "Lang", "en", "old.json"), "{ \"node7\": { \"choice0\": \"No\", \"choice1\": \"Yes\" }, \"node9\": \"Fine\" }");
				Assert.True(dialogue.Load("old"));
				dialogue.Start();
				RT_ChoiceNode choice = Assert.IsType<RT_ChoiceNode>(dialogue.GetCurrentNode());
				Assert.Equal(new[] { "No", "Yes" }, choice.ChoicesAsString());
				dialogue.Continue(1);
				Assert.Equal("Fine", Assert.IsType<RT_TextNode>(dialogue.GetCurrentNode()).Text);
				dialogue.Start();
				dialogue.Continue(0);
				Assert.Null(dialogue.GetCurrentNode());
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		[Fact]
		public void QuestStageCopiesTheDescriptionOfAnotherStage()
		{
			try
			{
				UseTempAssets();
				string folder = Application.streamingAssetsPath;
				using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "quests.rqbd"))))
				{
					w.Write(2);
					w.Write(1);
					w.Write("well"); w.Write("Main"); w.Write(2);
					// Stage "search": own description, one Kill objective, a variable and a reward.
					w.Write("search"); w.Write(false); w.Write(false); w.Write("");
					w.Write(1); w.Write("wolves"); w.Write(true); w.Write((byte)ObjectiveType.Kill); w.Write(3); w.Write(0); w.Write(12); w.Write(""); w.Write(false);
					w.Write(1); w.Write((byte)VariableType.Int); w.Write("found"); w.Write("0");
					w.Write(1); w.Write((byte)RewardType.Item); w.Write(2); w.Write(40); w.Write(""); w.Write("wolves");
					// Stage "return": copies the description of "search" and completes itself into "done".
					w.Write("return"); w.Write(true); w.Write("search"); w.Write(true); w.Write("done");
					w.Write(0); w.Write(0); w.Write(0);
					w.Write("search");
				}
				Directory.CreateDirectory(Path.Combine(folder, "Lang", "en"));
				File.WriteAllText(Path.Combine(folder, "Lang", "en", "quests.json"),
					"{ \"well\": { \"name\": \"The well\", \"search\": { \"description\": \"Find it\", \"wolves\": \"Kill wolves\" }, \"return\": { } } }");

				RQ_QuestManager.Instance.Load();
				Assert.True(RQ_QuestManager.Instance.TryGetQuest("well", out RQ_Quest quest));
				Assert.Equal("Main", quest.category);
				RQ_QuestStage search = quest.firstStage;
				RQ_Objective wolves = search.objectives["wolves"];
				Assert.Equal(new object[] { ObjectiveType.Kill, true, 3, 12, "Kill wolves" }, new object[] { wolves.type, wolves.optional, wolves.quantity, wolves.entityID, wolves.Name });
				Assert.Equal("0", search.variables["found"].value);
				Assert.Equal(40, Assert.Single(search.rewards).itemID);
				RQ_QuestStage back = quest.stages["return"];
				Assert.Equal("Find it", back.Description);
				Assert.True(back.autocomplete);
				Assert.Equal("done", back.autocompleteStageID);
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}
	}
}
