using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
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

		/// <summary>
		/// A new game ("Tester") entering "Flat", a map made with the game's Map class in a temporary copy of the assets:
		/// a floor of dirt on map row 0 from x -30 to 29, the given block at the given map cells, and the start "Start" at
		/// (0, 1). Returns once the player stands on the floor.
		/// </summary>
		public static GameHost PlayFlat(BlockID block, params Vector2i[] blocks)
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

			GameHost host = Start();
			Run(host, "click Play", "click NewSave", "type CharCreation/Name Tester", "click CharCreation/Ok", "wait 1");
			Map map = new Map();
			for (int x = -30; x < 30; x++)
				map.map[Utils.ConvertToKeySigned(new Vector2i(x, 0))] = new MapBlockData((ushort)BlockID.Dirt);
			foreach (Vector2i b in blocks)
				map.map[Utils.ConvertToKeySigned(b)] = new MapBlockData((ushort)block);
			map.startPositions = new[] { new StartPos("Start", 0, 1) };
			Assert.True(map.Save(Path.Combine(assets, "StreamingAssets", "Maps", "Flat.roam")));
			WorldMapManager.Instance.LoadRegion("Flat", "Start");
			host.Seconds(1);
			Assert.Equal("Region", SceneManager.GetActiveScene().name);
			// The chunks load on worker threads: a loaded machine may need more frames before the floor is there.
			DateTime until = DateTime.Now.AddSeconds(20);
			while (!GameManager.Instance.player.Entity.Grounded && DateTime.Now < until) host.Frames(10);
			Assert.True(GameManager.Instance.player.Entity.Grounded);
			return host;
		}

		/// <summary>Runs frames (letting worker threads go on) until the condition holds or the seconds pass.</summary>
		public static bool FramesUntil(GameHost host, Func<bool> done, float seconds)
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

		/// <summary>
		/// Enters Grasslands from the left on the world map and lets the RegionGenerator scene make it, 512 x 640 blocks
		/// instead of 4096 x 2560 (the generator's size is not serialized: it is set on the copy the scene made, whose
		/// Start is run again).
		/// </summary>
		public static RegionGenerator GenerateGrasslands(GameHost host)
		{
			Run(host, "click Grasslands", "wait 0.5", "click EnterLeft", "wait 1");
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

	}
}
