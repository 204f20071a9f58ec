namespace ParticlePlayground {
	using UnityEngine;

	/// <summary>
	/// Component for the Trails feature to regenerate the meshes correctly after a scene load event or something similar.
	/// </summary>
	[ExecuteInEditMode]
	public class PlaygroundTrailParent : MonoBehaviour {

		// Reference to the system
		public PlaygroundTrails trailsReference;

		private GameObject _gameObject;
		void Awake() {

			this._gameObject = this.gameObject;

		}

		void Update() {

			// Remove this object once it is no longer the trails' parent
			if (this._gameObject != this.trailsReference.GetParentGameObject()) {
				
				if (Application.isPlaying) {
					Destroy(this._gameObject);
				} else {
					DestroyImmediate(this._gameObject);
				}

			}

		}
		
	}
	

}
