/*
 * Drives the quest, dialogue and map editors through scripted input, then checks that what they
 * save or export is read back correctly by the game. It also pins down the loaders and evaluators
 * those jobs rely on. Each editor job starts a scene with StartWithTempAssets and issues Run
 * commands that name UI objects by path. It then asserts on the host's screen text or on live
 * singletons such as GameManager, Region and MapEditorManager. The rule tests build dialogue
 * expressions, event actions, conditions and binary dialogue and quest files, either in memory or
 * in the temporary folder, and read them back through the game's own loaders.
 */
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
		// Quest, dialogue and map files are read by the game from StreamingAssets: the job tests point the game (GAME_ASSETS)
		// at a copy of Assets in a temporary folder and save or export into it.
		static GameHost StartWithTempAssets(string scene)
		{
			// Called before TestHost.Start so the scene that starts already sees the copied
			// assets; every caller clears GAME_ASSETS again in a finally block.
			UseTempAssets();
			return TestHost.Start(scene);
		}


		[Fact]
		public void QuestEditorQuestExportedRightAfterItIsMadeIsAddedInTheGameAndCompletes()
		{
			// The finally resets GAME_ASSETS even when an assertion fails, so a failing job does
			// not leave later tests pointed at its temporary folder.
			try
			{
				GameHost host = StartWithTempAssets("RiseQuest");
				// One stage, done when its Kill objective is: kill a bear; the reward is two cooked meat.
				Run(host, "click AddQuest", "type QuestViewer/QuestID hunt", "type QuestViewer/QuestName \"Bear hunt\"",
					"click AddStage", "type Stage/StageID kill", "type Stage/Description/Text \"Hunt a bear\"",
					"click Stage/Autocomplete", "type Stage/CompleteStage Completed",
					"click AddObjective", "type ObjectiveViewer(Clone)/ID bear", "type ObjectiveViewer(Clone)/Name \"Kill a bear\"",
					"set ObjectiveViewer(Clone)/Type Kill", "type ObjectiveViewer(Clone)/Quantity 1",
					"click ObjectiveViewer(Clone)/Entity", "type SelectEntity/Search Bear", "click SelectEntity/Content/EntityPickSelect(Clone)",
					"click AddReward", "click RewardViewer(Clone)/Item", "type SelectItem/Search Cooked", "click SelectItem/Content/ItemPickSelect(Clone)",
					"type RewardViewer(Clone)/Quantity 2",
					"click Menu/Export", "type SaveWindow/Path \"" + Application.streamingAssetsPath + "\"", "click SaveWindow/Confirm");
				// The export wrote the quest into the temporary StreamingAssets, which is where
				// the new game started below has to find the quest id hunt.
				Assert.Contains("Exported", host.Screen("Messages"));

				// A new game replaces the editor host, so the quest can only come from the
				// exported file.
				host = NewGameInFlat(BlockID.Dirt);
				Command(host, "/admin on");
				Command(host, "/addquest hunt");
				PlayerCharacter player = GameManager.Instance.player;
				// Adding the quest puts the player at its first stage, whose StageID kill was
				// typed in the editor.
				Assert.Equal("kill", player.GetQuestStage("hunt"));
				EntityManager.Entity bear = Spawn(host, "Bear", player.transform.position + new Vector3(1.5f, 0.5f, 0f));
				// At most five swings, stopping as soon as the bear is dead; a bear that survives
				// them leaves the stage unfinished and fails the assertion below.
				for (int i = 0; i < 5 && bear.CurrentState != EntityManager.Entity.State.Dead; i++)
					Swing(host, 60);
				// The wait gives the game time to count the kill before the stage is read: one
				// kill meets the Kill objective's quantity of 1, and Autocomplete then moves the
				// stage to Completed.
				Run(host, "wait 1");
				Assert.Equal("Completed", player.GetQuestStage("hunt"));
				// The reward item, picked by searching for Cooked, must be CookedMeat, in the
				// quantity 2 typed into the RewardViewer.
				Assert.Equal(2, MenuManager.Instance.inventory.GetItemQuantity(ItemDatabase.Instance.GetItem("CookedMeat")));
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		/// <summary>The actors of the speech bubbles on screen.</summary>
		static string[] Speakers()
		{
			// Only active, enabled bubbles count, so a bubble left in the scene but hidden is not
			// reported as a speaker.
			return UnityEngine.Object.FindObjectsOfType<SpeechBubble>().Where(b => b.isActiveAndEnabled).Select(b => b.actorName).ToArray();
		}

		/// <summary>The links of the dialogue in the editor, as "from > to" by node kind.</summary>
		static string[] Links()
		{
			// Transitions with no target are skipped. Sorting makes the comparison independent of
			// the order FindObjectsOfType returns. For example, a StartNode linked to a TextNode
			// reads "StartNode > TextNode".
			return UnityEngine.Object.FindObjectsOfType<RiseTalkEditor.NodeTransition>().Where(t => t.To != null)
				.Select(t => t.From.GetType().Name + " > " + t.To.GetType().Name).OrderBy(l => l).ToArray();
		}

		[Fact]
		public void DialogueEditorDialogueIsSavedReopenedExportedAndPlayedByAVillager()
		{
			try
			{
				GameHost host = StartWithTempAssets("RiseTalk");
				// Saves go to a dialogues folder under HOME, a different path from the
				// StreamingAssets folder the export writes to; CreateDirectory does nothing when
				// the folder already exists.
				string saves = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "dialogues");
				Directory.CreateDirectory(saves);
				// Actors (the villager's actor name and the player's) and variables: gold (Int) and the event greeted.
				Run(host, "click ActorsPanel/Add", "click ActorsPanel/Add", "type Actor(Clone)/Name#1 Villager", "type Actor(Clone)/Name#2 Player",
					"click VariablesPanel/Add", "click VariablesPanel/Add", "type Variable(Clone)/Name#1 gold", "set Variable(Clone)/Type#1 Int",
					"type Variable(Clone)/Name#2 greeted", "set Variable(Clone)/Type#2 Event");
				// The villager says a line, the player answers; if gold > 3 the event greeted is raised. Actors are picked with
				// the right button on a node's header.
				Run(host, "mouse move 300 700", "click NodeButtons/TextNode", "click GridCanvas/Grid", "type TextNode(Clone)/Text \"Hello, traveller\"",
					"click TextNode(Clone)/Header 1", "click ContextButton(Clone)#1",
					"mouse move 600 700", "click NodeButtons/ChoiceNode", "click GridCanvas/Grid", "type ChoiceNode(Clone)/Choice(Clone)/Text \"I have gold\"",
					"click ChoiceNode(Clone)/Header 1", "click ContextButton(Clone)#2",
					"mouse move 900 700", "click NodeButtons/ConditionNode", "click GridCanvas/Grid",
					"click Expression(Clone)/Variable", "click Expression(Clone)/Variable/Template/Content/DropdownOption(Clone)#7",
					"click Expression(Clone)/Comparator", "click \">\"", "type Expression(Clone)/Value 3",
					"mouse move 1200 700", "click NodeButtons/VariableNode", "click GridCanvas/Grid",
					"click VariableNode(Clone)/Variable", "click VariableNode(Clone)/Variable/Template/Content/DropdownOption(Clone)#2",
					// Links are made holding Alt, which shows the nodes' link buttons.
					"key down LeftAlt", "frames 2", "click StartNode/AddTransition", "click TextNode(Clone)",
					"click TextNode(Clone)/AddTransition", "click ChoiceNode(Clone)", "click Choice(Clone)/AddTransition", "click ConditionNode(Clone)",
					"click ConditionNode(Clone)/AddTransition", "click VariableNode(Clone)", "key up LeftAlt",
					"click Menu/Save", "type SaveWindow/Path \"" + saves + "\"", "type SaveWindow/FileName greet", "click SaveWindow/Confirm");
				// Listed already sorted, as Links returns them; the link made from the choice's
				// own button is reported as coming from the ChoiceNode.
				string[] links = { "ChoiceNode > ConditionNode", "ConditionNode > VariableNode", "StartNode > TextNode", "TextNode > ChoiceNode" };
				Assert.Equal(links, Links());

				// New empties the editor, then Open reloads greet.rtd from the save folder, so the
				// same links can only have come from the saved file.
				Run(host, "click Menu/New", "click Menu/Open", "type SaveWindow/Path \"" + saves + "\"", "click greet.rtd", "click SaveWindow/Confirm");
				Assert.Equal(links, Links());
				// The header text holds the actor in double quotes; the part between the first
				// pair must be Villager, the actor picked from the header's context menu.
				Assert.Equal("Villager", host.Screen("TextNode(Clone)/Header").Split('"')[1]);
				// Export writes the dialogue into StreamingAssets, where the game is then expected
				// to find it by the name greet.
				Run(host, "click Menu/Export", "type SaveWindow/Path \"" + Application.streamingAssetsPath + "\"", "click SaveWindow/Confirm");

				// In the game: a villager given the dialogue in the map, talked to with gold 5.
				host = NewGameInFlat(BlockID.Dirt);
				Map map = Region.Instance.map;
				map.SetEntity(EntityManager.EntityDatabase.Instance.Get("Human"), P(4, 1), false);
				// Single throws unless exactly one serializer carries an NPC component, so the
				// flat map must hold only the Human placed here.
				EntityManager.EntitySerializer placed = UnityEngine.Object.FindObjectsOfType<EntityManager.EntitySerializer>().Single(e => e.GetComponent<EntityManager.NPC>() != null);
				// The dialogue name is set on the live component and ResaveEntity is called
				// afterwards, so the map saved next carries the change.
				placed.GetComponent<EntityManager.DialogueController>().dialogueName = "greet";
				map.ResaveEntity(placed);
				Assert.True(map.Save(Path.Combine(Application.streamingAssetsPath, "Maps", "Flat.roam")));
				Command(host, "/admin on");
				// gold is 5, above the 3 the ConditionNode compares against, so the dialogue
				// should go on to the VariableNode that raises greeted.
				Command(host, "/setint gold 5");
				// Leaving to the map and entering it again loads Flat from the file just saved, so
				// the villager's dialogue now comes from disk.
				Run(host, "key tap Escape", "click Quit/ExitToMap", "wait 1");
				EnterMap(host, "Flat", "Start");
				// The camera settles on the player.
				Run(host, "wait 2");
				string raised = null;
				// Subscribed before the talk starts so that the event raised by the VariableNode
				// is captured; raised stays null if it never fires.
				GameManager.Instance.Dialogue.Event += name => raised = name;
				EntityManager.Entity villager = UnityEngine.Object.FindObjectsOfType<EntityManager.Entity>().Single(e => e.GetComponent<EntityManager.NPC>() != null);
				// Aims the mouse at a point one unit above the villager's position before R is
				// pressed to talk.
				Vector3 s = Camera.main.WorldToScreenPoint(villager.transform.position + new Vector3(0f, 1f, 0f));
				Run(host, "mouse move " + (int)s.x + " " + (int)s.y, "wait 0.5", "key tap R", "wait 2");
				Assert.Contains("Hello, traveller", host.Texts());
				Assert.Contains("Villager", Speakers());
				// Two more R taps move past the villager's line to the player's choice.
				Run(host, "key tap R", "key tap R", "wait 1");
				SpeechChoice choice = UnityEngine.Object.FindObjectsOfType<SpeechChoice>().Single(c => c.isActiveAndEnabled);
				Assert.Equal("I have gold", choice.text.text);
				Assert.Contains("Player", Speakers());
				// GameHost.Path turns the choice's object into the path form that the click
				// command takes.
				Run(host, "click " + GameHost.Path(choice.gameObject), "wait 1");
				Assert.Equal("greeted", raised);
				// Once the last node has run, the game must be back in the Playing state.
				Assert.Equal(GameState.Playing, GameManager.Instance.State);
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		/// <summary>The centre of a map cell on screen, with the map editor's camera as it starts: 45 pixels a block, map cell
		/// (0, 0) from (960, 540). The jobs paint below the middle of the screen, where the editor's panels lie.</summary>
		static string At(int x, int y) { return "mouse move " + (982 + 45 * x) + " " + (562 + 45 * y); }

		[Fact]
		public void MapEditorMapIsPaintedSavedReopenedUnchangedAndPlayed()
		{
			try
			{
				GameHost host = StartWithTempAssets("MapEditor");
				string maps = Path.Combine(Application.streamingAssetsPath, "Maps");
				// A Dirt floor drawn as a rectangle (Ctrl+drag) and the sides of a basin; a Stone wall behind it (right button), which
				// keeps the water poured in it from drying up in the game; a decoration and a Human.
				Run(host, "click BlockList/ItemPickMap(Clone)#1", "key tap W", At(-8, -5), "key down LeftControl", "mouse down", "frames 1",
					At(8, -5), "frames 1", "mouse up", "frames 1", "key up LeftControl", At(5, -4), "mouse click", At(8, -4), "mouse click",
					"click BlockList/ItemPickMap(Clone)#2", At(6, -4), "mouse click 1", At(7, -4), "mouse click 1",
					"click LiquidList/LiquidPick(Clone)", At(6, -4), "mouse down", "frames 10", "mouse up",
					"click DecorationList/ItemPickMap(Clone)#1", At(-3, -4), "mouse click");
				// Read while the decoration is still the selection, before the entity pick
				// replaces it; the played map is later searched for a WorldItem holding this same
				// item.
				Item decoration = MapEditor.MapEditorManager.Instance.SelectedItem;
				Run(host, "click EntityList/EntityPickMap(Clone)#3", At(3, -4), "mouse click");
				// The start, an exit, a camera collider and a checkpoint from the select tool's right-click menu; a trigger with Ctrl+T.
				Run(host, "key tap Q", At(0, -4), "mouse click 1", "click \"Add Start Position\"", "click StartPositionViewer(Clone)",
					"type ValueInspector(Clone)/Input Start",
					At(-7, -4), "mouse click 1", "click \"Add Exit Mark\"", At(7, -2), "mouse click 1", "click \"Add Cam Collider\"",
					At(1, -4), "mouse click 1", "click \"Add Checkpoint\"", "click CheckpointViewer(Clone)", "type ValueInspector(Clone)/Input cp1",
					At(-12, -8), "mouse click", At(0, -4), "key down LeftControl", "key tap T", "key up LeftControl", "click TriggerViewer(Clone)",
					"click ActionInspector(Clone)/Content/Rows/Add", "click ActionViewer(Clone)/Type", "click ActionViewer(Clone)/TypeOptions/AddMessage",
					"type ActionViewer(Clone)/Value1/Field Welcome");
				// The map's preferences: Show Map Name, the second yes/no field of the page.
				Run(host, At(-12, -8), "mouse click", "key down LeftControl", "key tap Escape", "key up LeftControl", "click Preferências", "click BoolInspector(Clone)/Toggle#2",
					"click TopBar/Save", "type SaveWindow/Path \"" + maps + "\"", "type SaveWindow/FileName island", "click SaveWindow/Confirm");
				// The toggle changed the live map's flag, which the snapshot also records as "show
				// name".
				Assert.True(Region.Instance.map.showMapName);
				// Taken right after saving, so it describes exactly what island.roam must
				// reproduce.
				string saved = Snapshot();

				MapEditor.MapEditorManager editor = MapEditor.MapEditorManager.Instance;
				Run(host, "click TopBar/New");
				// New empties the trigger list, so a matching snapshot after Open cannot come from
				// leftover state.
				Assert.Empty(editor.triggers);
				Run(host, "click TopBar/Open", "type SaveWindow/Path \"" + maps + "\"", "click island.roam", "click SaveWindow/Confirm");
				// Equal strings mean every cell and marker, with its place and id, came back from
				// the file unchanged.
				Assert.Equal(saved, Snapshot());

				// A host started without a scene begins at the game's menu; a new save is made,
				// then the player enters island at the start position named Start.
				host = TestHost.Start();
				Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
				EnterMap(host, "island", "Start");
				// The floor row drawn with Ctrl+drag at y -5 is Dirt in the game too.
				Assert.Equal((ushort)BlockID.Dirt, Block(P(0, -5)));
				ChunkBlock basin = Region.Instance.GetChunkBlock(P(6, -4));
				// The basin cell keeps the Stone back block painted with the right button, and it
				// still holds the poured water.
				Assert.Equal((ushort)BlockID.Stone, basin.chunk.GetBackBlock(basin.x, basin.y));
				Assert.Equal(LiquidID.Water, basin.chunk.liquidType[basin.x, basin.y]);
				// Exactly one NPC: the Human placed from the entity list.
				Assert.Single(UnityEngine.Object.FindObjectsOfType<EntityManager.NPC>());
				// The decoration appears as a WorldItem whose misc is the item that was selected
				// in the editor.
				Assert.Contains(UnityEngine.Object.FindObjectsOfType<WorldItem>(), w => w.misc == decoration);
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<ExitMark>());
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CamCollider>());
				Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Checkpoint>());
				// The player starts inside the trigger, which says its message.
				Assert.Contains("Welcome", host.Texts());
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}

		[Fact]
		public void MapEditorToolsPaintWithBrushSizesFillOverlapStampAndErase()
		{
			// This test stays in the editor and reads painted cells straight from the map's
			// dictionary, without saving.
			GameHost host = TestHost.Start("MapEditor");
			// Cells are looked up by the signed key from Utils.ConvertToKeySigned; a key that was
			// never painted leaves d at its default.
			Func<int, int, MapBlockData> cell = (x, y) => { MapBlockData d; Region.Instance.map.map.TryGetValue(Utils.ConvertToKeySigned(x, y), out d); return d; };
			int dirt = (int)BlockID.Dirt, stone = (int)BlockID.Stone;
			// A pencil three blocks wide (C and the wheel): Dirt in front, then behind with the right button.
			Run(host, "click BlockList/ItemPickMap(Clone)#1", "key tap W", "key down C", "scroll 1", "scroll 1", "key up C",
				At(0, -4), "mouse click", At(0, -6), "mouse click 1");
			// Two wheel steps with C held give a three-wide brush: a click at x 0 paints -1, 0 and
			// 1, while x 2 stays empty (0).
			Assert.Equal(new int[] { dirt, dirt, dirt, 0 }, new int[] { cell(-1, -4).block, cell(0, -4).block, cell(1, -4).block, cell(2, -4).block });
			// The right button painted only the back layer at (0, -6): the front reads 0 and the
			// back reads Dirt.
			Assert.Equal(new int[] { 0, dirt }, new int[] { cell(0, -6).block, cell(0, -6).backBlock });
			// Stone fills only the empty cells; with overlap (S) it replaces.
			Run(host, "click BlockList/ItemPickMap(Clone)#2", At(1, -4), "mouse click");
			// Clicked at x 1, the brush covers 0 to 2, but only x 2 was empty, so only that cell
			// turns to Stone.
			Assert.Equal(new int[] { dirt, dirt, stone }, new int[] { cell(0, -4).block, cell(1, -4).block, cell(2, -4).block });
			Run(host, "key tap S", At(0, -4), "mouse click");
			// With overlap on, a click at x 0 replaces -1 to 1 with Stone; x 2 was already Stone.
			Assert.Equal(new int[] { stone, stone, stone, stone }, new int[] { cell(-1, -4).block, cell(0, -4).block, cell(1, -4).block, cell(2, -4).block });
			// The stamp copies a Ctrl-dragged row and puts it down where clicked.
			Run(host, "key tap R", At(-1, -4), "key down LeftControl", "mouse down", "frames 1", At(2, -4), "frames 1", "mouse up", "frames 1",
				"key up LeftControl", At(0, -8), "mouse click");
			// The Ctrl-dragged row from x -1 to 2 is stamped at row -8 over the same columns.
			Assert.Equal(new int[] { stone, stone, stone, stone }, new int[] { cell(-1, -8).block, cell(0, -8).block, cell(1, -8).block, cell(2, -8).block });
			// The eraser (one block) clears front and back.
			Run(host, "key tap E", At(0, -8), "mouse click", At(0, -6), "mouse click");
			// Only x 0 of the stamped row is cleared, and the back Dirt at (0, -6) goes as well.
			Assert.Equal(new int[] { stone, 0, stone, 0 }, new int[] { cell(-1, -8).block, cell(0, -8).block, cell(1, -8).block, cell(0, -6).backBlock });
		}

		/// <summary>What the map editor holds: its cells (blocks, liquid, item, entity) and its markers with their places and ids.</summary>
		static string Snapshot()
		{
			MapEditor.MapEditorManager editor = MapEditor.MapEditorManager.Instance;
			Map map = Region.Instance.map;
			// Cells are sorted by key, so the dictionary's order does not matter. Markers keep
			// their lists' order, and positions are cast to Vector2 to drop z. Item and entity are
			// reduced to present or absent, so two snapshots match only when contents, places and
			// ids all match.
			return string.Join("\n", map.map.OrderBy(c => c.Key).Select(c => Utils.ConvertToCoordSigned(c.Key) + " " + c.Value.block + " " + c.Value.backBlock
					+ " " + c.Value.liquid + " " + (c.Value.item != null) + " " + (c.Value.entity != null))
				.Concat(editor.startPositions.Select(m => "start " + m.ID + " " + (Vector2)m.transform.position))
				.Concat(editor.exitMarks.Select(m => "exit " + (Vector2)m.transform.position))
				.Concat(editor.camColliders.Select(m => "camera " + (Vector2)m.transform.position))
				.Concat(editor.checkpoints.Select(m => "checkpoint " + m.ID + " " + (Vector2)m.transform.position))
				.Concat(editor.triggers.Select(m => "trigger " + (Vector2)m.transform.position + " " + string.Join(",", m.actions.actions.Select(a => a.actionType + " " + a.value1))))
				.Concat(new[] { "show name " + map.showMapName }));
		}

		static ushort Block(Vector2i at)
		{
			// Turns the map position into a chunk plus the cell's coordinates inside it, and reads
			// the front block there.
			ChunkBlock cb = Region.Instance.GetChunkBlock(at);
			return cb.chunk.GetBlock(cb.x, cb.y);
		}

		[Fact]
		public void MapEditorTogglesTriggersAndLightAndDragsAMarkerWithTheMouse()
		{
			GameHost host = TestHost.Start("MapEditor");
			MapEditor.MapEditorManager editor = MapEditor.MapEditorManager.Instance;
			// Ctrl+T with the mouse at (400, 300) adds a trigger; Assert.Single checks that there
			// is exactly one and returns it.
			Run(host, "mouse move 400 300", "key down LeftControl", "key tap T", "key up LeftControl");
			MapEditor.TriggerViewer trigger = Assert.Single(editor.triggers);
			Vector3 start = trigger.transform.position;
			// A press, a small first move, then a larger one, with frames between them. The 120
			// pixels moved right must carry the trigger more than one unit.
			Run(host, "mouse down", "frames 1", "mouse move 412 300", "frames 1", "mouse move 520 300", "frames 2", "mouse up", "frames 2");
			Assert.True(trigger.transform.position.x > start.x + 1f, "dragged to " + trigger.transform.position);
			// Dragging a marker marks the map as unsaved.
			Assert.False(Region.Instance.map.Saved);

			// Hidden triggers are neither drawn nor caught by the mouse.
			Run(host, "click TopBar/ToggleTrigger");
			// Hiding the triggers removes the Trigger layer from the overlay camera's culling
			// mask, so that layer's bit must be 0.
			Assert.Equal(0, editor.overlayCamera.cullingMask & (1 << LayerMask.NameToLayer("Trigger")));
			Vector3 moved = trigger.transform.position;
			Run(host, "mouse down", "frames 1", "mouse move 532 300", "frames 1", "mouse move 640 300", "frames 2", "mouse up", "frames 2");
			// The same drag now misses the hidden trigger, which stays where it was.
			Assert.Equal(moved, trigger.transform.position);

			Run(host, "click TopBar/ToggleLight");
			// The toolbar button turns obstacle rendering off and enables maxAmbientLight; the L
			// key then switches both back.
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
			// Ctrl+Escape opens the context menu; its ContextButton leads to the ambient window,
			// whose Cave entry is picked.
			Run(host, "key down LeftControl", "key tap Escape", "key up LeftControl", "click ContextButton(Clone)", "click SelectAmbientWindow/Cave");
			Assert.Equal("Cave", MapEditor.MapEditorManager.Instance.currentAmbient.id);
			// The window must close once an ambient has been chosen.
			Assert.DoesNotContain("SelectAmbientWindow", host.Screen());
		}

		// ---- Rules the jobs rest on ----

		/// <summary>A dialogue whose player values are held here instead of by the game's player.</summary>
		sealed class Values : RT_Dialogue
		{
			/// <summary>
			/// Only name, gold, heat and met have values (Ana, 5, 1.5 and true); any other key
			/// reads as empty, 0 or false.
			/// </summary>
			public override string GetString(string key) { return key == "name" ? "Ana" : ""; }
			public override int GetInt(string key) { return key == "gold" ? 5 : 0; }
			public override float GetFloat(string key) { return key == "heat" ? 1.5f : 0f; }
			public override bool GetBool(string key) { return key == "met"; }
		}

		static RT_Expression Variable(byte varType, string name, object value, string comparator)
		{
			// expressionType 0 is the only kind these tests build; varType decides which getter of
			// the dialogue is read, as the theories below show.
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
			// gold reads 5 from Values, so "> 4" holds and "> 5" does not, and "<= 4" is false.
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
			// Each kind reads its own getter: the string name is Ana, the bool met is true, and
			// the float heat is 1.5, so "> 1" holds while "< 1.5" does not.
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
			// transitions lists the link for a true result first (10), then the link for a false
			// result (20).
			RT_ConditionNode node = new RT_ConditionNode { dialogue = new Values(), expressionType = andOr, transitions = new[] { 10, 20 } };
			// Each wanted result becomes a gold comparison: "= 5" is true and "= 4" is false
			// against Values' gold of 5.
			node.expressions = results.Select(r => Variable(2, "gold", r ? 5 : 4, "=")).ToArray();
			// With andOr 0 every expression must hold, so {true, false} leads to 20. With andOr 1
			// one is enough, so {false, true} leads to 10. With no expressions, 0 leads to 10 and
			// 1 leads to 20.
			node.Execute();
			Assert.Equal(next, node.GetNextNode());
		}

		static void WriteAll(BinaryWriter w, object[] fields)
		{
			foreach (object f in fields)
			{
				// Each field is written by its runtime type, so callers pass strings, bools, ints
				// and floats as the older layout stored them; any other value is unboxed as a
				// byte, which throws unless it is one.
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
			// The version goes first as a single byte; the two ints written after the name come
			// back as the group's root (1, 2).
			w.Write(version);
			w.Write("event");
			w.Write(1);
			w.Write(2);
			w.Write(1);
			w.Write((byte)type);
			WriteAll(w, fields);
			// A sentinel follows the action: reading it back right after LoadFromStream shows the
			// loader took exactly the action's bytes.
			w.Write(12345);
			stream.Position = 0;
			BinaryReader r = new BinaryReader(stream);
			EventActionGroup group = EventActionGroup.LoadFromStream(r);
			Assert.Equal(12345, r.ReadInt32());
			Assert.Equal("event", group.name);
			Assert.Equal(new Vector2i(1, 2), group.root);
			// The group must hold exactly one action, which is returned.
			return Assert.Single(group.actions);
		}

		[Fact]
		public void EventActionsOfOlderVersionsLoadWithTheirDefaults()
		{
			EventAction dialogue = LoadAction(2, EventAction.ActionType.StartDialogue, "npc", "greet");
			// A version 2 StartDialogue stores only two strings, so value3 defaults to true and
			// value4 to null; version 6 stores value3, and version 9 also stores value4.
			Assert.Equal(true, dialogue.value3);
			Assert.Null(dialogue.value4);
			dialogue = LoadAction(6, EventAction.ActionType.StartDialogue, "npc", "greet", false);
			Assert.Equal(false, dialogue.value3);
			Assert.Null(dialogue.value4);
			Assert.Equal(false, LoadAction(9, EventAction.ActionType.StartDialogue, "npc", "greet", true, false).value4);

			EventAction walk = LoadAction(1, EventAction.ActionType.Walk, "npc", 3, 4);
			// A version 1 Walk has no flags, so value2 and value3 default to false and the two
			// ints become pos1; from version 3, a bool before the ints fills value2.
			Assert.Equal(new object[] { false, false }, new[] { walk.value2, walk.value3 });
			Assert.Equal(new Vector2i(3, 4), walk.pos1);
			walk = LoadAction(3, EventAction.ActionType.Walk, "npc", true, 3, 4);
			Assert.Equal(new object[] { true, false }, new[] { walk.value2, walk.value3 });

			EventAction camera = LoadAction(5, EventAction.ActionType.MoveCamera, 7, 8);
			// At version 5, MoveCamera holds only its position, so value1 is null; version 6 reads
			// a float first.
			Assert.Null(camera.value1);
			Assert.Equal(new Vector2i(7, 8), camera.pos1);
			Assert.Equal(2.5f, LoadAction(6, EventAction.ActionType.MoveCamera, 2.5f, 7, 8).value1);

			// Fields that a version lacks default to false: value3 of CutsceneMode at version 4
			// and of PlayAnimation at version 7.
			Assert.Equal(false, LoadAction(4, EventAction.ActionType.CutsceneMode, true).value3);
			Assert.Equal(false, LoadAction(7, EventAction.ActionType.PlayAnimation, "npc", "wave").value3);
			// Version 8 SetCheckpoint stores two strings and keeps the second as value1; version 9
			// stores just one.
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
			// A sentinel written after the group must read back right after LoadFromStream, so
			// loading consumes exactly what was saved.
			group.SaveToStream(w);
			w.Write(12345);
			stream.Position = 0;
			BinaryReader r = new BinaryReader(stream);
			Condition[] read = ConditionGroup.LoadFromStream(r).conditions;
			Assert.Equal(12345, r.ReadInt32());

			// The trailing CR LF of the first name is not kept.
			Assert.Equal(new[] { "greeting", "well", "Apple", "heat", "rest" }, read.Select(c => c.name));
			// The newline inside the String value is dropped ("hel\nlo" reads as "hello").
			// HasQuest comes back with no value and HasItem with 0, while Float and Time keep 2.5
			// and true.
			Assert.Equal(new object[] { "hello", null, 0, 2.5f, true }, read.Select(c => c.value1));
			// Every operator comes back unchanged.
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
				// Only an en text file is ever written below, so text for the pt language must
				// fall back to it.
				RT_Dialogue dialogue = new RT_Dialogue { currentLanguage = "pt" };
				// Before any en text exists, Load returns false, yet the actors from the binary
				// file have already been read.
				Assert.False(dialogue.Load("old"));
				Assert.Equal(new[] { "Bob" }, dialogue.actors);

				Directory.CreateDirectory(Path.Combine(folder, "Lang", "en"));
				File.WriteAllText(Path.Combine(folder, "Lang", "en", "old.json"), "{ \"node7\": { \"choice0\": \"No\", \"choice1\": \"Yes\" }, \"node9\": \"Fine\" }");
				// With the en text file in place, the same load succeeds.
				Assert.True(dialogue.Load("old"));
				dialogue.Start();
				RT_ChoiceNode choice = Assert.IsType<RT_ChoiceNode>(dialogue.GetCurrentNode());
				// The choice texts come from node7's choice0 and choice1 entries.
				Assert.Equal(new[] { "No", "Yes" }, choice.ChoicesAsString());
				// Choice 1 was written with true and a link to node 9, whose text is Fine.
				dialogue.Continue(1);
				Assert.Equal("Fine", Assert.IsType<RT_TextNode>(dialogue.GetCurrentNode()).Text);
				dialogue.Start();
				// Choice 0 was written with false and no link, so continuing through it ends the
				// dialogue.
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

				// Load reads quests.rqbd from the temporary StreamingAssets together with the en
				// text file.
				RQ_QuestManager.Instance.Load();
				Assert.True(RQ_QuestManager.Instance.TryGetQuest("well", out RQ_Quest quest));
				Assert.Equal("Main", quest.category);
				RQ_QuestStage search = quest.firstStage;
				RQ_Objective wolves = search.objectives["wolves"];
				// The objective's type, flag, quantity and entity come from the binary file, while
				// its Name is the en text under well, search, wolves.
				Assert.Equal(new object[] { ObjectiveType.Kill, true, 3, 12, "Kill wolves" }, new object[] { wolves.type, wolves.optional, wolves.quantity, wolves.entityID, wolves.Name });
				Assert.Equal("0", search.variables["found"].value);
				Assert.Equal(40, Assert.Single(search.rewards).itemID);
				RQ_QuestStage back = quest.stages["return"];
				// The return stage has no text of its own, so it shows the description copied from
				// search: Find it.
				Assert.Equal("Find it", back.Description);
				Assert.True(back.autocomplete);
				// autocomplete and its target stage, done, come from the return stage's record.
				Assert.Equal("done", back.autocompleteStageID);
			}
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
		}
	}
}
