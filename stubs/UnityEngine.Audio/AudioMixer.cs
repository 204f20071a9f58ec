// Stands in for UnityEngine.Audio.AudioMixer and AudioMixerSnapshot: plain, they hold exposed values and the snapshot in use.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) { values[name] = value; return true; }

		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}

	public class AudioMixerSnapshot : Object
	{
		// The snapshot most recently transitioned to.
		internal static AudioMixerSnapshot current;

		public void TransitionTo(float timeToReach) { current = this; }
	}
}
