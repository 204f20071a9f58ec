// Stand-in for Facepunch.Steamworks (platform sign-in client): no platform client runs; it only answers the language setting.
using System;

namespace Facepunch.Steamworks
{
	public class Client
	{
		static readonly Client instance = new Client();

		public static Client Instance
		{
			get { return instance; }
		}

		/// <summary>The platform language name (e.g. "english", "brazilian"): environment setting STEAM_LANGUAGE, default english.</summary>
		public string CurrentLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("STEAM_LANGUAGE");
				return string.IsNullOrEmpty(lang) ? "english" : lang;
			}
		}
	}
}
