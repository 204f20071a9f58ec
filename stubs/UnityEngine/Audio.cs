// Stands in for UnityEngine.AudioSource, AudioClip, AudioListener and AudioRolloffMode: plain, no sound is made and no time passes in it.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		// Blank clips hold no samples.
		public float length { get { return 0f; } }

		public bool UnloadAudioData() { return true; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		float m_Volume = 1f;
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }

		// Playing from Play until Stop.
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	// The ears of the scene (on the main camera); nothing is heard.
	public class AudioListener : Behaviour
	{
	}
}
