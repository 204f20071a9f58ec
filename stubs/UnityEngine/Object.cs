// Stands in for UnityEngine.Object: the engine's object base with its null rule (a destroyed object equals null).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{

	public class Object
	{
		static int s_NextId;
		int m_InstanceID = Interlocked.Increment(ref s_NextId);
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public int GetInstanceID() { return m_InstanceID; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, o);
		}
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lNull = (object)lhs == null, rNull = (object)rhs == null;
			if (lNull && rNull) return true;
			if (rNull) return lhs.m_Destroyed;
			if (lNull) return rhs.m_Destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		internal Object ShallowCopy()
		{
			Object o = (Object)MemberwiseClone();
			o.m_InstanceID = Interlocked.Increment(ref s_NextId);
			return o;
		}

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj == null) return; Host.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (obj == null) return; Host.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here, so this acts like DestroyImmediate(obj);
		/// in Unity the flag must be true before an asset may be destroyed.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Host.FindObjects(type, false)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Host.FindObjects(typeof(T), false)) list.Add((T)o);
			return list.ToArray();
		}
		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(Host.FindObjects(type, false)).ToArray(); }
	}
}
