// Stands in for UnityEngine.Screen, Resolution, Cursor and SystemInfo: a window (1920x1080 full screen at first) whose size and
// mode the game sets and the next start keeps.
using System;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}


	public static class Screen
	{
		// As the engine does, the chosen size and mode are kept in PlayerPrefs (written on quit) and read at start (Host.Reset).
		const string k_Width = "Screenmanager Resolution Width", k_Height = "Screenmanager Resolution Height", k_Mode = "Screenmanager Fullscreen mode";
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		static bool s_FullScreen = true;
		// Mode 1 is full screen, 3 a window.
		public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; PlayerPrefs.SetInt(k_Mode, value ? 1 : 3); } }

		internal static void Load()
		{
			width = PlayerPrefs.GetInt(k_Width, 1920);
			height = PlayerPrefs.GetInt(k_Height, 1080);
			s_FullScreen = PlayerPrefs.GetInt(k_Mode, 1) != 3;
		}
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1600, height = 900, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; PlayerPrefs.SetInt(k_Width, w); PlayerPrefs.SetInt(k_Height, h); fullScreen = fullscreen; }
		public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) { SetResolution(w, h, fullscreen); }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		public static Texture2D texture { get; private set; }
		public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode cursorMode) { texture = tex; }
	}

	public static class SystemInfo
	{
		public static int graphicsShaderLevel { get { return 50; } }
	}
}
