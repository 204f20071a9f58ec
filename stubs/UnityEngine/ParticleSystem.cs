// Stands in for UnityEngine.ParticleSystem with its main and emission modules: plain, it holds its settings and play state.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_Loop = true;
		bool m_EmissionEnabled = true;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		// Particles asked for by Emit; nothing draws them.
		internal int emitted;

		public void Emit(EmitParams emitParams, int count) { emitted += count; }

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
		}

		// Modules are views onto their system: setting a value through a copy changes the system.
		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public bool loop { get { return system.m_Loop; } set { system.m_Loop = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled { get { return system.m_EmissionEnabled; } set { system.m_EmissionEnabled = value; } }
		}
	}
}
