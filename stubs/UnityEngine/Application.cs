// Stands in for UnityEngine.Application: paths (GAME_ASSETS overrides dataPath), Quit with wantsToQuit, OpenURL printed.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

	public static class Application
	{
		public static string dataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_ASSETS");
				if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env).Replace('\\', '/');
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "Assets")) && Directory.Exists(Path.Combine(d.FullName, "src")))
						return Path.Combine(d.FullName, "Assets").Replace('\\', '/');
				return Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
			}
		}
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static string persistentDataPath
		{
			get
			{
				string home = Environment.GetEnvironmentVariable("HOME");
				if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				string p = Path.Combine(home, ".local/share/game").Replace('\\', '/');
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get { return "1.0"; } }
		public static string productName { get { return "Game"; } }
		public static string unityVersion { get { return "2019.4"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static event Func<bool> wantsToQuit;
		public static event Action quitting;

		public static void Quit()
		{
			if (wantsToQuit != null)
				foreach (Func<bool> f in wantsToQuit.GetInvocationList())
					if (!f()) return;
			Host.SendQuit();
			PlayerPrefs.Save();
			if (quitting != null) quitting();
			Host.QuitRequested = true;
		}
		public static void Quit(int exitCode) { Quit(); }

		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
	}
}
