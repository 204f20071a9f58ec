// Stands in for UnityEngine.Time: the frame clock the host's frame loop advances.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_DeltaTime, s_FixedTime, s_LevelLoadTime;
		internal static bool s_InFixed;
		internal static int s_FrameCount;

		public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
		public static float fixedTime { get { return s_FixedTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		/// <summary>
		/// Only stored: nothing in this class scales deltaTime or time by it, unlike Unity, where
		/// it does.
		/// </summary>
		public static float timeScale { get; set; } = 1f;
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static float realtimeSinceStartup { get { return Host.RealTime; } }
		public static int frameCount { get { return s_FrameCount; } }
	}
}
