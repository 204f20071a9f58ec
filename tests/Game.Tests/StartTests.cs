/*
 * Drives the game through TestHost and checks its screens: a fresh start opens the Menu scene
 * showing Play and Quit, and a language and resolution picked in Options before quitting are
 * written to playerprefs.json and shown again after restarting.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void TestShaderOpensTheMainMenu()
		{
			var host = TestHost.Start();
			Assert.Equal("Menu", SceneManager.GetActiveScene().name);
			string screen = host.Screen();
			Assert.Contains("\"Play\"", screen);
			Assert.Contains("\"Quit\"", screen);
		}

		[Fact]
		public void QuitKeepsTheChosenLanguageAndResolution()
		{
			var host = TestHost.Start();
			TestHost.Run(host, "click MainMenu/Options", "wait 0.5", "click Language/Field", "click Português-Brasil",
				"click Resolution/Field", "click 1280x720", "quit");

			// Quitting wrote the settings; the next start reads them.
			string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"));
			Assert.Contains("\"CurrentLanguage\": \"brazilian\"", prefs);
			Assert.Contains("\"Screenmanager Resolution Width\": 1280", prefs);
			host.Start();
			host.Seconds(0.5f);
			// After the restart, Jogar on the main menu shows the Brazilian Portuguese choice was
			// reloaded.
			Assert.Contains("\"Jogar\"", host.Screen("MainMenu"));
			Assert.Contains("\"1280x720\"", host.Screen("Resolution/Field"));
		}
	}
}
