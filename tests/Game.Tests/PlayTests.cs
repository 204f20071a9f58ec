using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityManager;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
	public class PlayTests : IDisposable
	{
		// A generated region's chunk workers end as leaving its scene would end them.
		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			if (Region.Instance != null)
				UnityEngine.Object.DestroyImmediate(Region.Instance.gameObject);
		}


		static Inventory Inventory { get { return MenuManager.Instance.inventory; } }


		static GameHost Play(params Vector2i[] blocks) { return PlayFlat(BlockID.Dirt, blocks); }


		/// <summary>Moves the mouse onto a world point (the camera has settled on the player after the first seconds).</summary>
		static void Aim(GameHost host, Vector3 world)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(world);
			Run(host, "mouse move " + s.x.ToString(CultureInfo.InvariantCulture) + " " + s.y.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>The world centre of a planet block.</summary>
		static Vector3 Centre(Vector2i block) { return new Vector3(block.x * 0.5f + 0.25f, block.y * 0.5f + 0.25f, 0f); }

		static ushort Block(Vector2i at)
		{
			ChunkBlock cb = Region.Instance.GetChunkBlock(at);
			return cb.chunk.GetBlock(cb.x, cb.y);
		}

		// ---- Jobs ----

		[Fact]
		public void PickaxeMinesTheBlockBesideThePlayerAndItsDirtIsPlacedBackWithNoMenuOpen()
		{
			GameHost host = Play(new Vector2i(3, 1));
			Vector2i beside = P(3, 1);
			Command(host, "/admin on");
			Command(host, "/additem StonePickaxe");
			Run(host, "key tap Alpha1", "wait 3");
			Assert.Equal(MenuManager.Tab.None, MenuManager.Instance.CurrentTab);
			Assert.Equal((ushort)BlockID.Dirt, Block(beside));

			Aim(host, Centre(beside));
			Run(host, "mouse down 0", "wait 7", "mouse up 0", "wait 1");
			Assert.Equal((ushort)BlockID.None, Block(beside));
			Assert.Equal(1, Inventory.GetItemQuantity(ItemDatabase.Instance.GetItem("Dirt")));

			Run(host, "key tap Alpha2");
			Aim(host, Centre(beside));
			Run(host, "mouse click 0", "wait 1");
			Assert.Equal((ushort)BlockID.Dirt, Block(beside));
			Assert.Equal(0, Inventory.GetItemQuantity(ItemDatabase.Instance.GetItem("Dirt")));
		}

		[Fact]
		public void VillagerPlacedInTheMapWithADialogueTalksWhenHoveredAndTheInteractKeyIsPressed()
		{
			GameHost host = Play();
			// The dialogue "greet" in the editor's export format (version 2): actor Villager (the Human's actor name);
			// start -> text 9 -> choice 7, whose one choice ends the dialogue.
			string folder = Application.streamingAssetsPath;
			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "greet.rtbd"))))
			{
				w.Write(2);
				w.Write(1); w.Write("Villager");
				w.Write(3);
				w.Write("StartNode"); w.Write(4); w.Write(1); w.Write(9); w.Write(0);
				w.Write("TextNode"); w.Write(9); w.Write(1); w.Write(7); w.Write(0); w.Write("Villager");
				w.Write("ChoiceNode"); w.Write(7); w.Write("Villager"); w.Write(1); w.Write(false); w.Write(0);
			}
			Directory.CreateDirectory(Path.Combine(folder, "Lang", "en"));
			File.WriteAllText(Path.Combine(folder, "Lang", "en", "greet.json"), "{ \"node9\": \"Hello, traveller\", \"node7\": { \"choice0\": \"Goodbye\" } }");

			// A villager put in the map as the map editor does, given the dialogue; the map saved and entered again.
			Map map = Region.Instance.map;
			map.SetEntity(EntityDatabase.Instance.Get("Human"), P(4, 1), false);
			EntitySerializer placed = UnityEngine.Object.FindObjectsOfType<EntitySerializer>().Single(e => e.GetComponent<NPC>() != null);
			placed.GetComponent<DialogueController>().dialogueName = "greet";
			map.ResaveEntity(placed);
			Assert.True(map.Save(Path.Combine(folder, "Maps", "Flat.roam")));
			Run(host, "key tap Escape", "click Quit/ExitToMap", "wait 1");
			WorldMapManager.Instance.LoadRegion("Flat", "Start");
			host.Seconds(3);
			Entity villager = UnityEngine.Object.FindObjectsOfType<Entity>().Single(e => e.GetComponent<NPC>() != null);
			Assert.Equal("greet", villager.GetComponent<DialogueController>().dialogueName);

			// Near a villager with a dialogue, the talk mark shows over his head.
			Assert.True(villager.transform.Find("TalkMark").gameObject.activeSelf);
			Aim(host, villager.transform.position + new Vector3(0f, 1f, 0f));
			Run(host, "wait 0.5");
			Assert.Contains("R: Talk", host.Texts());
			Run(host, "key tap R", "wait 2");
			Assert.Equal(GameState.Dialogue, GameManager.Instance.State);
			Assert.Contains("Hello, traveller", host.Texts());
			// The bubble stands over its speaker (right of the screen's left edge and above its bottom).
			SpeechBubble bubble = UnityEngine.Object.FindObjectsOfType<SpeechBubble>().Single(b => b.isActiveAndEnabled && !(b is SpeechSubtitle));
			Vector2 at = ((RectTransform)bubble.transform).anchoredPosition;
			Assert.True(at.x > 0f && at.y > 0f, "bubble at " + at);
			// The first press shows the rest of the line at once, the second moves on to the choice.
			Run(host, "key tap R", "key tap R", "wait 1");
			SpeechChoice choice = UnityEngine.Object.FindObjectsOfType<SpeechChoice>().Single(c => c.isActiveAndEnabled);
			Assert.Equal("Goodbye", choice.text.text);
			Run(host, "click " + GameHost.Path(choice.gameObject), "wait 1");
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
			Assert.DoesNotContain("Goodbye", host.Texts());
			Assert.DoesNotContain("Hello, traveller", host.Texts());
		}

		[Fact]
		public void CameraColliderStopsTheCameraAtItsEdge()
		{
			GameHost host = Play();
			Camera cam = Camera.main;
			Vector3 player = GameManager.Instance.player.transform.position;
			// A wall 2 units wide (4 blocks) whose left edge is 5 units right of the player.
			CamCollider wall = Region.Instance.AddCamCollider();
			wall.Size = new Vector2(4f, 80f);
			wall.Position = new Vector2(player.x + 6f, player.y);
			Run(host, "wait 3");
			float right = cam.OrthographicBounds().max.x;
			// The view stops at the wall, give or take CameraTrack's collider margin (0.4).
			Assert.True(right < player.x + 5.5f, "view ends at " + right + ", the wall at " + (player.x + 5f));
		}

		[Fact]
		public void ConsoleShowsFpsCoordinatesAndTheBlockUnderThePointer()
		{
			GameHost host = Play();
			Command(host, "/admin on");
			Command(host, "/fps on");
			Command(host, "/coordinates on");
			Command(host, "/inspect on");
			Aim(host, Centre(P(2, 0)));
			Run(host, "wait 0.5");
			string texts = host.Texts();
			Assert.Matches("Info/Fps: \"[0-9]+ FPS\"", texts);
			Assert.Contains("Info/ExtraInfo: \"" + GameManager.Instance.PlayerPlanetPosition() + "\"", texts);
			Assert.Contains("Info/BlockInspector: \"Dirt\"", texts);
		}

		[Fact]
		public void TwoMessagesInOneFrameBothShow()
		{
			GameHost host = Play();
			Host.Errors.Clear();
			MessageManager.Instance.AddMessage("First news");
			MessageManager.Instance.AddMessage("Second news");
			Run(host, "wait 0.5");
			Assert.Contains("First news", host.Texts());
			Assert.Contains("Second news", host.Texts());
			// The second one's sound is not spawned again within the delay: nothing breaks.
			Assert.Empty(Host.Errors);
		}

		/// <summary>
		/// A map made in the map editor (a floor, the start and the checkpoint "cp1" ten blocks right of it): once the checkpoint
		/// is set, a death there and entering the map again each bring the player to it.
		/// </summary>
		[Fact]
		public void DeathAndEnteringTheMapAgainPutThePlayerAtItsCheckpoint()
		{
			UseTempAssets();
			Start("MapEditor");
			Map map = Region.Instance.map;
			for (int x = -30; x < 30; x++)
				map.map[Utils.ConvertToKeySigned(new Vector2i(x, 0))] = new MapBlockData((ushort)BlockID.Dirt);
			MapEditor.MapEditorManager.Instance.SetStartPositions(new[] { new StartPos("Start", 0, 1) });
			MapEditor.MapEditorManager.Instance.AddCheckpoint("cp1", P(10, 1), false, new EventActionGroup());
			Assert.True(map.Save(Path.Combine(Application.streamingAssetsPath, "Maps", "Checkpoints.roam")));

			GameHost host = Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
			EnterMap(host, "Checkpoints", "Start");
			Checkpoint checkpoint = Region.Instance.GetCheckpoint("cp1");
			float x0 = checkpoint.transform.position.x;
			GameManager.Instance.player.SetCheckpoint(checkpoint);
			Host.Errors.Clear();
			// A death enters the map again (admin mode, which keeps the HP, still off), and so does the admin's warp.
			foreach (Action enter in new Action[] { () => GameManager.Instance.player.Entity.Damage(1000, true),
				() => { Command(host, "/admin on"); Command(host, "/warp Checkpoints Start"); } })
			{
				GameManager left = GameManager.Instance;
				enter();
				Assert.True(WorldTests.FramesUntil(host, () => GameManager.Instance != left && GameManager.Instance.State == GameState.Playing, 10));
				Assert.InRange(GameManager.Instance.player.transform.position.x, x0 - 0.5f, x0 + 0.5f);
			}
			Assert.Empty(Host.Errors);
		}

		// ---- Cities ----

		/// <summary>
		/// A new game ("Tester") in a freshly generated Grasslands, entered from the left edge map; returns once the player
		/// stands beside the edge map's villager (admin mode on).
		/// </summary>
		static GameHost PlayGrasslands()
		{
			System.Threading.ThreadPool.SetMinThreads(64, 64);
			GameHost host = Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
			// One seed, one terrain: the places the tests build on are the same in every run.
			UnityEngine.Random.InitState(3);
			WorldTests.GenerateGrasslands(host);
			Run(host, "key tap Space");
			Assert.True(WorldTests.FramesUntil(host, () => SceneManager.GetActiveScene().name == "Region" && GameManager.Instance.player.Entity.Grounded, 20));
			Run(host, "wait 1");
			// The edge map's clearing, where the villager stands: the tests build there.
			Command(host, "/admin on");
			WarpTo(host, UnityEngine.Object.FindObjectsOfType<NPC>().Single().transform);
			return host;
		}

		/// <summary>The first free cell on the ground in the column dx blocks from the player.</summary>
		static Vector2i Ground(int dx)
		{
			Vector2i p = Region.Instance.GetPlanetPosition(GameManager.Instance.player.Entity.transform.position);
			int y = p.y + 6;
			while (!Region.Instance.IsBlock(new Vector2i(p.x + dx, y - 1))) y--;
			return new Vector2i(p.x + dx, y);
		}

		/// <summary>Puts the item (given with the console) down from its hotbar slot on the ground dx blocks from the player.</summary>
		static WorldItem Place(GameHost host, string item, int dx)
		{
			Command(host, "/additem " + item);
			int slot = Array.FindIndex(Inventory.hotbarSlots, s => s.ItemStack != null && s.ItemStack.Item.itemName == item);
			Vector2i at = Ground(dx);
			Run(host, "key tap Alpha" + (slot + 1), "wait 0.5");
			Aim(host, Centre(at));
			Run(host, "wait 0.5", "mouse click 0", "wait 1");
			return Region.Instance.GetRegisteredBlock(at.x, at.y).worldItem;
		}

		/// <summary>Places a flag beside the player and founds the city "Riverton" of the nation "Avalon" in its window.</summary>
		static City FoundCity(GameHost host)
		{
			Assert.NotNull(Place(host, "CityFlag", -2).GetComponent<CityFlag>());
			Run(host, "key tap R", "wait 1", "type CreateCity/CityName Riverton", "type CreateCity/NationName Avalon", "click CreateCity/Create", "wait 1");
			return CityManager.Instance.GetCity("Riverton");
		}

		/// <summary>Talks to the villager of the edge map and gives the recruit answer, picking the city.</summary>
		static NPC Recruit(GameHost host)
		{
			NPC villager = UnityEngine.Object.FindObjectsOfType<NPC>().Single();
			Aim(host, villager.transform.position + new Vector3(0f, 1f, 0f));
			Run(host, "wait 0.5", "key tap R", "wait 2", "key tap R", "key tap R", "wait 1");
			SpeechChoice join = UnityEngine.Object.FindObjectsOfType<SpeechChoice>().Single(c => c.isActiveAndEnabled && c.text.text == "Join my city");
			Run(host, "click " + GameHost.Path(join.gameObject), "wait 1");
			CityChoice choice = UnityEngine.Object.FindObjectsOfType<CityChoice>().Single(c => c.isActiveAndEnabled);
			Assert.Equal("Riverton", choice.cityName.text);
			Run(host, "click " + GameHost.Path(choice.gameObject), "wait 0.5");
			return villager;
		}

		[Fact]
		public void FlagFoundsACityOfANewNationWithTheTypedNames()
		{
			GameHost host = PlayGrasslands();
			City city = FoundCity(host);
			Assert.NotNull(city);
			Assert.Equal("Avalon", city.nationName);
			Assert.Equal("Avalon", GameManager.Instance.player.nationName);
			Assert.Same(city, Region.Instance.GetChunkBlock(GameManager.Instance.player.Entity.transform.position).chunk.City);
			Assert.Contains("Riverton", host.Texts());
			Assert.False(MenuManager.Instance.createCity.isOpen);
		}

		[Fact]
		public void VillagerGivenTheRecruitAnswerJoinsThePickedCity()
		{
			GameHost host = PlayGrasslands();
			City city = FoundCity(host);
			NPC villager = Recruit(host);
			Run(host, "wait 2");
			Assert.Same(city, villager.City);
			Assert.Same(villager.NpcData, Assert.Single(city.npcDatas));
			Assert.Equal(Faction.Player, villager.entity.faction);
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
		}

		/// <summary>Goes (the admin's console warp) beside the target.</summary>
		static void WarpTo(GameHost host, Transform target)
		{
			Vector2i at = Region.Instance.GetPlanetPosition(target.position);
			Command(host, "/warp " + (at.x - 2) + " " + (at.y + 1));
			// The camera follows the player: it settles before anything is pointed at.
			Run(host, "wait 3");
		}

		/// <summary>
		/// Goes after the villager walking about the town (warps when far, steps when near), points at it and presses the key
		/// until the condition holds.
		/// </summary>
		static void Reach(GameHost host, NPC villager, string key, Func<bool> done)
		{
			Transform player = GameManager.Instance.player.Entity.transform;
			Assert.True(WorldTests.FramesUntil(host, () =>
			{
				float dx = villager.transform.position.x - player.position.x;
				if (Mathf.Abs(dx) > 3f)
					WarpTo(host, villager.transform);
				else if (Mathf.Abs(dx) > 1.5f)
					Run(host, "key down " + (dx < 0 ? "A" : "D"), "key tap Space", "wait 0.25", "key up " + (dx < 0 ? "A" : "D"));
				Aim(host, villager.transform.position + new Vector3(0f, 1f, 0f));
				Run(host, "frames 3", "key tap " + key, "wait 1");
				return done();
			}, 60));
		}

		/// <summary>Goes to the building, points at it and presses the Assign key, then the window's Assign and the one worker offered.</summary>
		static void Assign(GameHost host, WorldItem item)
		{
			WarpTo(host, item.transform);
			Aim(host, item.transform.position + new Vector3(0.25f, 0.25f, 0f));
			Run(host, "wait 0.5", "key tap X", "wait 1", "click AssignWorker/Assign", "wait 1");
			WorkerChoice worker = UnityEngine.Object.FindObjectsOfType<WorkerChoice>().Single(c => c.isActiveAndEnabled);
			Run(host, "click " + GameHost.Path(worker.gameObject), "wait 1");
		}

		[Fact]
		public void FarmerAssignedToAWorkSpotAndABedGoesToTheSpotByDayAndToBedAtNight()
		{
			GameHost host = PlayGrasslands();
			FoundCity(host);
			WorldItem bed = Place(host, "Bed", -5);
			WorldItem spot = Place(host, "WorkSpot", 5);
			// Farming needs Agriculture; the NPC window (Assign key on the villager) gives the job.
			Command(host, "/addtechnology Agriculture");
			NPC villager = Recruit(host);
			Reach(host, villager, "X", () => MenuManager.Instance.npc.isOpen);
			Run(host, "click NPC/SelectJob", "wait 1");
			JobChoice farmer = UnityEngine.Object.FindObjectsOfType<JobChoice>().Single(c => c.isActiveAndEnabled && c.jobName.text == "Farmer");
			Run(host, "click " + GameHost.Path(farmer.gameObject), "wait 1", "key tap Escape", "wait 1");
			Assert.Equal(Job.Farmer, villager.NpcData.CurrentJob.job);

			Assign(host, bed);
			Assign(host, spot);
			Assert.Same(villager.NpcData, bed.GetComponent<AssignSpot>().NPCData);
			Assert.Same(villager.NpcData, spot.GetComponent<AssignSpot>().NPCData);
			Assert.Equal(bed.rx, villager.NpcData.bedPosition.x);
			Assert.Equal(spot.rx, Assert.Single(villager.NpcData.workPositions).x);

			// Its schedule is read anew once a talk ends; by day the farmer goes to the spot.
			Reach(host, villager, "R", () => GameManager.Instance.State == GameState.Dialogue);
			Run(host, "wait 2", "key tap R", "key tap R", "wait 1");
			SpeechChoice bye = UnityEngine.Object.FindObjectsOfType<SpeechChoice>().Single(c => c.isActiveAndEnabled && c.text.text == "Goodbye");
			Run(host, "click " + GameHost.Path(bye.gameObject), "wait 2");
			Transform body = villager.transform;
			// The clock runs fast (admin, KeypadPlus held) to ten in the morning.
			Run(host, "key down KeypadPlus");
			Assert.True(WorldTests.FramesUntil(host, () => Mathf.Abs(TimeManager.Instance.Hour - 10f) < 0.5f, 60));
			Run(host, "key up KeypadPlus");
			Assert.True(WorldTests.FramesUntil(host, () => Mathf.Abs(body.position.x - spot.transform.position.x) < 1f, 90), "at " + body.position.x + ", spot at " + spot.transform.position.x);

			// At night the farmer lies down in its bed. The player waits by the bed: entities more than 64 units from the player are disabled.
			WarpTo(host, bed.transform);
			Run(host, "key down KeypadPlus");
			Assert.True(WorldTests.FramesUntil(host, () => TimeManager.Instance.Hour > 23.2f, 60));
			Run(host, "key up KeypadPlus");
			Assert.True(WorldTests.FramesUntil(host, () => villager.GetComponent<Entity>().IsSleeping(), 120), "at " + body.position.x + ", bed at " + bed.transform.position.x);
		}

		[Fact]
		public void RecruitedVillagerComesBackWithItsCityFromASavedGame()
		{
			GameHost host = PlayGrasslands();
			FoundCity(host);
			Recruit(host);
			Run(host, "wait 6", "key tap Escape", "wait 1", "click Quit/SaveAndQuit");
			Assert.True(WorldTests.FramesUntil(host, () => SceneManager.GetActiveScene().name == "Menu", 10));
			string save = PlayerPrefs.GetString("saveName");
			Run(host, "wait 1", "click Play", "wait 1");
			UnityEngine.Object.FindObjectsOfType<SaveViewer>().Single(v => v.saveName == save).name = "TheSave";
			Host.Errors.Clear();
			Run(host, "click TheSave", "wait 1");
			// The city's villager is made anew in the city's chunk, and its schedule (which starts at once) walks it about.
			NPC villager = Assert.Single(UnityEngine.Object.FindObjectsOfType<NPC>());
			Assert.Equal("Riverton", villager.City.cityName);
			float x = villager.transform.position.x;
			Assert.True(WorldTests.FramesUntil(host, () => villager.transform.position.x != x, 30));
			Assert.Empty(Host.Errors);
		}

		[Fact]
		public void StockpileInTheCityHoldsTheFoodAndWoodPutInItAndShowsThem()
		{
			GameHost host = PlayGrasslands();
			City city = FoundCity(host);
			Stockpile stockpile = Place(host, "Stockpile", -4).GetComponent<Stockpile>();
			Command(host, "/additem Wood 20");
			Command(host, "/additem DriedMeat 3");
			Run(host, "key tap Alpha9");
			Aim(host, stockpile.transform.position + new Vector3(0.25f, 0.25f, 0f));
			Run(host, "wait 0.5", "key tap R", "wait 1");
			Assert.True(MenuManager.Instance.stockpile.isOpen);
			// Shift and a click on a hotbar slot moves its stack into the stock.
			foreach (ItemSlot slot in Inventory.hotbarSlots.Where(s => s.ItemStack != null).ToArray())
				Run(host, "key down LeftShift", "click " + GameHost.Path(slot.gameObject), "key up LeftShift", "wait 0.5");
			Assert.Equal(20, city.stock[ItemDatabase.Instance.GetItem("Wood").id]);
			Assert.Equal(3, city.foodStock[ItemDatabase.Instance.GetItem("DriedMeat").id]);
			Assert.Equal(new[] { "3", "20" }, MenuManager.Instance.stockpile.slots.Where(s => s.ItemQuantity > 0).Select(s => s.quantityLabel.text).ToArray());
		}

		[Fact]
		public void StockpileOutsideACityIsNotPlaced()
		{
			GameHost host = PlayGrasslands();
			Assert.Null(Place(host, "Stockpile", -4));
			Assert.Equal(1, Inventory.GetItemQuantity(ItemDatabase.Instance.GetItem("Stockpile")));
		}

		[Fact]
		public void WorkSpotOfACityWithNoVillagersHasNoWorkerToPick()
		{
			GameHost host = PlayGrasslands();
			FoundCity(host);
			WorldItem spot = Place(host, "WorkSpot", 5);
			Aim(host, spot.transform.position + new Vector3(0.25f, 0.25f, 0f));
			Run(host, "wait 0.5", "key tap X", "wait 1", "click AssignWorker/Assign", "wait 1");
			Assert.True(MenuManager.Instance.selectWorker.open);
			Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<WorkerChoice>(), c => c.isActiveAndEnabled);
			Assert.Null(spot.GetComponent<AssignSpot>().NPCData);
		}
	}
}
