using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityManager;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game through the host with HOME (PlayerPrefs) in a fresh temporary folder. Saves go under the
	/// documents folder, fixed for the run by test.runsettings and emptied once when the run starts.
	/// </summary>
	public static class TestHost
	{
		static TestHost()
		{
			string saves = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games");
			if (saves.StartsWith(Path.GetTempPath()) && Directory.Exists(saves)) Directory.Delete(saves, true);
		}

		public static GameHost Start(string scene = null)
		{
			string home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			// A new program: the biome database the last run loaded names its creatures and sounds, which went with it.
			BiomeDatabase.biomeDatabase = null;
			GameHost host = new GameHost();
			host.Start(scene);
			host.Frames(2);
			return host;
		}

		/// <summary>Runs host commands, each of which must answer nothing.</summary>
		public static void Run(GameHost host, params string[] commands)
		{
			foreach (string c in commands)
			{
				string output = host.Execute(c);
				Assert.True(string.IsNullOrEmpty(output), c + ": " + output);
			}
		}

		/// <summary>Types a line into the game's console and runs it.</summary>
		public static void Command(GameHost host, string line)
		{
			Run(host, "key tap Slash", "type CommandLine/Input \"" + line + "\"", "key tap Return");
		}

		/// <summary>A planet block position from map coordinates (the map lies at the default origin).</summary>
		public static Vector2i P(int x, int y) { return Map.defaultOrigin + new Vector2i(x, y); }

		/// <summary>Spawns an entity with the console's /spawn at the mouse, put on the given world point.</summary>
		public static Entity Spawn(GameHost host, string name, Vector3 at)
		{
			Vector3 screen = Camera.main.WorldToScreenPoint(at);
			Run(host, "mouse move " + screen.x.ToString(CultureInfo.InvariantCulture) + " " + screen.y.ToString(CultureInfo.InvariantCulture),
				"key tap Slash", "type CommandLine/Input \"/admin on\"", "key tap Return",
				"key tap Slash", "type CommandLine/Input \"/spawn " + name + "\"", "key tap Return");
			Entity entity = UnityEngine.Object.FindObjectsOfType<Entity>().Single(e => e.entityData != null && e.entityData.entityName == name);
			host.Frames(10);
			return entity;
		}

		/// <summary>Swings the player's melee hit box once (on for a few frames) with the given damage.</summary>
		public static void Swing(GameHost host, int damage)
		{
			Entity player = GameManager.Instance.player.Entity;
			HitBox hitBox = player.transform.Find("MeleeHitBox").GetComponent<HitBox>();
			hitBox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, player, HitPower.Weak));
			host.Frames(5);
			hitBox.Deactivate();
			host.Frames(30);
		}

		/// <summary>Points the game (GAME_ASSETS) at a fresh copy of its assets in a temporary folder.</summary>
		public static void UseTempAssets()
		{
			Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			string source = Application.dataPath;
			string assets = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = assets + file.Substring(source.Length);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			Environment.SetEnvironmentVariable("GAME_ASSETS", assets);
		}

		/// <summary>
		/// A new game ("Tester") entering "Flat", a map made with the game's Map class in a temporary copy of the assets:
		/// a floor of dirt on map row 0 from x -30 to 29, the given block at the given map cells, and the start "Start" at
		/// (0, 1). Returns once the player stands on the floor.
		/// </summary>
		public static GameHost PlayFlat(BlockID block, params Vector2i[] blocks)
		{
			UseTempAssets();
			return NewGameInFlat(block, blocks);
		}

		/// <summary>As PlayFlat, in the assets the game uses now (where an editor has exported into).</summary>
		public static GameHost NewGameInFlat(BlockID block, params Vector2i[] blocks)
		{
			GameHost host = Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
			Map map = new Map();
			for (int x = -30; x < 30; x++)
				map.map[Utils.ConvertToKeySigned(new Vector2i(x, 0))] = new MapBlockData((ushort)BlockID.Dirt);
			foreach (Vector2i b in blocks)
				map.map[Utils.ConvertToKeySigned(b)] = new MapBlockData((ushort)block);
			map.startPositions = new[] { new StartPos("Start", 0, 1) };
			Assert.True(map.Save(Path.Combine(Application.streamingAssetsPath, "Maps", "Flat.roam")));
			EnterMap(host, "Flat", "Start");
			return host;
		}

		/// <summary>Enters a map of StreamingAssets/Maps from the world map, as the world map does, at the given start; returns
		/// once the player stands on the floor.</summary>
		public static void EnterMap(GameHost host, string map, string start)
		{
			WorldMapManager.Instance.LoadRegion(map, start);
			host.Seconds(1);
			Assert.Equal("Region", SceneManager.GetActiveScene().name);
			// The chunks load on worker threads: a loaded machine may need more frames before the floor is there.
			DateTime until = DateTime.Now.AddSeconds(20);
			while (!GameManager.Instance.player.Entity.Grounded && DateTime.Now < until) host.Frames(10);
			Assert.True(GameManager.Instance.player.Entity.Grounded);
		}
	}
}
