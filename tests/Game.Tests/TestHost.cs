using System;
using System.IO;
using GameHostProgram;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game through the host with HOME (saves, PlayerPrefs) in a fresh temporary folder.
	/// </summary>
	public static class TestHost
	{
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
