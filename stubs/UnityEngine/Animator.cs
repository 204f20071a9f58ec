// Stands in for UnityEngine.Animator: plain, it holds the state last asked for and its bool parameters; no clip runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		// The state last played on any layer.
		internal string state;

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { state = stateName; }

		public void SetBool(string name, bool value) { bools[name] = value; }

		public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
	}
}
