/*
 * Drives the main menu, options, character creation, save list and in-game console through a game
 * host. Each test checks what the screen shows and what was written to disk and PlayerPrefs.
 * NewName gives each test unique save names and records them. Dispose deletes every folder
 * starting with those names and resets cInput bindings, since the save folder is shared across the
 * run. MakeSave writes a save straight through the menu's SaveChar, EnterRegion loads one into the
 * RegionLeft map, and Console types a line into the command line. OtherSavesRead clears host
 * errors, so a test's error checks are not tripped by errors from reading other tests' saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : IDisposable
	{
		// ---- helpers ----

		// Saves live under LevelPrefs.SavePath (MyDocuments, fixed for the whole run): each test removes its own.
		readonly List<string> saves = new List<string>();

		public void Dispose()
		{
			// Resets the key bindings, which a rebinding test may have saved.
			cInput.ResetInputs();
			// Folders are matched by prefix, so numbered copies such as name1 and name2 are
			// deleted too.
			foreach (string s in saves)
				foreach (string dir in Directory.GetDirectories(LevelPrefs.SavePath, s + "*"))
					Directory.Delete(dir, true);
		}

		string NewName()
		{
			// Mt plus eight hex characters of a GUID keeps names distinct between tests and longer
			// than the three-character minimum.
			string name = "Mt" + Guid.NewGuid().ToString("N").Substring(0, 8);
			saves.Add(name);
			return name;
		}

		static string Scene { get { return SceneManager.GetActiveScene().name; } }

		/// <summary>
		/// SavePath is concatenated without adding a separator before the save folder.
		/// </summary>
		static string PlayerFile(string save) { return LevelPrefs.SavePath + save + "/playerData.bin"; }

		/// <summary>A save written by the menu's own SaveChar (the writer behind the Ok button), starting in region at startID.</summary>
		static string MakeSave(GameHost host, string name, string region, string startID, bool female = false)
		{
			MainMenuManager menu = MainMenuManager.Instance;
			// Sets where the new character begins. SaveChar returns the folder name it chose,
			// which can differ from the typed name.
			menu.initialRegion = region;
			menu.startID = startID;
			// The gender is clicked before SaveChar so that the save records it.
			if (female) host.Click("GenderSelect/Female");
			menu.charCreation.inputName.text = name;
			return menu.SaveChar();
		}

		/// <summary>A fresh save on the small map RegionLeft, opened in the Region scene through the menu's LoadGame.</summary>
		GameHost EnterRegion(out string save)
		{
			var host = StartMenu();
			save = MakeSave(host, NewName(), "RegionLeft", "reg-left");
			MainMenuManager.Instance.LoadGame(save, "RegionLeft");
			// Waits one and a half seconds for the region to load before checking that the state
			// is Playing.
			host.Seconds(1.5f);
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
			return host;
		}

		/// <summary>Opens the console with "/", types the line and presses Enter.</summary>
		static void Console(GameHost host, string line)
		{
			host.Execute("key tap Slash");
			// Opening the console switches the game state to Menu; this is checked before typing.
			Assert.Equal(GameState.Menu, GameManager.Instance.State);
			host.TypeInto("CommandLine/Input", line);
			host.Execute("key tap Return");
		}

		/// <summary>The messages on screen, oldest first.</summary>
		static string[] Messages(GameHost host)
		{
			// Keeps only lines with a quoted message and strips everything up to the first quote,
			// plus the closing quote. For example, X: "Admin mode On" gives Admin mode On.
			return host.Screen("Canvas/MessageManager").Split('\n').Where(l => l.Contains("\""))
				.Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"').Trim()).ToArray();
		}

		/// <summary>Runs frames until the scene changes and no further (the new scene's Starts have not run).</summary>
		static void UntilScene(GameHost host, string scene, float seconds = 3f)
		{
			// At 60 frames per second the 3 s default allows 180 frames. The loop stops on the
			// first frame where the scene matches.
			for (int i = 0; i < seconds * 60 && Scene != scene; i++) host.Frames(1);
			Assert.Equal(scene, Scene);
		}

		/// <summary>The save's row in the list (rows are clones of one template), named after it so a click finds it.</summary>
		static GameObject Row(string save)
		{
			GameObject row = GameObject.FindObjectsOfType<SaveViewer>().Single(v => v.saveName == save).gameObject;
			// Rows share one template name, so this row is renamed after its save.
			row.name = save;
			return row;
		}

		/// <summary>The option of a popup (Display, Textures, Language...) showing text, named after it so a click finds it.</summary>
		static string PopupChoice(GameHost host, string popup, string text)
		{
			host.Click(popup + "/Field");
			PopupOption option = GameHost.FindObject(popup + "/Options/Container").GetComponentsInChildren<PopupOption>().Single(o => o.text.text == text);
			// Renames the chosen option so the returned path addresses it.
			option.name = text;
			return popup + "/Options/Container/" + text;
		}

		/// <summary>Starts the host at the Menu scene (its save list has been read).</summary>
		static GameHost StartMenu()
		{
			var host = TestHost.Start("Menu");
			OtherSavesRead();
			return host;
		}

		/// <summary>Starts the host again at scene, keeping HOME (PlayerPrefs) and the saves.</summary>
		static void Restart(GameHost host, string scene)
		{
			host.Start(scene);
			// Two frames let the restarted scene build before errors are cleared.
			host.Frames(2);
			OtherSavesRead();
		}

		/// <summary>
		/// The save folder is shared with every other test of the run (MyDocuments does not follow the HOME each test
		/// sets): errors the save list met reading their saves are not this test's.
		/// </summary>
		static void OtherSavesRead()
		{
			// Drops every error the host has gathered so far.
			Host.Errors.Clear();
		}

		// ---- jobs ----

		[Fact]
		public void NewCharacterGetsASaveAndOpensTheWorldMap()
		{
			var host = StartMenu();
			string name = NewName();
			// An empty string from Click means the click succeeded.
			Assert.Equal("", host.Click("Play"));
			host.Seconds(0.5f);
			Assert.Equal("", host.Click("NewSave"));
			host.Seconds(0.5f);
			// The name is typed with spaces around it; the file below holds it trimmed.
			host.TypeInto("CharCreation/Name", "  " + name + " ");
			Assert.Equal("", host.Click("CharCreation/Ok"));
			UntilScene(host, "WorldMap");
			host.Frames(2);

			// The new player file starts with the Int32 6 and holds the name as a length-prefixed
			// string at offset 129.
			using (var r = new BinaryReader(File.OpenRead(PlayerFile(name))))
			{
				Assert.Equal(6, r.ReadInt32());
				r.BaseStream.Position = 129;
				Assert.Equal(name, r.ReadString());
			}
			Assert.Equal(name, PlayerPrefs.GetString("saveName"));
			// The marker stands at the left exit of the region a new character starts by.
			WorldMapRegion grasslands = GameHost.FindObject("Grasslands").GetComponent<WorldMapRegion>();
			// Positions are compared in two dimensions, so z is ignored.
			Assert.Equal((Vector2)grasslands.transform.position + grasslands.leftExit, (Vector2)WorldMapManager.Instance.Player.transform.position);
			Assert.Empty(Host.Errors);
		}

		[Theory]
		[InlineData("ab")]
		[InlineData("  ab   ")]
		[InlineData("")]
		public void NameUnderThreeCharactersGivesThePopup(string name)
		{
			var host = StartMenu();
			host.Click("Play");
			host.Click("NewSave");
			host.TypeInto("CharCreation/Name", name);
			host.Click("CharCreation/Ok");
			host.Seconds(1);

			// No save is written and the game is not loaded (SaveChar and LoadGame go together).
			Assert.Equal("Menu", Scene);
			// The localised minimum-name message is shown. The "  ab   " case shows that the name
			// is trimmed before its length is checked.
			Assert.Contains("\"" + LanguageManager.Instance.GetString("ui.MinName") + "\"", host.Screen("Confirmation"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SaveRowOpensTheSave(bool female)
		{
			var host = StartMenu();
			string save = MakeSave(host, NewName(), "RegionLeft", "reg-left", female);
			// Restarting makes the menu list the save as read from disk.
			Restart(host, "Menu");
			host.Click("Play");
			host.Seconds(1);

			// The row reads the save's header: name and the preview of the right gender (only males have facial hair fields).
			// Rows are clones of one template: the click finds this one by the name it shows.
			GameObject row = GameObject.FindObjectsOfType<SaveViewer>().Single(v => v.saveName == save).gameObject;
			Assert.Equal(save, row.GetComponent<SaveViewer>().charName.text);
			// The Female preview is active only for a female save.
			Assert.Equal(female, row.transform.Find("Female").gameObject.activeSelf);
			Assert.Equal("", host.Click(save));
			UntilScene(host, "Region");
			host.Seconds(1);

			Assert.Equal(GameState.Playing, GameManager.Instance.State);
			Assert.Equal(save, GameManager.Instance.player.charName);
			Assert.Equal(female ? Gender.Female : Gender.Male, GameManager.Instance.player.gender);
			Assert.Empty(Host.Errors);
		}

		[Theory]
		[InlineData("Confirm", false)]
		[InlineData("Cancel", true)]
		public void DeletingASaveAsksFirst(string answer, bool kept)
		{
			var host = StartMenu();
			// The save starts on the world map, so no map region is involved.
			string save = MakeSave(host, NewName(), "WorldMap", "#Grasslands@left");
			Restart(host, "Menu");
			host.Click("Play");
			host.Seconds(1);
			GameObject row = Row(save);

			// The row's Delete button asks for confirmation first.
			Assert.Equal("", host.Click(save + "/Delete"));
			Assert.Contains(LanguageManager.Instance.GetString("ui.ConfirmDeleteSave"), host.Screen("Confirmation"));
			Assert.Equal("", host.Click("Confirmation/" + answer));
			host.Seconds(0.5f);

			Assert.Equal(kept, Directory.Exists(LevelPrefs.SavePath + save));
			// A destroyed Unity object compares equal to null, so this tells whether the row was
			// removed.
			Assert.Equal(kept, row != null);
		}

		[Fact]
		public void TextureQualityChoiceIsStored()
		{
			var host = StartMenu();
			host.Click("MainMenu/Options");
			host.Seconds(0.5f);
			Assert.Equal("", host.Click(PopupChoice(host, "Textures", "Low")));
			host.Frames(2);

			// The Low choice is stored in PlayerPrefs as 2, and after a restart the field shows
			// Low again.
			Assert.Equal(2, PlayerPrefs.GetInt("ui.TextureQuality"));
			Restart(host, "Menu");
			Assert.Contains("\"Low\"", host.Screen("Textures/Field"));
		}

		[Fact]
		public void VolumeSliderSetsTheScenesMixer()
		{
			var host = StartMenu();
			host.Click("MainMenu/Options");
			host.Seconds(0.5f);
			// The set command moves the Music slider to −20.
			Assert.Equal("", host.Execute("set Options/Music -20"));

			float volume;
			Assert.True(AudioManager.Instance.audioMixer.GetFloat("MusicVolume", out volume));
			// Both the mixer's MusicVolume parameter and PlayerPrefs hold the slider's value.
			Assert.Equal(-20f, volume);
			Assert.Equal(-20f, PlayerPrefs.GetFloat("MusicVolume"));
		}

		[Fact]
		public void LookButtonsChangeThePreview()
		{
			var host = StartMenu();
			host.Click("Play");
			host.Click("NewSave");
			host.Seconds(0.5f);
			SpineCharacter male = MainMenuManager.Instance.charCreation.maleChar;
			Spine.Skin skin = male.GetComponent<Spine.Unity.SkeletonGraphic>().Skeleton.Skin;
			// Clicks Next once on each look part of the male preview.
			foreach (string part in new[] { "Face", "Hair", "HairColor", "FacialHair", "FacialHairColor", "SkinColor" })
				Assert.Equal("", host.Click(part + "/Next"));

			// After one Next each, the numbered choices read 1 and the colours read Brown.
			Assert.Equal(new object[] { 1, 1, SpineCharacter.HairColor.Brown, 1, SpineCharacter.HairColor.Brown, SpineCharacter.SkinColor.Brown },
				new object[] { male.selectedFace, male.selectedHair, male.selectedHairColor, male.selectedFacialHair, male.selectedFacialHairColor, male.selectedSkinColor });
			// The look change gives the skeleton a different Skin object from the one it had
			// before.
			Assert.NotSame(skin, male.GetComponent<Spine.Unity.SkeletonGraphic>().Skeleton.Skin);
			Assert.Empty(Host.Errors);
		}

		[Fact]
		public void RebindingAKeyIsKeptAcrossStarts()
		{
			var host = StartMenu();
			host.Click("MainMenu/Options");
			host.Click("Canvas/Options/Controls");
			host.Seconds(0.5f);
			// Clicking the Jump entry makes the next key press, G, its new binding.
			Assert.Equal("", host.Click("Content/Jump"));
			host.Execute("key tap G");

			Assert.Contains("\"G\"", host.Screen("Content/Jump/Key"));
			// The binding is written to playerprefs.json under persistentDataPath with a trailing
			// bar.
			Assert.Contains("\"G|\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json")));
			Restart(host, "Menu");
			host.Frames(2);
			Assert.Contains("\"G\"", host.Screen("Content/Jump/Key"));
		}

		[Fact]
		public void WorldMapShowsARegionAndEntersIt()
		{
			var host = StartMenu();
			string save = MakeSave(host, NewName(), "WorldMap", "#Grasslands@left");
			MainMenuManager.Instance.LoadGame(save, "WorldMap");
			UntilScene(host, "WorldMap");
			host.Frames(2);

			Assert.Equal("", host.Click("Grasslands"));
			host.Seconds(0.5f);
			Assert.Contains("\"" + LanguageManager.Instance.GetString("region.Grasslands") + "\"", host.Screen("RegionInfo/RegionName"));
			// Entering through the right side records reg-right as the start.
			Assert.Equal("", host.Click("RegionInfo/LeftRight/EnterRight"));

			// The region has no file in this save yet: it is generated first.
			UntilScene(host, "RegionGenerator");
			Assert.Equal("#Grasslands", PlayerPrefs.GetString("region"));
			// A throwaway WorldMapChar reads the player file to check what the map wrote there.
			var reader = new GameObject("Reader").AddComponent<WorldMapChar>();
			reader.Load(PlayerFile(save));
			Assert.Equal("#Grasslands", reader.regionID);
			Assert.Equal("reg-right", reader.startID);
		}

		[Fact]
		public void ConsoleSetsAndReadsAVariableInAdminMode()
		{
			string save;
			var host = EnterRegion(out save);
			Console(host, "/setint gold 5");
			// Without admin mode the set is ignored and gold stays 0.
			Assert.Equal(0, GameManager.Instance.player.GetInt("gold"));
			Console(host, "/admin on");
			Console(host, "/setint gold 5");
			Console(host, "/getint gold");

			// Only commands entered after admin mode is on print messages.
			Assert.Equal(new[] { "Admin mode On", "Variable gold set to 5", "gold value is 5" }, Messages(host));
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
		}

		[Fact]
		public void SaveAndQuitKeepsTheGame()
		{
			string save;
			var host = EnterRegion(out save);
			Console(host, "/admin on");
			Console(host, "/setint gold 7");
			Console(host, "/setstring home Kuda");
			Console(host, "/setbool met true");
			Console(host, "/addtechnology Agriculture");
			// The seed is noted now to check that it survives the save and reload.
			int seed = TimeManager.Instance.Seed;
			host.Execute("key tap Escape");
			Assert.Equal("", host.Click("Quit/SaveAndQuit"));
			// Allows up to 10 frames for the menu scene to appear.
			Assert.True(WorldTests.FramesUntil(host, () => Scene == "Menu", 10));
			host.Frames(2);
			OtherSavesRead();
			using (var r = new BinaryReader(File.OpenRead(PlayerFile(save))))
				Assert.Equal(7, r.ReadInt32());

			MainMenuManager.Instance.LoadGame(save, "RegionLeft");
			UntilScene(host, "Region");
			host.Seconds(1);
			PlayerCharacter player = GameManager.Instance.player;
			Assert.Equal(7, player.GetInt("gold"));
			Assert.Equal("Kuda", player.GetString("home"));
			Assert.True(player.GetBool("met"));
			Assert.True(player.HasTechnology(TechnologyDatabase.Instance.Get("Agriculture")));
			// gameData.bin brought back the world's seed.
			Assert.Equal(seed, TimeManager.Instance.Seed);
			Assert.Empty(Host.Errors);
		}

		[Fact]
		public void ThirstIsKeptBySaveAndQuitAndADeathLeavesForty()
		{
			string save;
			var host = EnterRegion(out save);
			Console(host, "/admin on");
			Console(host, "/setwater 20");
			host.Execute("key tap Escape");
			Assert.Equal("", host.Click("Quit/SaveAndQuit"));
			Assert.True(WorldTests.FramesUntil(host, () => Scene == "Menu", 10));
			host.Frames(2);
			MainMenuManager.Instance.LoadGame(save, "RegionLeft");
			UntilScene(host, "Region");
			host.Seconds(1);
			// The thirst set before the save is back after loading.
			Assert.Equal(20, GameManager.Instance.player.entityInfo.CurrentThirst);

			// A death saves the region and enters it again, with the thirst a death leaves.
			GameManager died = GameManager.Instance;
			// Damage of 1000 kills the player. The death enters the region again under a new
			// GameManager.
			died.player.Entity.Damage(1000, true);
			// Waits up to 10 frames for a different GameManager to reach Playing.
			Assert.True(WorldTests.FramesUntil(host, () => GameManager.Instance != died && GameManager.Instance.State == GameState.Playing, 10));
			Assert.Equal(40, GameManager.Instance.player.entityInfo.CurrentThirst);
		}

		// ---- rules ----

		[Fact]
		public void SaveFoldersOfOneNameGetANumberAndKeepTheName()
		{
			var host = StartMenu();
			string name = NewName();
			Assert.Equal(name, MakeSave(host, name, "WorldMap", "#Grasslands@left"));
			// Clashing names get 1, then 2, appended. The spaces show that the name is trimmed
			// before the clash is checked.
			Assert.Equal(name + "1", MakeSave(host, " " + name, "WorldMap", "#Grasslands@left"));
			Assert.Equal(name + "2", MakeSave(host, name + " ", "WorldMap", "#Grasslands@left"));

			// All three folders store the same trimmed name.
			foreach (string folder in new[] { name, name + "1", name + "2" })
				using (var r = new BinaryReader(File.OpenRead(PlayerFile(folder))))
				{
					r.BaseStream.Position = 129;
					Assert.Equal(name, r.ReadString());
				}
		}

		[Theory]
		[InlineData("WorldMap", "WorldMap")]
		[InlineData("#Grasslands", "RegionGenerator")]
		[InlineData("RegionLeft", "Region")]
		public void LoadingASaveOpensTheSceneOfItsRegion(string region, string scene)
		{
			var host = StartMenu();
			string save = MakeSave(host, NewName(), region, region == "WorldMap" ? "#Grasslands@left" : "reg-left");
			// The region picks the scene: WorldMap stays on the map, a generated region starting
			// with # goes to RegionGenerator, and RegionLeft goes to Region.
			MainMenuManager.Instance.LoadGame(save, region);
			UntilScene(host, scene);
			Assert.Equal(save, PlayerPrefs.GetString("saveName"));
			Assert.Equal(region, PlayerPrefs.GetString("region"));
		}

		[Fact]
		public void LanguageChangeWarnsOnlyWhenTheLanguageChanges()
		{
			var host = StartMenu();
			host.Click("MainMenu/Options");
			// Picking the current language changes nothing and shows no confirmation.
			string english = LanguageManager.Instance.CurrentLanguageNativeName;
			host.Click(PopupChoice(host, "Language", english));
			host.Frames(2);
			Assert.False(GameHost.FindObject("Confirmation").activeInHierarchy);

			// Any other available language shows the confirmation, becomes current and is stored.
			string other = LanguageManager.Instance.GetAvailableLanguagesNativeNames().First(n => n != english);
			host.Click(PopupChoice(host, "Language", other));
			host.Frames(2);
			Assert.True(GameHost.FindObject("Confirmation").activeInHierarchy);
			Assert.Equal(LanguageManager.Instance.CurrentLanguage.ToString(), PlayerPrefs.GetString("CurrentLanguage"));
			Assert.Equal(other, LanguageManager.Instance.CurrentLanguageNativeName);
		}

		[Theory]
		[InlineData("/getint gold", "")]
		[InlineData("/Admin on|/getint gold", "")]
		[InlineData("/admin on|/admin off|/getint gold", "Admin mode On|Admin mode Off")]
		[InlineData("/admin on|/admin maybe|/getint gold", "Admin mode On|gold value is 0")]
		[InlineData("/admin on|/setbool met yes|/getbool met", "Admin mode On|Variable met set to false|met value is False")]
		[InlineData("/admin on|/setbool met TRUE|/getbool met", "Admin mode On|Variable met set to true|met value is True")]
		[InlineData("/admin on|/setint gold many|/getint gold", "Admin mode On|gold value is 0")]
		[InlineData("/admin on|/setstring a b c|/getstring a", "Admin mode On|a value is")]
		[InlineData("/admin on|/gettime t", "Admin mode On|t value is 1.79769313486232E+308")]
		[InlineData("/admin on|/changequeststage q1 s1", "Admin mode On|Player doesn't have quest q1")]
		public void ConsoleCommandRules(string lines, string messages)
		{
			// Several cases print nothing. "/Admin" in capitals leaves admin mode off, "maybe"
			// keeps it on, and "many" leaves gold at 0. "yes" sets false, "TRUE" sets true, and an
			// unset time reads as double.MaxValue.
			string save;
			var host = EnterRegion(out save);
			// Each bar-separated part is entered as its own console line, and the messages are
			// joined with bars for comparison.
			foreach (string line in lines.Split('|')) Console(host, line);
			Assert.Equal(messages, string.Join("|", Messages(host)));
		}

		[Fact]
		public void ConsoleHistoryStepsThroughDistinctLines()
		{
			string save;
			var host = EnterRegion(out save);
			Console(host, "/fps on");
			Console(host, "/fps on");
			Console(host, "/ui on");
			host.Execute("key tap Slash");
			var input = GameHost.FindObject("CommandLine/Input").GetComponent<TMPro.TMP_InputField>();
			// The repeated line is kept once. Up stops at /fps on, and Down past the newest line
			// returns to the bare slash the console opened with.
			string[] keys = { "UpArrow", "UpArrow", "UpArrow", "DownArrow", "DownArrow", "DownArrow" };
			string[] expected = { "/ui on", "/fps on", "/fps on", "/ui on", "/", "/" };
			for (int i = 0; i < keys.Length; i++)
			{
				host.Execute("key tap " + keys[i]);
				Assert.Equal(expected[i], input.text);
			}
			host.Execute("key tap Escape");
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
		}

		[Fact]
		public void WarpToTheMapAndBackKeepsTheProgress()
		{
			string save;
			var host = EnterRegion(out save);
			// Without admin mode the warp does nothing, and the player stays in Region.
			Console(host, "/warp map left");
			host.Seconds(1);
			Assert.Equal("Region", Scene);
			Console(host, "/admin on");
			Console(host, "/setint gold 3");
			Console(host, "/warp map left");
			UntilScene(host, "WorldMap");
			host.Frames(2);
			Assert.Equal("WorldMap", WorldMapManager.Instance.Player.regionID);
			// The map places the player at RegionLeft's left exit.
			Assert.Equal("RegionLeft@left", WorldMapManager.Instance.Player.startID);

			// The map rewrites the location in the save (both copies); the progress after it stays readable.
			WorldMapManager.Instance.LoadRegion("RegionLeft", "reg-left");
			UntilScene(host, "Region");
			host.Seconds(1);
			// The gold set before the warp is read back after it.
			Assert.Equal(3, GameManager.Instance.player.GetInt("gold"));
			Assert.Equal("RegionLeft", GameManager.Instance.player.regionID);
			Assert.Empty(Host.Errors);
		}

		[Fact]
		public void TimeAndTextVariableRules()
		{
			string save;
			var host = EnterRegion(out save);
			PlayerCharacter player = GameManager.Instance.player;

			// A time variable is a moment: SetTime counts from now, SetTimePure does not.
			player.SetTime("t", 100);
			// Compared to three decimal places.
			Assert.Equal(TimeManager.Instance.CurrentTime + 100, player.GetTime("t"), 3);
			player.SetTimePure("t", 100);
			Assert.Equal(100, player.GetTime("t"));

			// Dialogue text shows a string before a number of the same name; an unknown name stays as written.
			player.SetInt("v", 4);
			// A variable with only a number set shows as that number.
			Assert.Equal("4", player.GetVariableToString("v"));
			player.SetString("v", "four");
			Assert.Equal("four", player.GetVariableToString("v"));
			Assert.Equal("unknown", player.GetVariableToString("unknown"));
		}

		[Fact]
		public void CheckpointIsUsedOnlyInItsRegionAndSaved()
		{
			string save;
			var host = EnterRegion(out save);
			PlayerCharacter player = GameManager.Instance.player;
			// A bare Checkpoint object with an ID is enough for the player to remember it.
			Checkpoint checkpoint = new GameObject("Checkpoint").AddComponent<Checkpoint>();
			checkpoint.ID = "cp1";
			player.SetCheckpoint(checkpoint);
			// The checkpoint's ID applies only in the region where it was set; any other region
			// falls back to reg-left.
			Assert.Equal("cp1", player.GetStartID(Region.Instance.RegionID));
			Assert.Equal("reg-left", player.GetStartID("Elsewhere"));

			// Saving writes the checkpoint, and a separate PlayerCharacter loading the file sees
			// it.
			GameManager.Instance.SavePlayerData();
			PlayerCharacter reloaded = new GameObject("Reloaded").AddComponent<PlayerCharacter>();
			reloaded.Load(PlayerFile(save));
			Assert.True(reloaded.HasCheckpoint());
			Assert.Equal("cp1", reloaded.GetStartID(Region.Instance.RegionID));

			Console(host, "/admin on");
			// Removing the checkpoint restores the region's own start.
			Console(host, "/removecheckpoint");
			Assert.False(player.HasCheckpoint());
			Assert.Equal("reg-left", player.GetStartID(Region.Instance.RegionID));
		}
	}
}
