/*
 * Stores recorded particle frames in a ScriptableObject asset. Serialize and SerializeAsync turn a
 * RecordedFrame list into the serializedFrames array and stamp the current PlaygroundC version.
 * CloneAsRecordedFrames converts the array back, and Clear drops it.
 */
namespace ParticlePlayground {

	using System.Collections.Generic;

	[System.Serializable]
	public class PlaygroundRecorderData : UnityEngine.ScriptableObject {

		[UnityEngine.HideInInspector]
		public float version;

		public SerializedFrame[] serializedFrames;

		public void Serialize(List<RecordedFrame> recordedFrames) {

			this.version = PlaygroundC.version;
			this.serializedFrames = null;
			this.serializedFrames = new SerializedFrame[recordedFrames.Count];
			for (int i = 0; i < this.serializedFrames.Length; i++) {
				this.serializedFrames[i] = recordedFrames[i].CloneAsSerializedFrame();
			}
		}

		public void SerializeAsync(List<RecordedFrame> recordedFrames) {

			// The version is written right away. The frames array is replaced only inside the
			// delegate handed to RunAsync, so until that delegate runs, serializedFrames still
			// holds its earlier contents.
			this.version = PlaygroundC.version;

			PlaygroundC.RunAsync(() => {
				this.serializedFrames = null;
				this.serializedFrames = new SerializedFrame[recordedFrames.Count];
				for (int i = 0; i < this.serializedFrames.Length; i++) {
					this.serializedFrames[i] = recordedFrames[i].CloneAsSerializedFrame();
				}
			});

		}

		public List<RecordedFrame> CloneAsRecordedFrames() {
			// Returns null rather than an empty list when nothing is stored, so callers must check
			// for null.
			if (this.serializedFrames == null) return null;
			List<RecordedFrame> result = new List<RecordedFrame>();

			for (int i = 0; i < this.serializedFrames.Length; i++) {
				result.Add(this.serializedFrames[i].CloneAsRecordedFrame());
			}

			return result;
		}

		public void Clear() {
			this.serializedFrames = null;
		}

		public static PlaygroundRecorderData New() {
			return CreateInstance<PlaygroundRecorderData>();
		}

	}

}
