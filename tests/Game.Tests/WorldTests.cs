using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class WorldTests
	{
		static void Run(GameHost host, params string[] commands)
		{
			foreach (string c in commands)
			{
				string output = host.Execute(c);
				Assert.True(string.IsNullOrEmpty(output), c + ": " + output);
			}
		}

		/// <summary>Runs frames (letting worker threads go on) until the condition holds or the seconds pass.</summary>
		static bool FramesUntil(GameHost host, Func<bool> done, float seconds)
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

		/// <summary>A new game through the menu (save "Alice", on the world map).</summary>
		static GameHost NewGame()
		{
			GameHost host = TestHost.Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Alice", "click CharCreation/Ok", "wait 1");
			Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
			return host;
		}

		/// <summary>
		/// Enters Grasslands from the left on the world map and lets the RegionGenerator scene make it, 512 x 640 blocks
		/// instead of 4096 x 2560 (the generator's size is not serialized: it is set on the copy the scene made, whose
		/// Start is run again).
		/// </summary>
		static RegionGenerator GenerateGrasslands(GameHost host)
		{
			Run(host, "click Grasslands", "click EnterLeft", "wait 1");
			Assert.Equal("RegionGenerator", SceneManager.GetActiveScene().name);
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
		static Region EnterRegion(GameHost host)
		{
			Run(host, "key tap Space");
			Assert.True(FramesUntil(host, () => SceneManager.GetActiveScene().name == "Region", 5));
			return Region.Instance;
		}

		[Fact]
		public void GeneratedRegionIsSavedAndPlayedFromItsLeftStart()
		{
			GameHost host = NewGame();
			RegionGenerator generator = GenerateGrasslands(host);
			string file = LevelPrefs.SavePath + "Alice/Regions/Grasslands.rf";
			Assert.True(File.Exists(file));
			StartPos left = generator.startPositions.Find(s => s.ID == "reg-left");
			ChunkB generated = generator.GetChunk(left.x / 32, (left.y - 1) / 32);

			EnterRegion(host);
			Region region = Region.Instance;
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
			finally { Environment.SetEnvironmentVariable("GAME_ASSETS", null); }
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
	}
}
