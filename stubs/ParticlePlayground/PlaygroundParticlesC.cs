// Stands in for the missing core of Particle Playground (PlaygroundParticlesC, PlaygroundC, PlaygroundTrails, ManipulatorObjectC,
// RecordedFrame, SerializedFrame, BRUSHDETAILC): plain particle settings; recorded frames copy their data both ways.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit = true;
		public bool loop = true;
		public float lifetime = 2f;
		public Vector3 overflowOffset;
		public float turbulenceStrength;
		public List<ManipulatorObjectC> manipulators = new List<ManipulatorObjectC>();

		// Turns emission on or off.
		public void Emit(bool setEmission) { emit = setEmission; }
	}

	[Serializable]
	public class ManipulatorObjectC
	{
		public float strength = 1f;
	}

	public class PlaygroundC : MonoBehaviour
	{
		// Version of the Playground framework.
		public static float version = 3.03f;

		// Runs the work at once on the calling thread; callers only rely on it having run by the
		// time they read the results.
		public static void RunAsync(Action a) { a(); }
	}

	[Serializable]
	public class PlaygroundTrails
	{
		// The object holding the trail meshes.
		public GameObject parentGameObject;

		public GameObject GetParentGameObject() { return parentGameObject; }
	}

	public enum BRUSHDETAILC { Perfect, High, Medium, Low }

	// One recorded frame of a particle system: particle positions at a moment.
	public class RecordedFrame
	{
		public float timeStamp;
		public Vector3[] positions = new Vector3[0];

		public SerializedFrame CloneAsSerializedFrame()
		{
			return new SerializedFrame { timeStamp = timeStamp, positions = (Vector3[])positions.Clone() };
		}
	}

	// A recorded frame in the form stored in PlaygroundRecorderData.
	[Serializable]
	public class SerializedFrame
	{
		public float timeStamp;
		public Vector3[] positions = new Vector3[0];

		public RecordedFrame CloneAsRecordedFrame()
		{
			return new RecordedFrame { timeStamp = timeStamp, positions = (Vector3[])positions.Clone() };
		}
	}
}
