/*
 * Runs the game's scenes in a headless host to check the time-of-day clock, the blending of light
 * keyframes, music and ambient sound, several UI widgets, the region camera and hazards. Helpers
 * build what the tests share. WriteSave writes a save and selects it through PlayerPrefs before a
 * scene load reads it. EnterRegion creates a character from the menu and loads it into the Region
 * scene. Reenter rewrites the current map and reloads the scene, and Playing lists the audio being
 * heard. Every test starts and ends by ending region threads, and save folders made through
 * EnterRegion are deleted after each test.
 */
using System.IO;
using GameHostProgram;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test and calls Dispose after it, so the constructor and
	/// Dispose bracket every single test and the saves list never spans two tests.
	/// </summary>
	public class AmbientTests : System.IDisposable
	{
		// Host.Reset drops objects without OnDestroy, so a region's chunk threads would outlive its test and set the
		// thread flags of the next test's GameManager (GameManager.Instance): Region.OnDestroy ends them.
		public AmbientTests() { StopRegionThreads(); }

		public void Dispose()
		{
			// The test may have entered a region itself, so its threads are ended here as well,
			// before the next test's constructor runs.
			StopRegionThreads();
			// Environment variables are process-wide, so the value is cleared rather than left in
			// place for the next test.
			System.Environment.SetEnvironmentVariable("GAME_ASSETS", null);
			// LevelPrefs.SavePath is not under the test's HOME: the saves made here are removed.
			foreach (string save in saves)
				try { Directory.Delete(LevelPrefs.SavePath + save, true); } catch (IOException) { } catch (System.UnauthorizedAccessException) { }
		}

		/// <summary>
		/// Folder names relative to LevelPrefs.SavePath, added by EnterRegion; folders from
		/// WriteSave are not listed here, because the test that writes one deletes it itself.
		/// </summary>
		readonly System.Collections.Generic.List<string> saves = new System.Collections.Generic.List<string>();

		static void StopRegionThreads()
		{
			// ReferenceEquals checks the raw reference, whereas Unity's == would also call a
			// destroyed object null, so an instance left over from the previous test still has
			// OnDestroy called.
			Region region = Region.Instance;
			if (!ReferenceEquals(region, null))
				region.OnDestroy();
		}

		// ---- helpers ----

		static void AssertColor(Color expected, Color actual, float tolerance = 1e-4f)
		{
			// Each channel must differ by strictly less than the tolerance; the default 1e-4 suits
			// values computed the same way, and tests comparing scene output pass 0.01.
			Assert.True(Mathf.Abs(expected.r - actual.r) < tolerance && Mathf.Abs(expected.g - actual.g) < tolerance
				&& Mathf.Abs(expected.b - actual.b) < tolerance && Mathf.Abs(expected.a - actual.a) < tolerance,
				"expected " + expected + " but was " + actual);
		}

		/// <summary>A save whose gameData.bin says the given game time and sun time, as GameManager.SaveGameData writes it; returns its folder.</summary>
		static string WriteSave(double time, double sunTime)
		{
			// The N format gives 32 hex digits without hyphens, so each call gets its own folder
			// and no run reuses a save.
			string saveName = "ambient-" + System.Guid.NewGuid().ToString("N");
			string dir = LevelPrefs.SavePath + saveName;
			Directory.CreateDirectory(dir);
			// Written in order: an int, the game time, the sun time and a final int that the world
			// map test reads back as TimeManager.Seed; the sun time unit matches that test's 18.5
			// * 60 for hour 18.5.
			using (BinaryWriter w = new BinaryWriter(File.Open(dir + "/gameData.bin", FileMode.Create)))
			{
				w.Write(1);
				w.Write(time);
				w.Write(sunTime);
				w.Write(1234);
			}
			// The next scene load reads the save named here; a name with no folder behind it gives
			// a new game, which NewGameStartsAtMidnightWithoutASave relies on.
			PlayerPrefs.SetString("saveName", saveName);
			return dir;
		}

		/// <summary>A prefab-like template (Awake waits for the copy) with an AudioSource and the given sound component.</summary>
		static T SoundTemplate<T>(string name) where T : Component
		{
			// The template is made before the components are added, so their Awake is held until a
			// copy is instantiated.
			GameObject go = new GameObject(name);
			Host.MakeTemplate(go);
			AudioSource source = go.AddComponent<AudioSource>();
			T sound = go.AddComponent<T>();
			// T must have a public instance field named source; otherwise GetField returns null
			// and SetValue throws a NullReferenceException.
			typeof(T).GetField("source").SetValue(sound, source);
			return sound;
		}

		static LightTransitions Transitions()
		{
			// Tests compare the keyframes of this asset with what the scene or GetTransition
			// produces, so both sides read the same values.
			return (LightTransitions)Resources.Load("LightTransitions", typeof(LightTransitions));
		}

		/// <summary>A new character on the small map RegionLeft, opened in the Region scene through the menu's LoadGame.</summary>
		GameHost EnterRegion(out string save)
		{
			// Starts a fresh menu scene; the fields below are set before SaveChar so the new
			// character is saved on RegionLeft with start ID reg-left.
			var host = TestHost.Start("Menu");
			MainMenuManager menu = MainMenuManager.Instance;
			menu.initialRegion = "RegionLeft";
			menu.startID = "reg-left";
			// Eight hex digits from a new Guid keep the character name, and so its save, distinct
			// between tests.
			menu.charCreation.inputName.text = "am" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
			save = menu.SaveChar();
			// The save is recorded before loading, so Dispose deletes it even when the assertions
			// below fail.
			saves.Add(save);
			menu.LoadGame(save, "RegionLeft");
			// A second and a half lets LoadGame switch scenes and bring the game to Playing; the
			// assertion stops the test here if that did not happen.
			host.Seconds(1.5f);
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
			return host;
		}

		// ---- jobs ----

		/// <summary>The Flat map again as the named map, changed by edit, entered in the Region scene.</summary>
		static void Reenter(GameHost host, string name, System.Action<Map> edit)
		{
			// The current region's map is edited in place, so Reenter needs a region already
			// loaded, such as the Flat one that TestHost.PlayFlat opens.
			Map map = Region.Instance.map;
			edit(map);
			// Saving the edited map as <name>.roam under Maps and naming it in the region pref
			// makes the Region scene load it; LoadScene only takes effect on a later frame, so
			// four seconds are run to let the new scene start.
			Assert.True(map.Save(Path.Combine(Application.streamingAssetsPath, "Maps", name + ".roam")));
			PlayerPrefs.SetString("region", name);
			SceneManager.LoadScene("Region");
			host.Seconds(4f);
		}

		/// <summary>The tracks (by prefab name) and ambient parts (by name) the region's audio plays now.</summary>
		static string Playing()
		{
			var playing = new System.Collections.Generic.List<string>();
			foreach (Music m in AudioManager.Instance.GetComponentsInChildren<Music>())
				if (m.IsPlaying && m.prefab != null) playing.Add(m.prefab.name);
			// Ambients count by object name with Unity's (Clone) suffix removed, and only above
			// 0.01 volume, so one that has faded out no longer counts.
			foreach (Ambient a in AudioManager.Instance.GetComponentsInChildren<Ambient>())
				if (a.IsPlaying && a.Volume > 0.01f) playing.Add(a.name.Replace("(Clone)", ""));
			// Sorting makes the result independent of child order, giving strings such as
			// Grasslands, Grasslands Day.
			playing.Sort();
			return string.Join(", ", playing);
		}

		[Fact]
		public void InAStormLightningFlashesAndStrikesAndTheSunAndMoonCrossTheSky()
		{
			// Each SetSunTime is followed by a frame so the sky objects move before their
			// positions are read; the sun must be more than a unit higher at 17:00 than at 7:00,
			// and the moon higher at 23:00 than at 17:00.
			GameHost host = TestHost.PlayFlat(BlockID.Stone);
			Transform sun = GameHost.FindObject("Sun").transform, moon = GameHost.FindObject("Moon").transform;
			TimeManager.Instance.SetSunTime(7 * TimeManager.hourSeconds);
			host.Frames(1);
			float morning = sun.position.y;
			TimeManager.Instance.SetSunTime(17 * TimeManager.hourSeconds);
			host.Frames(1);
			Assert.True(sun.position.y > morning + 1f, "the sun did not rise");
			float moonSet = moon.position.y;
			TimeManager.Instance.SetSunTime(23 * TimeManager.hourSeconds);
			host.Frames(1);
			Assert.True(moon.position.y > moonSet + 1f, "the moon did not rise");

			// Constant rain brings the storm; the light named Lightning shows a flash while its
			// range is above zero, and the loop waits at most 120 frames for one.
			Reenter(host, "Storm", m => m.rainType = Map.RainType.AlwaysRain);
			Light flash = GameHost.FindObject("Lightning").GetComponent<Light>();
			bool flashed = false;
			for (int i = 0; i < 120 && !flashed; i++) { host.Frames(1); flashed = flash.range > 0f; }
			Assert.True(flashed, "no flash in the storm");
			// A strike beside the player: the bolt is drawn down to the block.
			Vector2i at = TestHost.P(4, 1);
			ChunkBlock block = Region.Instance.GetChunkBlock(at);
			Region.Instance.SpawnLightning(block.chunk, block.x, block.y);
			host.Frames(1);
			LightningStrike strike = Object.FindObjectOfType<LightningStrike>();
			// The expected x treats blocks as half a unit wide with the bolt at the block's
			// centre: column x spans x * 0.5 to x * 0.5 + 0.5, so column 10 gives 5.25.
			Assert.Equal(at.x * 0.5f + 0.25f, strike.transform.position.x, 2);
			Assert.True(strike.GetComponentInChildren<LineRenderer>().enabled);
		}

		[Fact]
		public void RegionMusicAndAmbienceFollowTheBiomeTheHourAndTheStorm()
		{
			GameHost host = TestHost.PlayFlat(BlockID.Stone);
			// A map naming no track or ambient of its own leaves them to the biome.
			Reenter(host, "Meadow", m => { m.music = ""; m.ambient = ""; });
			// Noon and then 23:00 must pick the grasslands' day and night ambient; two seconds at
			// each hour let the sound change settle before Playing is read.
			TimeManager.Instance.SetSunTime(12 * TimeManager.hourSeconds);
			host.Seconds(2f);
			Assert.Equal("Grasslands, Grasslands Day", Playing());
			TimeManager.Instance.SetSunTime(23 * TimeManager.hourSeconds);
			host.Seconds(2f);
			Assert.Equal("Grasslands, Grasslands Night", Playing());

			// In a storm: the storm's track, and no biome ambient.
			Reenter(host, "Storm", m => m.rainType = Map.RainType.AlwaysRain);
			// Once constant rain has set the weather to Rainy, only Storm is heard, with no biome
			// music or biome ambient beside it.
			Assert.Equal(Weather.Rainy, GameManager.Instance.Weather);
			Assert.Equal("Storm", Playing());
		}

		[Fact]
		public void WorldMapSunTakesTheColourOfTheSavedHour()
		{
			var host = TestHost.Start("Menu");
			// Half past six in the evening: inside the dusk keyframe's own period (18–19).
			string save = WriteSave(500, 18.5 * 60);
			// The scene reads the save that WriteSave named; three frames let it load and
			// TimeManager read the file, after which the folder is no longer needed and is
			// deleted.
			SceneManager.LoadScene("WorldMap");
			host.Frames(3);
			Directory.Delete(save, true);

			Assert.Equal(1234, TimeManager.Instance.Seed);
			Assert.InRange(TimeManager.Instance.Hour, 18.5f, 18.6f);
			Light sun = GameHost.FindObject("Sun").GetComponent<Light>();
			LightTransitions lt = Transitions();
			// 18.5 lies halfway through the dusk period 18–19, which blends from keyframe 1 into
			// keyframe 2, so the sun colour is their midpoint.
			AssertColor(Color.Lerp(lt.transitions[1].worldMapLight, lt.transitions[2].worldMapLight, 0.5f), sun.color, 0.01f);

			// The clock runs on the map: one game hour is a real minute, and the light follows into the night.
			host.FrameTime = 0.25f;
			// Ninety seconds in 0.25 s frames is 360 frames; at one hour per real minute the clock
			// moves 1.5 hours, from 18.5 to 20.0.
			host.Seconds(90);
			Assert.InRange(TimeManager.Instance.Hour, 20f, 20.1f);
			Assert.Equal(TimeManager.DayPeriods.Night, TimeManager.Instance.DayPeriod);
			Assert.Equal(TimeManager.SunPeriods.Night, TimeManager.Instance.SunPeriod);
			// 20.0 falls in the night period 19–20.5, (20 − 19) / 1.5 = 2/3 of the way, blending
			// from dusk keyframe 2 into night keyframe 3.
			AssertColor(Color.Lerp(lt.transitions[2].worldMapLight, lt.transitions[3].worldMapLight, 2f / 3f), sun.color, 0.01f);
		}

		[Fact]
		public void MenuPlaysItsMusicAndThrottlesRepeatedSounds()
		{
			var host = TestHost.Start("Menu");
			// Ten frames let the menu start its music; the loop finds the child Music whose prefab
			// is menuMusic, keeping the last one if several match.
			host.Frames(10);
			AudioManager audio = AudioManager.Instance;
			Music playing = null;
			foreach (Music m in audio.GetComponentsInChildren<Music>())
				if (m.prefab == audio.menuMusic) playing = m;
			Assert.True(playing != null && playing.IsPlaying, "the menu music plays a copy of menuMusic");

			SFX click = audio.audioSettings.click;
			// Spawn returns null while the same SFX was spawned too recently; each SFX keeps its
			// own last-spawn time, and the ignoreDelay argument skips the check.
			SFX first = audio.Spawn(click, Vector3.zero);
			Assert.NotNull(first);
			Assert.Null(audio.Spawn(click, Vector3.zero));             // again within sfxSpawnDelay
			Assert.NotNull(audio.Spawn(click, Vector3.zero, true));    // ignoreDelay
			Assert.NotNull(audio.Spawn(audio.audioSettings.craft, Vector3.zero)); // another sound has its own clock
			host.Frames(4);                                            // > 0.05 s later
			SFX later = audio.Spawn(click, new Vector3(3, 4, 9));
			Assert.NotNull(later);
			// The spawned sound keeps x and y but is placed at z = 0, so (3, 4, 9) becomes (3, 4,
			// 0).
			Assert.Equal(new Vector3(3, 4, 0), later.transform.position);

			// A played sound goes back to the pool when its clip ends, and the next spawn reuses it.
			SFX played = audio.SpawnAndPlay(audio.audioSettings.dialogOpen, Vector3.zero, true);
			Assert.True(played.IsPlaying);
			host.Frames(2);
			Assert.Same(played, audio.Spawn(audio.audioSettings.dialogOpen, Vector3.zero, true));
		}

		[Fact]
		public void AmbientCompositePlaysItsTimelineWithPartsOfItsOwn()
		{
			var host = TestHost.Start("Menu");
			// Wind starts at once and keeps playing; birds start at 1 s and stop at 2 s. Both
			// parts are templates, so only the composite's played copies create instances of them.
			Ambient wind = SoundTemplate<Ambient>("Wind");
			Ambient birds = SoundTemplate<Ambient>("Birds");
			GameObject template = new GameObject("Forest");
			Host.MakeTemplate(template);
			AmbientComposite forest = template.AddComponent<AmbientComposite>();
			forest.parts.Add(new AmbientPart { startTime = 0f, ambientPrefab = wind });
			forest.parts.Add(new AmbientPart { startTime = 1f, stop = true, stopTime = 2f, ambientPrefab = birds });

			// Each copy creates its own part instances only when played, parented to that copy, so
			// a and b never share an instance.
			AmbientComposite a = Object.Instantiate(forest);
			AmbientComposite b = Object.Instantiate(forest);
			a.Play();
			host.Seconds(0.5f);
			Assert.True(a.parts[0].ambientInstance.IsPlaying);
			Assert.Null(a.parts[1].ambientInstance);
			Assert.Same(a.transform, a.parts[0].ambientInstance.transform.parent);
			Assert.Null(b.parts[0].ambientInstance);                  // the copy not played has no part instances

			host.Seconds(1f);                                          // t = 1.5
			Assert.True(a.parts[1].ambientInstance.IsPlaying);
			b.Play();
			host.Frames(1);
			Assert.NotSame(a.parts[0].ambientInstance, b.parts[0].ambientInstance);

			host.Seconds(1f);                                          // t = 2.5: the birds part has stopped
			Assert.False(a.parts[1].ambientInstance.IsPlaying);
			Assert.True(a.parts[0].ambientInstance.IsPlaying);

			// Stop on a composite with destroyOnStop destroys it after the frame, and Unity's ==
			// then reports it as null; b, a separate copy, plays on.
			a.Stop();
			host.Frames(1);
			Assert.True(a == null, "destroyOnStop removes the composite");
			Assert.True(b.IsPlaying);
		}

		[Theory]
		// AudioSettings: dawn 4.5–7.5, day 6.5–20, night 18.5–5.5.
		[InlineData(5.0f, 0.5f, 0f, 0.5f)]    // dawn fading in from 4.5 to 5.5 as the night fades out
		[InlineData(6.0f, 1f, 0f, 0f)]        // dawn held until the day starts
		[InlineData(6.75f, 0.75f, 0.25f, 0f)] // dawn fades out as the day fades in (6.5–7.5)
		[InlineData(12.0f, 0f, 1f, 0f)]       // only the day
		[InlineData(19f, 0f, 0.6667f, 0.3333f)] // day fading out as the night fades in (18.5–20)
		public void AmbientDaytimeFadesDawnDayAndNightByTheHour(float hour, float dawnVolume, float dayVolume, float nightVolume)
		{
			var host = TestHost.Start("Menu");
			TimeManager.Instance.SetSunTime(hour * TimeManager.hourSeconds);
			GameObject template = new GameObject("Outdoors");
			Host.MakeTemplate(template);
			AmbientDaytime daytime = template.AddComponent<AmbientDaytime>();
			daytime.dawn = SoundTemplate<Ambient>("Dawn");
			daytime.day = SoundTemplate<Ambient>("Day");
			daytime.night = SoundTemplate<Ambient>("Night");

			// Played from a copy, because the template's own Awake is held.
			AmbientDaytime a = Object.Instantiate(daytime);
			a.Play();
			host.Seconds(1f);                                          // past the half second start-up fade
			Ambient[] sounds = a.GetComponentsInChildren<Ambient>();
			// Volumes are read only from playing sounds, so a stopped one counts as zero. At 19:00
			// the day fades out over 18.5–20, (20 − 19) / 1.5 = 0.6667 left, and the night has the
			// other 0.3333; at 6.75 the day is 0.25 into its 6.5–7.5 fade-in and dawn keeps 0.75.
			float dawn = 0f, day = 0f, night = 0f;
			foreach (Ambient s in sounds)
			{
				if (s.name.StartsWith("Dawn") && s.IsPlaying) dawn = s.Volume;
				if (s.name.StartsWith("Day") && s.IsPlaying) day = s.Volume;
				if (s.name.StartsWith("Night") && s.IsPlaying) night = s.Volume;
			}
			Assert.Equal(dawnVolume, dawn, 3);
			Assert.Equal(dayVolume, day, 3);
			Assert.Equal(nightVolume, night, 3);
		}

		[Fact]
		public void EditorNoticesQueueShowAndExpire()
		{
			var host = TestHost.Start("RiseQuest");
			// Export with no quest loaded posts a notice in the Messages area of the editor scene.
			host.Click("Export");                                      // no quest yet: the editor says so
			Assert.Contains("No Quest to export", host.Screen("Messages"));
			host.Click("Export");                                      // the same notice is refreshed, not repeated
			string shown = host.Screen("Messages");
			// With the text known to be present, IndexOf equal to LastIndexOf means it appears
			// exactly once.
			Assert.Equal(shown.IndexOf("No Quest to export"), shown.LastIndexOf("No Quest to export"));
			host.Seconds(3f);                                          // minTime 2 s, then 0.5 s out
			Assert.DoesNotContain("No Quest to export", host.Screen("Messages"));
		}

		[Fact]
		public void DraggedWindowKeepsItsPositionInPlayerPrefs()
		{
			var host = TestHost.Start("Menu");
			GameObject managerObject = new GameObject("MenuManager");
			// The object stays inactive until uiBackground is set, so the manager's Awake and
			// OnEnable run with it in place.
			managerObject.SetActive(false);
			MenuManager manager = managerObject.AddComponent<MenuManager>();
			manager.uiBackground = managerObject.AddComponent<Canvas>();
			manager.enabled = false;                                   // only its drag state is used here
			managerObject.SetActive(true);

			Transform canvas = GameHost.FindObject("Canvas").transform;
			// The window sits under the scene's Canvas with an Animator, and its title gets an
			// Image so the pointer's raycast hits the DragWindow.
			GameObject windowObject = new GameObject("Inventory", typeof(RectTransform), typeof(Animator));
			windowObject.transform.SetParent(canvas, false);
			Window window = windowObject.AddComponent<Window>();
			window.windowName = "Inventory";
			window.tabs = new System.Collections.Generic.List<Tab>();
			GameObject title = new GameObject("Title", typeof(RectTransform));
			title.transform.SetParent(windowObject.transform, false);
			((RectTransform)title.transform).sizeDelta = new Vector2(200, 30);
			title.AddComponent<UnityEngine.UI.Image>();
			title.AddComponent<DragWindow>().window = window;
			host.Frames(2);

			Vector3[] corners = new Vector3[4];
			((RectTransform)title.transform).GetWorldCorners(corners);
			// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so the
			// average of corners 0 and 2 is the title's centre, where the drag is grabbed.
			Vector3 grab = (corners[0] + corners[2]) * 0.5f;
			Vector3 start = window.transform.position;
			Host.MousePosition = grab;
			// Each step gets its own frame so the hover, press, moves and release are seen in
			// order; the first move of (30, 20) starts the drag, and the window follows the full
			// (60, 40) offset.
			host.Frames(1);
			Host.SetMouseButton(0, true);
			host.Frames(1);
			Host.MousePosition = grab + new Vector3(30, 20);
			host.Frames(1);
			Assert.True(manager.Dragging);
			Host.MousePosition = grab + new Vector3(60, 40);
			host.Frames(1);
			Host.SetMouseButton(0, false);
			host.Frames(1);

			Assert.False(manager.Dragging);
			Assert.Equal(start + new Vector3(60, 40), window.transform.position);
			// The position is stored under the window name followed by PositionX and PositionY.
			Assert.Equal(start.x + 60, PlayerPrefs.GetFloat("InventoryPositionX"), 3);
			Assert.Equal(start.y + 40, PlayerPrefs.GetFloat("InventoryPositionY"), 3);
		}

		[Fact]
		public void BossLifeBarFollowsTheBossHealth()
		{
			var host = TestHost.Start("Menu");
			GameObject bossObject = new GameObject("Mammoth");
			Host.MakeTemplate(bossObject);                              // only its data and health are used
			EntityManager.Entity boss = bossObject.AddComponent<EntityManager.Entity>();
			EntityManager.EntityInfo info = bossObject.AddComponent<EntityManager.EntityInfo>();
			boss.entityData = ScriptableObject.CreateInstance<EntityManager.EntityData>();
			boss.entityData.entityName = "Mammoth";
			boss.entityData.hp = 200;
			// The bar's fill is current hp over the data's 200: 50 gives 0.25 and 150 gives 0.75.
			info.Init(boss);

			GameObject hud = new GameObject("BossLifeBar", typeof(RectTransform));
			// The HUD is built inactive and switched on once group, name and bar are wired, so
			// BossLifeBar starts with all its references; before Register it stays hidden at alpha
			// 0.
			hud.SetActive(false);
			BossLifeBar lifeBar = hud.AddComponent<BossLifeBar>();
			lifeBar.group = hud.AddComponent<CanvasGroup>();
			lifeBar.bossName = new GameObject("Name", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
			lifeBar.bossName.transform.SetParent(hud.transform, false);
			GameObject barObject = new GameObject("Bar", typeof(RectTransform));
			barObject.transform.SetParent(hud.transform, false);
			AttributeBar bar = barObject.AddComponent<AttributeBar>();
			bar.autoInit = false;
			bar.type = AttributeBar.Type.Image;
			bar.image = barObject.AddComponent<UnityEngine.UI.Image>();
			bar.attentionBright = new GameObject("Attention", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
			bar.attentionBright.color = new Color(1, 1, 1, 0);
			lifeBar.bar = bar;
			hud.SetActive(true);
			host.Frames(1);
			Assert.Equal(0f, lifeBar.group.alpha);

			lifeBar.Register(info);
			// 1.2 s covers the fade-in to full alpha and the name being shown.
			host.Seconds(1.2f);
			Assert.Equal("Mammoth", lifeBar.bossName.text);
			Assert.Equal(1f, lifeBar.group.alpha, 3);
			Assert.Equal(1f, bar.image.fillAmount);

			info.CurrentHp = 50;                                       // a quarter left: the bar flashes
			host.Seconds(0.25f);
			Assert.Equal(0.25f, bar.image.fillAmount, 4);
			Assert.True(bar.attentionBright.color.a > 0f);
			info.CurrentHp = 150;
			// The fill follows CurrentHp with no frame in between, and at three quarters health
			// the flash turns off at once.
			Assert.Equal(0.75f, bar.image.fillAmount, 4);
			Assert.Equal(0f, bar.attentionBright.color.a);

			lifeBar.Release();                                         // shown a second more, then fades
			info.CurrentHp = 10;
			// After Release, health changes no longer reach the bar, so it stays at 0.75 when hp
			// drops to 10.
			Assert.Equal(0.75f, bar.image.fillAmount, 4);
			host.Seconds(0.5f);
			// Still fully shown half a second after release, and faded to zero by 2.5 s.
			Assert.Equal(1f, lifeBar.group.alpha, 3);
			host.Seconds(2f);
			Assert.Equal(0f, lifeBar.group.alpha, 3);
		}

		[Fact]
		public void PickupLogCountsPickupsAndQueuesBeyondItsRows()
		{
			var host = TestHost.Start("Menu");
			GameObject row = new GameObject("PickupLog", typeof(RectTransform), typeof(Animator));
			// The row is a template, so the manager's copies of it, not this object, become the
			// visible rows.
			Host.MakeTemplate(row);
			((RectTransform)row.transform).sizeDelta = new Vector2(200, 20);
			PickupLog log = row.AddComponent<PickupLog>();
			GameObject label = new GameObject("Name", typeof(RectTransform));
			label.transform.SetParent(row.transform, false);
			log.itemName = label.AddComponent<TMPro.TextMeshProUGUI>();
			GameObject icon = new GameObject("Icon", typeof(RectTransform));
			icon.transform.SetParent(row.transform, false);
			log.icon = icon.AddComponent<UnityEngine.UI.Image>();

			GameObject managerObject = new GameObject("PickupLogManager", typeof(RectTransform));
			managerObject.transform.SetParent(GameHost.FindObject("Canvas").transform, false);
			PickupLogManager manager = managerObject.AddComponent<PickupLogManager>();
			manager.logPrefab = log;
			// At most two rows are visible, each for two seconds, so the third distinct item has
			// to queue.
			manager.maxVisibleLogs = 2;
			manager.timeOnLog = 2f;
			manager.transitionSpeed = 5f;
			host.Frames(1);

			Item stone = ItemDatabase.Instance.GetItem("Stone"), meat = ItemDatabase.Instance.GetItem("RawMeat"), campfire = ItemDatabase.Instance.GetItem("Campfire");
			manager.AddLog(stone, 2);
			manager.AddLog(stone, 3);                                  // the same item adds to its row
			manager.AddLog(meat, 1);
			manager.AddLog(campfire, 1);                               // both rows taken: it waits
			// The two campfire pickups wait as one entry and later show as a single row with (2).
			manager.AddLog(campfire, 1);
			host.Frames(1);
			string shown = host.Screen("PickupLogManager");
			// Two rows are shown: stone's 2 + 3 = 5 and meat's 1; the waiting campfire is not yet
			// visible.
			Assert.Equal(2, managerObject.transform.childCount);
			Assert.Contains("(5)", shown);
			Assert.Contains("(1)", shown);
			Assert.DoesNotContain("(2)", shown);

			host.Seconds(3.2f);                                        // rows expire after 2 s; the next shows 1 s later
			shown = host.Screen("PickupLogManager");
			Assert.Equal(1, managerObject.transform.childCount);
			Assert.Contains("(2)", shown);
			// Only the campfire row remains, and its PickupLog holds that item.
			Assert.Same(campfire, managerObject.GetComponentInChildren<PickupLog>().item);
		}

		[Fact]
		public void RegionSkyAndAmbientFollowTheHour()
		{
			var host = EnterRegion(out _);
			// A new character in RegionLeft has sunny weather, so no rain colours are mixed in.
			Assert.Equal(Weather.Sunny, GameManager.Instance.Weather);
			LightTransitions lt = Region.Instance.lightTransitions;
			Background background = Object.FindObjectOfType<Background>();
			Material sky = GameHost.FindObject("Sky").GetComponent<MeshRenderer>().material;

			// SetSunTime(hours, minutes): at 12:00 no period is active, so keyframe 1 is held
			// without blending.
			TimeManager.Instance.SetSunTime(12, 0);                    // the day keyframe holds
			host.Frames(1);
			AssertColor(lt.transitions[1].ambientLightBack, RenderSettings.ambientLight, 0.01f);
			AssertColor(lt.transitions[1].backgroundColor, background.BackgroundColor, 0.01f);
			Assert.Same(lt.transitions[1].skyTexture, sky.mainTexture);

			// 19:45 is halfway through the night period 19–20.5, (19.75 − 19) / 1.5 = 0.5,
			// blending keyframe 2 into 3, while the sky's main texture stays that of keyframe 2,
			// the one blended from.
			TimeManager.Instance.SetSunTime(19, 45);                   // half way from dusk into night
			host.Frames(1);
			AssertColor(Color.Lerp(lt.transitions[2].ambientLightBack, lt.transitions[3].ambientLightBack, 0.5f), RenderSettings.ambientLight, 0.01f);
			AssertColor(Color.Lerp(lt.transitions[2].backgroundColor, lt.transitions[3].backgroundColor, 0.5f), background.BackgroundColor, 0.01f);
			Assert.Same(lt.transitions[2].skyTexture, sky.mainTexture);
		}

		[Fact]
		public void SavingTheGameKeepsTheClock()
		{
			var host = EnterRegion(out string save);
			TimeManager.Instance.SetSunTime(15, 30);
			// Sun time and game time are kept apart: the hour is checked after reload, and
			// CurrentTime may only have run on by up to five seconds, so neither was reset.
			double time = TimeManager.Instance.CurrentTime;
			GameManager.Instance.SaveAndQuit("Menu");
			// WorldTests.FramesUntil waits up to 10 frames for the menu, and two more frames let
			// it settle before loading.
			Assert.True(WorldTests.FramesUntil(host, () => SceneManager.GetActiveScene().name == "Menu", 10));
			host.Frames(2);

			MainMenuManager.Instance.LoadGame(save, "RegionLeft");
			// Up to 600 frames for the Region scene to become active and the game to reach
			// Playing.
			for (int i = 0; i < 600 && (SceneManager.GetActiveScene().name != "Region" || GameManager.Instance.State != GameState.Playing); i++) host.Frames(1);
			Assert.Equal(GameState.Playing, GameManager.Instance.State);
			Assert.InRange(TimeManager.Instance.Hour, 15.5f, 15.6f);
			Assert.InRange(TimeManager.Instance.CurrentTime, time, time + 5);
			Assert.Equal(TimeManager.DayPeriods.Afternoon, TimeManager.Instance.DayPeriod);
		}

		[Fact]
		public void CutsceneCameraGoesToASpotAndBackToThePlayer()
		{
			var host = EnterRegion(out _);
			Transform cam = Camera.main.transform;
			Transform player = GameManager.Instance.player.transform;
			Vector2i at = Region.Instance.GetPlanetPosition(player.position);
			// The spot is 24 block columns to the right of the player's block, converted back to
			// world coordinates for the expected camera x.
			Vector2i spot = new Vector2i(at.x + 24, at.y);
			Vector2 target = Region.Instance.GetWorldCoordinates(spot.x, spot.y);
			GameManager.Instance.CamTrack.MoveTo(spot, 100f);
			host.Seconds(3f);
			Assert.InRange(cam.position.x, target.x - 0.5f, target.x + 0.5f);

			GameManager.Instance.CamTrack.FreeCam();
			host.Seconds(3f);
			// FreeCam returns the camera to following the player, which brings it within 2.5 units
			// of the player in three seconds.
			Assert.InRange(cam.position.x - player.position.x, -2.5f, 2.5f);
		}

		[Fact]
		public void ControlAndWheelZoomTheRegionCamera()
		{
			var host = EnterRegion(out _);
			Camera cam = Camera.main;
			Assert.Equal(6f, cam.orthographicSize, 2);
			Host.MousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			host.Execute("scroll 1");                                  // without Control the wheel does not zoom
			host.Seconds(1f);
			Assert.Equal(6f, cam.orthographicSize, 2);

			Host.SetKey(KeyCode.LeftControl, true);
			host.Execute("scroll 1");                                  // one step in
			host.Seconds(1f);
			Assert.Equal(5f, cam.orthographicSize, 2);
			host.Execute("scroll -1");                                 // quick steps out double: 1 then 2
			host.Execute("scroll -1");
			host.Seconds(1.5f);
			// From 5, quick steps of 1 and 2 give 8; larger steps stop at 9, the largest size.
			Assert.Equal(8f, cam.orthographicSize, 2);
			host.Execute("scroll -1");                                 // a quick third step (4) stops at the largest size
			host.Execute("scroll -1");
			host.Seconds(1.5f);
			Assert.Equal(9f, cam.orthographicSize, 2);
			Host.SetKey(KeyCode.LeftControl, false);
		}

		[Fact]
		public void HazardHurtsThePlayerOnContact()
		{
			var host = EnterRegion(out _);
			EntityManager.EntityInfo info = GameManager.Instance.player.Entity.EntityInfo;
			EntityManager.HurtBox hurtBox = System.Array.Find(Object.FindObjectsOfType<EntityManager.HurtBox>(), h => h.entity == GameManager.Instance.player.Entity);
			GameObject spikes = new GameObject("Spikes");
			// The spikes are configured while inactive so the hit box and hazard have their final
			// settings when enabled; the kinematic Rigidbody2D lets the trigger collider report
			// contacts without being moved by physics.
			spikes.SetActive(false);
			spikes.transform.position = hurtBox.transform.position;
			spikes.AddComponent<Rigidbody2D>().isKinematic = true;
			BoxCollider2D box = spikes.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			// A 2 by 3 trigger centred on the player's hurt box overlaps it from the first physics
			// step.
			box.size = new Vector2(2f, 3f);
			spikes.AddComponent<EntityManager.HitBox>().isHazard = true;
			Hazard hazard = spikes.AddComponent<Hazard>();
			hazard.damage = 10;
			hazard.damageDelay = 0.2f;
			spikes.SetActive(true);

			int full = info.CurrentHp;
			host.Seconds(0.5f);
			Assert.True(info.CurrentHp < full, "the hazard hurts on contact");
			// lastHazardTime must fall within the half second the test ran, so the damage came
			// from this hazard.
			Assert.InRange(hurtBox.lastHazardTime, Time.time - 0.5f, Time.time);
		}

		// ---- rules ----

		[Theory]
		// hour, expected day period, sun period
		[InlineData(0f, TimeManager.DayPeriods.Dawn, TimeManager.SunPeriods.Night)]
		[InlineData(5.5f, TimeManager.DayPeriods.Dawn, TimeManager.SunPeriods.Day)]
		[InlineData(6f, TimeManager.DayPeriods.Morning, TimeManager.SunPeriods.Day)]
		[InlineData(12f, TimeManager.DayPeriods.Afternoon, TimeManager.SunPeriods.Day)]
		[InlineData(18f, TimeManager.DayPeriods.Night, TimeManager.SunPeriods.Day)]
		[InlineData(19f, TimeManager.DayPeriods.Night, TimeManager.SunPeriods.Night)]
		[InlineData(47f, TimeManager.DayPeriods.Night, TimeManager.SunPeriods.Night)] // the second day's 23:00
		public void TimeManagerPeriodsFollowTheSunClock(float hour, TimeManager.DayPeriods day, TimeManager.SunPeriods sun)
		{
			TestHost.Start("Menu");
			TimeManager tm = TimeManager.Instance;
			// The hour wraps every 24 hours while the periods follow it, so 47 is 23:00 of the
			// second day. Per the cases, the day period is Dawn until 6, Morning from 6, Afternoon
			// by 12 and Night by 18; the sun period is Day by 5.5 and Night by 19.
			tm.SetSunTime(hour * TimeManager.hourSeconds);
			Assert.Equal(hour % 24f, tm.Hour, 3);
			Assert.Equal(day, tm.DayPeriod);
			Assert.Equal(sun, tm.SunPeriod);
		}

		[Fact]
		public void TimeManagerRaisesEachPeriodChangeOnceAndFormatsTheClock()
		{
			TestHost.Start("Menu");
			TimeManager tm = TimeManager.Instance;
			tm.SetSunTime(3, 0);
			var days = new System.Collections.Generic.List<TimeManager.DayPeriods>();
			var suns = new System.Collections.Generic.List<TimeManager.SunPeriods>();
			tm.DayPeriodChanged += p => days.Add(p);
			tm.SunPeriodChanged += p => suns.Add(p);
			// From 3:00, 5:45 changes only the sun period (to Day) and 6:30 only the day period
			// (to Morning); 6:40 and the game-time jump change nothing, so each list holds exactly
			// one event.
			tm.SetSunTime(5, 45);
			tm.SetSunTime(6, 30);
			tm.SetSunTime(6, 40);
			tm.SetTime(99999);                                         // game time alone changes no period
			Assert.Equal(new System.Collections.Generic.List<TimeManager.DayPeriods> { TimeManager.DayPeriods.Morning }, days);
			Assert.Equal(new System.Collections.Generic.List<TimeManager.SunPeriods> { TimeManager.SunPeriods.Day }, suns);
			// Hours have no leading zero and minutes always have two digits, as in 6:40 and 21:05.
			Assert.Equal("6:40", tm.GetTimeString());
			tm.SetSunTime(21, 5);
			Assert.Equal("21:05", tm.GetTimeString());
		}

		[Fact]
		public void NewGameStartsAtMidnightWithoutASave()
		{
			var host = TestHost.Start("Menu");
			// A save name with no folder behind it makes the world map start a new game.
			PlayerPrefs.SetString("saveName", "ambient-" + System.Guid.NewGuid().ToString("N"));
			SceneManager.LoadScene("WorldMap");
			host.Frames(1);
			TimeManager tm = TimeManager.Instance;
			Assert.InRange(tm.CurrentTime, 0.0, 0.1);
			Assert.InRange(tm.Hour, 0f, 0.01f);
			Assert.Equal(TimeManager.DayPeriods.Dawn, tm.DayPeriod);
		}

		[Theory]
		// Keyframes: dawn 5–6.5, day 6.5–8, dusk 18–19, night 19–20.5.
		[InlineData(3f, 3, 3, 0, 0f)]       // before the first keyframe: the night holds (wrap-around)
		[InlineData(22f, 3, 3, 0, 0f)]      // after the last keyframe: the night
		[InlineData(12f, 1, 1, 2, 0f)]      // a gap holds the earlier keyframe, sky towards the next
		[InlineData(5.75f, 3, 0, 0, 0.5f)]  // first keyframe blends in from the last one
		[InlineData(7.25f, 0, 1, 1, 0.5f)]  // inside a period: from the previous keyframe into this one
		[InlineData(19.75f, 2, 3, 3, 0.5f)]
		public void LightTransitionsBlendKeyframesByHour(float hour, int from, int to, int toSky, float blend)
		{
			TestHost.Start("Menu");
			LightTransitions lt = Transitions();
			AmbientTransition a = lt.transitions[from], b = lt.transitions[to];
			// Not raining, with a rain timer far in the past, keeps rain out of the result. At
			// 5.75 the dawn period 5–6.5 is half done, (5.75 − 5) / 1.5 = 0.5, blending from the
			// last keyframe 3 into 0; at 12 no period holds, so keyframe 1 stays with blend 0.
			BlendedTransition t = lt.GetTransition(hour, false, -100);
			Assert.Equal(blend, t.blend, 4);
			// toSkyTexture comes from the keyframe the sky moves towards, which in a gap is the
			// next keyframe rather than the held one.
			Assert.Same(lt.transitions[toSky].skyTexture, t.toSkyTexture);
			Assert.Equal(Mathf.Lerp(a.sunlightAngle, b.sunlightAngle, blend), t.sunlightAngle, 4);
			AssertColor(Color.Lerp(a.worldMapLight, b.worldMapLight, blend), t.worldMapLight);
			AssertColor(Color.Lerp(a.sunlight, b.sunlight, blend), t.sunlight);
			AssertColor(Color.Lerp(a.backgroundColor, b.backgroundColor, blend), t.backgroundColor);
			AssertColor(Color.Lerp(a.ambientInternalLight, b.ambientInternalLight, blend), t.ambientInternalLight);
		}

		[Theory]
		// now = game time 1000; rain = raining?; timer = when the weather last changed; expected rain blend
		[InlineData(true, 1000.0 - 45, 1f)]     // full rain 45 s after it began (25 s wait + 20 s fade)
		[InlineData(true, 1000.0 - 35, 0.5f)]   // half way through the fade in
		[InlineData(true, 1000.0 - 10, 0f)]     // still waiting
		[InlineData(false, 1000.0 - 1, 0.8f)]   // stopped 1 s ago: a fifth into the 5 s fade out
		[InlineData(false, 1000.0 - 6, 0f)]     // dry again
		public void LightTransitionsMixInTheRainByItsTimer(bool raining, double rainTimer, float rain)
		{
			TestHost.Start("Menu");
			// Game time 1000 is the present moment that the rain timers are measured from.
			TimeManager.Instance.SetTime(1000);
			LightTransitions lt = Transitions();
			foreach (float hour in new[] { 12f, 7.25f })   // a held keyframe and a blend
			{
				// Rain is mixed into each keyframe first, and the two results are then blended by
				// hour. Raining for 35 s gives (35 − 25) / 20 = 0.5; stopped 1 s ago gives 1 − 1/5
				// = 0.8.
				BlendedTransition t = lt.GetTransition(hour, raining, rainTimer);
				AmbientTransition a = lt.transitions[hour == 12f ? 1 : 0], b = lt.transitions[1];
				float blend = hour == 12f ? 0f : 0.5f;
				Color sun = Color.Lerp(Color.Lerp(a.sunlight, a.rainySunlight, rain), Color.Lerp(b.sunlight, b.rainySunlight, rain), blend);
				Color ambient = Color.Lerp(Color.Lerp(a.ambientLight, a.rainyAmbientLight, rain), Color.Lerp(b.ambientLight, b.rainyAmbientLight, rain), blend);
				Color background = Color.Lerp(Color.Lerp(a.backgroundColor, a.rainyBackgroundColor, rain), Color.Lerp(b.backgroundColor, b.rainyBackgroundColor, rain), blend);
				AssertColor(sun, t.sunlight);
				AssertColor(ambient, t.ambientLight);
				AssertColor(background, t.backgroundColor);
				// Rain never changes the internal light.
				AssertColor(Color.Lerp(a.ambientInternalLight, b.ambientInternalLight, blend), t.ambientInternalLight);
			}
		}
	}
}
