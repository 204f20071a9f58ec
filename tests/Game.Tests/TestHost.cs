using System;
using System.IO;
using GameHostProgram;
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
	}
}
