// Stands in for UnityEngine.MonoBehaviour (messages found by reflection, coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_EnabledCalled, m_Started, m_StartQueued;


		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator e = Host.CallMethod(this, methodName, value, true) as IEnumerator;
			if (e == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Host.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) Host.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.m_MethodName == methodName); }
		public void StopAllCoroutines() { Host.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Host.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Host.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return Host.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return Host.IsInvoking(this, methodName); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Host.CallMethod(so, "Awake", null, false);
			Host.CallMethod(so, "OnEnable", null, false);
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className, false);
				if (t != null) return CreateInstance(t);
			}
			// Returns null silently here when no loaded assembly has the type, whereas Unity also
			// returns null but logs an error saying no script has that name.
			return null;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
