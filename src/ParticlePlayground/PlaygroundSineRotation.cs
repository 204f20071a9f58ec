namespace ParticlePlayground {
	using UnityEngine;

	/// <summary>
	/// Applies a sine wave rotation to an object.
	/// </summary>
	public class PlaygroundSineRotation : MonoBehaviour {

		private Transform thisTransform;

		void Start () {

			this.thisTransform = this.transform;

		}

		void Update () {

			// Rotates up to one degree per axis each frame, using sine on x and z and cosine on y.
			this.thisTransform.Rotate(new Vector3(Mathf.Sin(Time.time), Mathf.Cos(Time.time), Mathf.Sin(Time.time)));

		}

	}

}
