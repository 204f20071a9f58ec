namespace ParticlePlayground {
	using UnityEngine;

	/// <summary>
	/// A data-only component that holds brush settings and runs no code of its own.
	/// </summary>
	public class PlaygroundBrushPresetC : MonoBehaviour {

		public string presetName = "Brush";

		/// <summary>
		/// The texture target to draw into.
		/// </summary>
		public Texture2D texture = null;

		public BRUSHDETAILC detail;

		/// <summary>
		/// The scale or radius of the brush.
		/// </summary>
		public float scale = 1;

		/// <summary>
		/// The distance that the particles travel until brightest.
		/// </summary>
		public float distance = 10000;

		/// <summary>
		/// Distance between brush strokes.
		/// </summary>
		public float spacing = 0.1f;

		/// <summary>
		/// Determines if this Preset will stop or override when the particle maxamount is reached.
		/// </summary>
		public bool exceedMaxStopsPaint;

	}
}
