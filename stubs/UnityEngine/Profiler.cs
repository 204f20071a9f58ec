// Stands in for UnityEngine.Profiling.Profiler: no profiler here.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void EndThreadProfiling() { }
	}
}
