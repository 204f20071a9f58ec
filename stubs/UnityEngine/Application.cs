// Stands in for UnityEngine.Application: paths (GAME_ASSETS overrides dataPath), Quit with wantsToQuit, OpenURL printed.
using System;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage { Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }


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

		public static event Func<bool> wantsToQuit;

		// A new run of the program starts with no quit handler of the last one.
		internal static void ClearQuitHandlers() { wantsToQuit = null; }

		public static void Quit()
		{
			if (wantsToQuit != null)
				foreach (Func<bool> f in wantsToQuit.GetInvocationList())
					if (!f()) return;
			Host.SendQuit();
			PlayerPrefs.Save();
			Host.QuitRequested = true;
		}

		// A new start has no handlers of an earlier run (Host.Reset).
		internal static void Reset() { wantsToQuit = null; }

		/// <summary>
		/// The link is only written to standard output in this stub; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
	}
}
