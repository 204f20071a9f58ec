namespace ParticlePlayground {
	using UnityEngine;

	/// <summary>
	/// Applies a sine wave to a particle systems overflow.
	/// </summary>
	public class PlaygroundSineOverflow : MonoBehaviour {

		/// <summary>
		/// The strength of the sine wave.
		/// </summary>
		private float amount = 0.1f;

		private PlaygroundParticlesC particles;

		private Vector3 initialOverflow;

		void Start() {

			this.particles = GetComponent<PlaygroundParticlesC>();
			// The starting offset is captured once, and the wave is added around it so the offset
			// does not drift.
			this.initialOverflow = this.particles.overflowOffset;

		}

		void Update() {

			// X and z follow cosine and y follows sine, each within plus or minus amount (0.1),
			// repeating about every 6.28 seconds.
			this.particles.overflowOffset = this.initialOverflow + new Vector3(Mathf.Cos(Time.time) * amount, Mathf.Sin(Time.time) * amount, Mathf.Cos(Time.time) * amount);

		}

	}

}
