using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestHost;

namespace Game.Tests
{
	public class WorldTests : IDisposable
	{
		// The region's chunk load and save workers and the generator's passes run on the thread pool: room for them
		// even when sessions before left workers behind.
		public WorldTests()
		{
			ThreadPool.SetMinThreads(64, 64);
		}

		string save;

		// Closing the region, as leaving its scene does, ends its workers and closes its file; the save goes (saves
		// are kept under the documents folder, the same for every test).
		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			if (Region.Instance != null)
			{
				bool workers = Region.Instance.map == null;
				UnityEngine.Object.DestroyImmediate(Region.Instance.gameObject);
				// A generated region's workers look at their flag once a second: they end here, while the game they
				// report to is still there, not in the next test.
				if (workers)
					Thread.Sleep(1100);
			}
			if (save != null && Directory.Exists(LevelPrefs.SavePath + save))
				Directory.Delete(LevelPrefs.SavePath + save, true);
		}


		/// <summary>Runs frames (letting worker threads go on) until the condition holds or the seconds pass.</summary>
		internal static bool FramesUntil(GameHost host, Func<bool> done, float seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.Now > end) return false;
				host.Frames(1);
				Thread.Sleep(2);
			}
			return true;
		}

		/// <summary>A new game through the menu (a save of "Alice"), on the world map.</summary>
		GameHost NewGame()
		{
			GameHost host = TestHost.Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Alice", "click CharCreation/Ok", "wait 1");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			save = PlayerPrefs.GetString("saveName");
			return host;
		}

		/// <summary>
		/// Enters Grasslands from the given side on the world map and lets the RegionGenerator scene make it, 512 x 640 blocks
		/// instead of 4096 x 2560 (the generator's size is not serialized: it is set on the copy the scene made, whose
		/// Start is run again).
		/// </summary>
		internal static RegionGenerator GenerateGrasslands(GameHost host, string side = "Left")
		{
			Run(host, "click Grasslands", "wait 0.5", "click Enter" + side, "wait 1");
			Assert.True(FramesUntil(host, () => SceneManager.GetActiveScene().name == "RegionGenerator", 10));
			RegionGenerator generator = UnityEngine.Object.FindObjectOfType<RegionGenerator>();
			generator.StopAllCoroutines();
			generator.width = 512;
			generator.height = 640;
			generator.surfaceLevel = 400;
			generator.StartCoroutine((IEnumerator)typeof(RegionGenerator).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(generator, null));
			string done = LanguageManager.Instance.GetString("ui.GeneratedRegion");
			Assert.True(FramesUntil(host, () => generator.manager.message.text == done, 60), "generation did not finish");
			return generator;
		}

		/// <summary>Any key after generation: the Region scene (checked on its first frame, before anything moves).</summary>
		internal static Region EnterRegion(GameHost host)
		{
			Run(host, "key tap Space");
			Assert.True(FramesUntil(host, () => SceneManager.GetActiveScene().name == "Region", 5));
			return Region.Instance;
		}

		/// <summary>A new game in a freshly generated Grasslands, its chunks around the left start loaded; returns that start.</summary>
		StartPos PlayGrasslands(out GameHost host)
		{
			host = NewGame();
			StartPos left = GenerateGrasslands(host).startPositions.Find(s => s.ID == "reg-left");
			Region region = EnterRegion(host);
			Assert.True(FramesUntil(host, () => { Chunk c = region.GetChunk(left.x / 32 + 3, left.y / 32 + 1); return c != null && c.Loaded; }, 10));
			return left;
		}

		[Fact]
		public void GeneratedRegionIsSavedAndPlayedFromItsLeftStart()
		{
			GameHost host = NewGame();
			RegionGenerator generator = GenerateGrasslands(host);
			Assert.True(File.Exists(LevelPrefs.SavePath + save + "/Regions/Grasslands.rf"));
			StartPos left = generator.startPositions.Find(s => s.ID == "reg-left");
			ChunkB generated = generator.GetChunk(left.x / 32, (left.y - 1) / 32);

			Region region = EnterRegion(host);
			Assert.Equal(512, region.width);
			Vector3 player = GameManager.Instance.player.transform.position;
			Assert.Equal(left.x * 0.5f, player.x, 1);
			// The chunk the player stands in is read back from the file as it was generated.
			Chunk chunk = null;
			Assert.True(FramesUntil(host, () => (chunk = region.GetChunk(generated.chunkId.x, generated.chunkId.y)) != null && chunk.Loaded, 10));
			for (int x = 0; x < 32; x++)
				for (int y = 0; y < 32; y++)
				{
					Assert.Equal(generated.blocks[x, y], chunk.GetBlock(x, y));
					Assert.Equal(generated.backBlocks[x, y], chunk.GetBackBlock(x, y));
					Assert.Equal(generated.coverages[x, y], chunk.GetCoverage(x, y));
				}
		}

		[Theory]
		[InlineData("Left", "reg-left")]
		[InlineData("Right", "reg-right")]
		public void PlayerEntersFromEitherEdgeStandingOnScreen(string side, string id)
		{
			GameHost host = NewGame();
			StartPos start = GenerateGrasslands(host, side).startPositions.Find(s => s.ID == id);
			EnterRegion(host);
			Assert.True(FramesUntil(host, () => GameManager.Instance.player.Entity.Grounded, 20));
			host.Seconds(2);
			Vector3 player = GameManager.Instance.player.transform.position;
			Assert.InRange(player.x, start.x * 0.5f - 0.5f, start.x * 0.5f + 0.5f);
			Assert.InRange(player.y, start.y * 0.5f - 1f, start.y * 0.5f + 1f);
			Vector3 view = Camera.main.WorldToViewportPoint(player);
			Assert.InRange(view.x, 0.05f, 0.95f);
			Assert.InRange(view.y, 0.05f, 0.95f);
		}

		[Fact]
		public void CreaturesOfTheBiomeAppearAwayFromThePlayerAsTimePasses()
		{
			PlayGrasslands(out GameHost host);
			Func<EntityManager.Entity> creature = () => GameManager.Instance.Entities.Find(e => e.entityData != null && (e.entityData.entityName == "Bear" || e.entityData.entityName == "Bison"));
			Assert.Null(creature());
			Assert.True(FramesUntil(host, () => creature() != null, 60), "no creature appeared");
			float distance = Math.Abs(creature().transform.position.x - GameManager.Instance.player.transform.position.x);
			Assert.InRange(distance, 25f, 55f);
		}

		/// <summary>Points the mouse at the centre of a planet block.</summary>
		static void Aim(GameHost host, Vector2i block)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(block.x * 0.5f + 0.25f, block.y * 0.5f + 0.25f, 0f));
			Run(host, "mouse move " + s.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + s.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// A new game on the Flat map with the given items from the console (hotbar 1, 2, ...), the last one placed by the
		/// player's hand on the floor three blocks to the right; returns that item.
		/// </summary>
		static WorldItem PlayAndPlant(out GameHost host, params string[] items)
		{
			host = PlayFlat(BlockID.Stone);
			Command(host, "/admin on");
			foreach (string item in items)
				Command(host, "/additem " + item);
			Run(host, "key tap Alpha" + items.Length);
			Aim(host, P(3, 1));
			Run(host, "mouse click 0", "wait 0.5");
			WorldItem placed = Region.Instance.map.GetItem(P(3, 1));
			Assert.NotNull(placed);
			Assert.Equal(items[items.Length - 1], placed.misc.itemName);
			return placed;
		}

		/// <summary>The player's count of an item, with its pickups still lying about.</summary>
		static int Gathered(string item)
		{
			Item i = ItemDatabase.Instance.GetItem(item);
			return MenuManager.Instance.inventory.GetItemQuantity(i) + UnityEngine.Object.FindObjectsOfType<Pickup>().Where(p => p.Item == i).Sum(p => p.Quantity);
		}

		[Fact]
		public void TreeIsChoppedFallsAndGivesWood()
		{
			WorldItem tree = PlayAndPlant(out GameHost host, "StoneAxe", "Tree");
			Run(host, "key tap Alpha1");
			// One chop a click (2 of the axe's strength against the tree's resistance of 6), at the trunk (the camera
			// still settles).
			for (int i = 0; i < 3; i++)
			{
				Aim(host, P(3, 2));
				Run(host, "mouse click 0", "wait 0.6");
			}
			Assert.Equal(6, tree.damage);
			Aim(host, P(3, 2));
			Run(host, "mouse click 0", "wait 5");
			Assert.True(tree == null, "the tree still stands");
			Assert.Null(Region.Instance.map.GetItem(P(3, 1)));
			Assert.InRange(Gathered("Wood"), 3, 5);
		}

		[Fact]
		public void FruitIsHarvestedFromAFruitTreeThatStaysATree()
		{
			PlayAndPlant(out GameHost host, "AppleTree");
			Aim(host, P(3, 2));
			Run(host, "key tap R", "wait 1");
			Assert.InRange(Gathered("Apple"), 2, 3);
			Assert.Equal("Tree", Region.Instance.map.GetItem(P(3, 1)).misc.itemName);
		}

		[Fact]
		public void PlantedSaplingGrowsIntoATree()
		{
			PlayAndPlant(out GameHost host, "Sapling");
			// 30 game seconds to grow, twice that outside a city; checked every 20 to 40 seconds.
			host.Seconds(50f);
			Assert.Equal("Sapling", Region.Instance.map.GetItem(P(3, 1)).misc.itemName);
			Assert.True(FramesUntil(host, () => Region.Instance.map.GetItem(P(3, 1)).misc.itemName == "Tree", 60));
		}

		[Fact]
		public void HoePlowsTheDirtUnderTheCursor()
		{
			GameHost host = PlayFlat(BlockID.Stone);
			Command(host, "/admin on");
			Command(host, "/additem StoneHoe");
			Run(host, "key tap Alpha1");
			Aim(host, P(3, 0));
			Run(host, "mouse down 0", "wait 1", "mouse up 0", "wait 1");
			ChunkBlock cb = Region.Instance.GetChunkBlock(P(3, 0));
			Assert.Equal(CoverageID.PlowedDirt, Region.Instance.GetCoverage(cb.chunk, cb.x, cb.y));
		}

		[Fact]
		public void BreakingABlockDropsIt()
		{
			StartPos left = PlayGrasslands(out GameHost host);
			Region region = Region.Instance;
			int y = left.y;
			while (region.GetBlock(left.x, y) == BlockID.None) y--;
			ChunkBlock cb = region.GetChunkBlock(new Vector2i(left.x, y));
			ushort id = cb.chunk.GetBlock(cb.x, cb.y);
			Assert.Equal(0, cb.chunk.GetOre(cb.x, cb.y));

			// As a tool does (Hands): a weak hit cracks the block, hits adding up to its resistance break it.
			Block block = ItemDatabase.Instance.GetItem<Block>(id);
			Assert.False(cb.chunk.DamageBlock(1, cb.x, cb.y, 1));
			Assert.Single(cb.chunk.cracks);
			Assert.True(cb.chunk.DamageBlock((byte)(block.resistance - 1), cb.x, cb.y, 1));
			Assert.Equal(BlockID.None, region.GetBlock(left.x, y));
			Assert.Empty(cb.chunk.cracks);
			Pickup pickup = Assert.Single(UnityEngine.Object.FindObjectsOfType<Pickup>(), p => p.Item != null);
			Assert.Equal(id, pickup.Item.id);
			Assert.Equal(left.x * 0.5f + 0.25f, pickup.transform.position.x, 2);
		}

		/// <summary>
		/// A stone basin 10 cells wide 50 blocks above the region's surface level (with back blocks behind the water or
		/// not), and 300 of water poured at its top.
		/// </summary>
		static int PourIntoBasin(GameHost host, int x0, int y0, bool backWall)
		{
			Region region = Region.Instance;
			for (int x = x0; x <= x0 + 11; x++)
				region.SetBlock(x, y0, BlockID.Stone, false, true);
			for (int y = y0 + 1; y <= y0 + 6; y++)
			{
				region.SetBlock(x0, y, BlockID.Stone, false, true);
				region.SetBlock(x0 + 11, y, BlockID.Stone, false, true);
				for (int x = x0 + 1; x <= x0 + 10; x++)
				{
					region.RemoveBlock(x, y, false, false);
					region.SetLiquid(x, y, LiquidID.None, 0);
					if (backWall) region.SetBlock(x, y, BlockID.Stone, true, true);
				}
			}
			for (int x = x0 + 4; x <= x0 + 6; x++)
				Assert.True(region.SetLiquid(x, y0 + 6, LiquidID.Water, 100));
			host.Seconds(5);
			return Enumerable.Range(x0 + 1, 10).Sum(x => Enumerable.Range(y0 + 1, 6).Sum(y => Mass(x, y)));
		}

		static int Mass(int x, int y)
		{
			ChunkBlock cb = Region.Instance.GetChunkBlock(new Vector2i(x, y));
			return cb.chunk.liquidMass[cb.x, cb.y];
		}

		[Fact]
		public void PouredWaterFlowsDownAndSpreadsOverTheFloor()
		{
			StartPos left = PlayGrasslands(out GameHost host);
			int x0 = left.x + 60, y0 = Region.Instance.surfaceLevel + 50;
			Assert.Equal(300, PourIntoBasin(host, x0, y0, true));
			for (int x = x0 + 1; x <= x0 + 10; x++)
			{
				Assert.InRange(Mass(x, y0 + 1), 20, 40);
				Assert.Equal(0, Mass(x, y0 + 6));
			}
		}

		/// <summary>Points the game (GAME_ASSETS) at a copy of Assets in a temporary folder; returns its StreamingAssets/Maps.</summary>
		static string UseTempAssets()
		{
			Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			string source = Application.dataPath;
			string target = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid().ToString("N"));
			foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(source, target));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
				File.Copy(file, file.Replace(source, target));
			Environment.SetEnvironmentVariable("GAME_ASSETS", target);
			return Path.Combine(target, "StreamingAssets", "Maps");
		}

		[Fact]
		public void MapSavedInTheMapEditorIsPlayedAsARegion()
		{
			try
			{
				string maps = UseTempAssets();
				TestHost.Start("MapEditor");
				Map map = Region.Instance.map;
				Vector2i o = map.origin;
				for (int x = 0; x < 8; x++)
					map.SetFrontBlock((ushort)BlockID.Dirt, o + new Vector2i(x, 0), true);
				map.SetLiquid(LiquidID.Water, 60, o + new Vector2i(5, 1));
				map.SetMapLight(2, o + new Vector2i(1, 1));
				map.lightColor2 = new Color32(10, 20, 30, 255);
				map.music = "Village";
				MapEditor.MapEditorManager.Instance.SetStartPositions(new[] { new StartPos("Start", 2, 1) });
				Assert.True(map.Save(Path.Combine(maps, "Meadow.roam")));

				GameHost host = NewGame();
				WorldMapManager.Instance.LoadRegion("Meadow", "Start");
				Assert.True(FramesUntil(host, () => SceneManager.GetActiveScene().name == "Region", 5));
				Vector3 player = GameManager.Instance.player.transform.position;
				Assert.Equal((2 + o.x) * 0.5f + 0.25f, player.x, 2);
				Assert.Equal((1 + o.y) * 0.5f, player.y, 2);

				ChunkBlock ground = default(ChunkBlock);
				Assert.True(FramesUntil(host, () => (ground = Region.Instance.GetChunkBlock(o + new Vector2i(3, 0))).chunk != null && ground.chunk.Loaded, 10));
				Assert.Equal((ushort)BlockID.Dirt, ground.chunk.GetBlock(ground.x, ground.y));
				Assert.Equal((ushort)BlockID.None, ground.chunk.GetBlock(ground.x, ground.y + 1));
				ChunkBlock water = Region.Instance.GetChunkBlock(o + new Vector2i(5, 1));
				Assert.Equal(LiquidID.Water, water.chunk.liquidType[water.x, water.y]);
				// A map region plays the map's music and lights its cells with the map's colours.
				Map played = Region.Instance.map;
				Assert.Equal("Village", played.music);
				ChunkBlock lit = Region.Instance.GetChunkBlock(o + new Vector2i(1, 1));
				Assert.Equal(new Color32(10, 20, 30, 255), played.GetLightColor(lit.chunk.GetMapLight(lit.x, lit.y)));
			}
			finally
			{
				string copy = Environment.GetEnvironmentVariable("GAME_ASSETS");
				Environment.SetEnvironmentVariable("GAME_ASSETS", null);
				if (copy != null) Directory.Delete(copy, true);
			}
		}

		[Fact]
		public void MapEditorPaintsDirtPreviewsASelectionPoursWaterAndPlacesAHumanFromItsPalettes()
		{
			GameHost host = TestHost.Start("MapEditor");
			Map map = Region.Instance.map;
			Vector2i o = map.origin;
			// Cells left of and below the screen centre, where the editor's panels do not lie.
			Func<int, int, string> at = (x, y) =>
			{
				Vector3 s = Camera.main.WorldToScreenPoint(new Vector3((o.x + x) * 0.5f + 0.25f, (o.y + y) * 0.5f + 0.25f, 0f));
				return "mouse move " + (int)s.x + " " + (int)s.y;
			};
			Run(host, "click BlockList/ItemPickMap(Clone)", "click ItemToolButton", at(-14, -6), "mouse down 0", "frames 2", "mouse up 0", "frames 1");
			Assert.Equal((ushort)BlockID.Dirt, map.GetMapBlockData(o + new Vector2i(-14, -6)).block);
			// A Ctrl-drag selects, previewed with the preview block; letting go fills the selection.
			Run(host, "key down LeftControl", at(-16, -9), "mouse down 0", "frames 2", at(-13, -8), "frames 2");
			Assert.Equal(8, MapEditor.MapEditorManager.Instance.selection.Count);
			Run(host, "mouse up 0", "frames 1", "key up LeftControl", "frames 1");
			Assert.Equal((ushort)BlockID.Dirt, map.GetMapBlockData(o + new Vector2i(-15, -9)).block);
			// (Workers a region of an earlier test left may still log.)
			Assert.DoesNotContain(Host.Errors.ToArray(), e => e.Contains("PlaceMark"));

			UnityEngine.Object.FindObjectsOfType<MapEditor.EntityPickMap>().Single(e => e.Entity.entityName == "Human").name = "Human";
			Run(host, "click LiquidList/LiquidPick(Clone)", at(-15, -7), "mouse down 0", "frames 2", "mouse up 0", "frames 1",
				"click EntityList/Human", at(-10, -5), "mouse down 0", "frames 2", "mouse up 0", "frames 2");
			// Poured on the filled dirt, the water may spread along it.
			Assert.Contains(map.map.Values, d => d.liquid == LiquidID.Water);
			Assert.Equal("Human", Assert.Single(MapEditor.MapEditorManager.Instance.entities).GetComponent<EntityManager.Entity>().entityData.entityName);

			// Saved, the map lets the program quit without asking.
			string maps = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "maps");
			Directory.CreateDirectory(maps);
			// (The pointer goes back onto the map: the flag of being over the editor's panels is static.)
			Run(host, "click TopBar/Save", "type SaveWindow/Path \"" + maps + "\"", "type SaveWindow/FileName painted", "click SaveWindow/Confirm",
				at(-10, -5), "frames 1");
			Assert.True(map.Saved);
		}

		// ---- Rules the jobs rest on ----

		/// <summary>Fills a chunk's liquid masses (and options) with noise LZ4 cannot shrink: 2 (3) bytes a cell.</summary>
		static ushort[,] Noise(Chunk chunk, int cells, bool options, int seed)
		{
			System.Random rnd = new System.Random(seed);
			for (int i = 0; i < 1024; i++)
			{
				chunk.liquidMass[i % 32, i / 32] = i < cells ? (ushort)rnd.Next(1, 65535) : (ushort)0;
				chunk.options[i % 32, i / 32] = options ? (byte)rnd.Next(256) : (byte)0;
			}
			return (ushort[,])chunk.liquidMass.Clone();
		}

		static void AssertReloads(Region region, Chunk chunk, ushort[,] masses)
		{
			Array.Clear(chunk.liquidMass, 0, chunk.liquidMass.Length);
			region.LoadChunk(chunk);
			Assert.Equal(masses, chunk.liquidMass);
		}

		[Fact]
		public void ChunksLargerThanTheirSlotComeBackWholeThroughOverflowSlots()
		{
			GameHost host = NewGame();
			GenerateGrasslands(host);
			Region region = EnterRegion(host);
			Chunk[] c = new Chunk[4];
			Assert.True(FramesUntil(host, () => { for (int i = 0; i < 4; i++) if ((c[i] = region.GetChunk(1 + i, 12)) == null || !c[i].Loaded) return false; return true; }, 10));

			// One overflow slot (about 2 KB), two overflow slots (about 3 KB): each chain keeps to its own slots.
			ushort[,] a = Noise(c[0], 1024, false, 1);
			region.SaveChunk(c[0]);
			ushort[,] b = Noise(c[1], 1024, true, 2);
			region.SaveChunk(c[1]);
			ushort[,] d = Noise(c[2], 1024, true, 3);
			region.SaveChunk(c[2]);
			AssertReloads(region, c[0], a);
			AssertReloads(region, c[1], b);
			AssertReloads(region, c[2], d);

			// A chunk that fits again frees its slots; a chunk growing later takes slots no other chain holds.
			ushort[,] small = Noise(c[1], 10, false, 4);
			region.SaveChunk(c[1]);
			ushort[,] e = Noise(c[3], 1024, true, 5);
			region.SaveChunk(c[3]);
			ushort[,] a2 = Noise(c[0], 1024, true, 6);
			region.SaveChunk(c[0]);
			AssertReloads(region, c[1], small);
			AssertReloads(region, c[2], d);
			AssertReloads(region, c[3], e);
			AssertReloads(region, c[0], a2);
		}

		[Fact]
		public void ChunkPayloadBringsBackEveryLayerItWrote()
		{
			GameHost host = TestHost.Start("MapEditor");
			Chunk chunk = null;
			Assert.True(FramesUntil(host, () => (chunk = Region.Instance.GetChunk(16, 16)) != null && chunk.Loaded, 10));
			chunk.SetCoverage(1, 2, CoverageID.GreenGrass);
			chunk.SetOre(3, 4, OreID.Flint);
			chunk.liquidType[5, 6] = LiquidID.Water;
			chunk.liquidMass[5, 6] = 77;
			chunk.SetBlocked(7, 8, true);
			chunk.SetMusicMark(7, 8, true);
			chunk.SetMapLight(9, 10, 3);
			chunk.lightColor3 = new Color32(1, 2, 3, 255);
			chunk.lightColor5 = new Color32(4, 5, 6, 255);
			chunk.musicName = "Cave";
			chunk.ambientName = "Wind";
			chunk.audioSnapshot = Map.AudioSnapshot.Boss;
			byte[] buffer = null;
			chunk.Compact(ref buffer);

			chunk.SetCoverage(1, 2, CoverageID.None);
			chunk.SetOre(3, 4, OreID.None);
			chunk.liquidType[5, 6] = LiquidID.None;
			chunk.liquidMass[5, 6] = 0;
			chunk.options[7, 8] = 0;
			chunk.SetMapLight(9, 10, 0);
			chunk.lightColor3 = chunk.lightColor5 = new Color32(0, 0, 0, 255);
			chunk.musicName = chunk.ambientName = "";
			chunk.audioSnapshot = Map.AudioSnapshot.None;
			chunk.Load(Chunk.Unpack(buffer));

			Assert.Equal((ushort)CoverageID.GreenGrass, chunk.GetCoverage(1, 2));
			Assert.Equal((ushort)OreID.Flint, chunk.GetOre(3, 4));
			Assert.Equal(LiquidID.Water, chunk.liquidType[5, 6]);
			Assert.Equal(77, chunk.liquidMass[5, 6]);
			Assert.Equal(77, chunk.newLiquidMass[5, 6]);
			Assert.Equal(Chunk.m_blocked | Chunk.m_musicMark, (int)chunk.options[7, 8]);
			Assert.Equal(3, chunk.GetMapLight(9, 10));
			Assert.Equal(new Color32(1, 2, 3, 255), chunk.lightColor3);
			Assert.Equal(new Color32(4, 5, 6, 255), chunk.lightColor5);
			Assert.Equal("Cave", chunk.musicName);
			Assert.Equal("Wind", chunk.ambientName);
			Assert.Equal(Map.AudioSnapshot.Boss, chunk.audioSnapshot);
		}

		[Fact]
		public void WaterInTheOpenAboveTheSurfaceDrainsAway()
		{
			StartPos left = PlayGrasslands(out GameHost host);
			Assert.Equal(0, PourIntoBasin(host, left.x + 60, Region.Instance.surfaceLevel + 50, false));
		}

		/// <summary>An empty chunk of a new map in the map editor.</summary>
		static Chunk EmptyChunk()
		{
			GameHost host = TestHost.Start("MapEditor");
			Chunk chunk = null;
			Assert.True(FramesUntil(host, () => (chunk = Region.Instance.GetChunk(16, 16)) != null && chunk.Loaded, 10));
			return chunk;
		}

		/// <summary>Fills cells around (10, 10): "stone|dirt|back|grass|building dx dy; ...".</summary>
		static void Build(Chunk chunk, string cells)
		{
			foreach (string cell in cells.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] p = cell.Trim().Split(' ');
				int x = 10 + int.Parse(p[1]), y = 10 + int.Parse(p[2]);
				switch (p[0])
				{
					case "stone": chunk.SetBlock(x, y, BlockID.Stone, false, true); break;
					case "dirt": chunk.SetBlock(x, y, BlockID.Dirt, false, true); break;
					case "back": chunk.SetBlock(x, y, BlockID.Stone, true, true); break;
					case "grass": chunk.SetCoverage(x, y, CoverageID.GreenGrass); break;
					case "building": chunk.SetBuilding(x, y, true); break;
				}
			}
		}

		[Theory]
		[InlineData("", false, false)]
		[InlineData("stone 0 -1", false, true)]
		[InlineData("stone 1 1", false, true)]
		[InlineData("back 0 0", false, true)]
		[InlineData("back 1 0", false, false)]
		[InlineData("stone 0 0", false, false)]
		[InlineData("", true, false)]
		[InlineData("stone 1 0", true, true)]
		[InlineData("back -1 -1", true, true)]
		[InlineData("back 0 0", true, false)]
		public void BlockIsPlacedOnlyOnAFreeCellTouchingAnother(string cells, bool isBack, bool expected)
		{
			Chunk chunk = EmptyChunk();
			Build(chunk, cells);
			Assert.Equal(expected, chunk.CanPlaceBlock(10, 10, isBack));
		}

		[Theory]
		[InlineData("stone 1 -1", false, 0)]
		[InlineData("stone -1 -1", true, 0)]
		[InlineData("stone -1 -1", false, -1)]
		[InlineData("dirt 1 -1", false, -1)]
		[InlineData("dirt 0 -1; grass 0 -1", false, 1)]
		[InlineData("dirt 0 -1", false, -1)]
		[InlineData("back 0 0", false, 2)]
		[InlineData("dirt 0 0", false, -1)]
		[InlineData("dirt 0 0; building 0 0", false, 2)]
		public void NeededBlocksPickTheFirstSetWhoseCellsAllHold(string cells, bool flip, int expected)
		{
			Chunk chunk = EmptyChunk();
			Build(chunk, cells);
			NeededSet stoneRight = ScriptableObject.CreateInstance<NeededSet>();
			stoneRight.allowedBlocks.Add(BlockID.Stone);
			stoneRight.neededSet.Add(new NeededBlock(1, -1, NeededType.Needed));
			NeededSet grassBelow = ScriptableObject.CreateInstance<NeededSet>();
			grassBelow.neededCoverage = CoverageID.GreenGrass;
			grassBelow.neededSet.Add(new NeededBlock(0, -1, NeededType.Needed));
			NeededSet wallBehind = ScriptableObject.CreateInstance<NeededSet>();
			wallBehind.neededSet.Add(new NeededBlock(0, 0, NeededType.BackNeeded));
			Assert.Equal(expected, chunk.CheckNeededBlocks(new System.Collections.Generic.List<NeededSet> { stoneRight, grassBelow, wallBehind }, 10, 10, flip));
		}

		[Theory]
		[InlineData("", true)]
		[InlineData("back 1 0", true)]
		[InlineData("dirt 1 0", false)]
		[InlineData("dirt 1 0; building 1 0", true)]
		public void MarkedCellsMustBeFreeOfSolidBlocksOutsideBuildings(string cells, bool expected)
		{
			Chunk chunk = EmptyChunk();
			Build(chunk, cells);
			var marked = new System.Collections.Generic.List<MarkedBlock> { new MarkedBlock(0, 0, MarkedType.Normal), new MarkedBlock(1, 0, MarkedType.Normal), new MarkedBlock(0, 1, MarkedType.Normal) };
			Assert.Equal(expected, chunk.CheckMarkedBlocks(marked, 10, 10, false));
		}

		[Theory]
		[InlineData("dirt 1 0", true)]
		[InlineData("dirt 1 0; stone 1 1", false)]
		[InlineData("dirt 1 0; stone 1 1; building 1 1", true)]
		[InlineData("stone 1 0", false)]
		[InlineData("dirt 1 0; grass 1 0", false)]
		public void GrassSpreadsToUncoveredDirtOpenAbove(string cells, bool spreads)
		{
			Chunk chunk = EmptyChunk();
			Build(chunk, "dirt 0 0; grass 0 0; " + cells);
			bool wasGrass = chunk.GetCoverage(11, 10) != 0;
			Assert.Equal(spreads, chunk.SpreadGrass());
			Assert.Equal(spreads || wasGrass, chunk.GetCoverage(11, 10) == (ushort)CoverageID.GreenGrass);
		}
	}
}
