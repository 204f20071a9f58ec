// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): the host builds the named scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		string m_Name;
		int m_BuildIndex;
		internal Scene(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; }
		internal static Scene DontDestroy { get { return new Scene("DontDestroyOnLoad", -1); } }

		public string name { get { return m_Name; } }
		public int buildIndex { get { return m_BuildIndex; } }
		public bool isLoaded { get { return m_Name != null; } }
		public bool IsValid() { return m_Name != null; }
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in Host.Roots()) if (go.m_DontDestroy == (m_BuildIndex == -1)) l.Add(go);
			return l.ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.m_Name == b.m_Name; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Name != b.m_Name; }
		public override bool Equals(object o) { return o is Scene && (Scene)o == this; }
		public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
	}

	public static class SceneManager
	{
		static Scene s_Active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return s_Active; }
		public static int sceneCount { get { return s_Active.IsValid() ? 1 : 0; } }
		public static int sceneCountInBuildSettings { get { return Host.SceneNames.Count; } }

		internal static void SetActive(string name) { s_Active = new Scene(name, Host.SceneNames.IndexOf(name)); }
		internal static void RaiseLoaded() { if (sceneLoaded != null) sceneLoaded(s_Active, LoadSceneMode.Single); }
		// A reset engine forgets the handlers of the objects it destroyed.
		internal static void ClearHandlers() { sceneLoaded = null; }

		static string NameOf(int buildIndex)
		{
			if (buildIndex < 0 || buildIndex >= Host.SceneNames.Count) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
			return Host.SceneNames[buildIndex];
		}

		// The engine loads the scene at the end of the current frame.
		public static void LoadScene(string sceneName) { Host.s_PendingScene = sceneName; }
		/// <summary>
		/// The mode is ignored, so an Additive load replaces the scene as Single does. Unity keeps
		/// the loaded scenes and adds the new one.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex)); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
		/// <summary>
		/// The mode is ignored here too, so only one scene is ever active and sceneCount never goes
		/// above 1.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.m_OnActivate = () => Host.LoadScene(sceneName);
			Host.s_AsyncOps.Add(op);
			return op;
		}
	}
}
