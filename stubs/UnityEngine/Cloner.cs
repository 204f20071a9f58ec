// The engine's Instantiate: deep copy of a hierarchy and its components' serialized fields, references inside remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class Cloner
	{
		sealed class RefEq : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component) srcGo = ((Component)original).m_GameObject;
			if (srcGo == null)
			{
				Object copy;
				if (original is ScriptableObject)
				{
					copy = (Object)Activator.CreateInstance(original.GetType(), true);
					CopyFields(original, copy, new Dictionary<object, object>(new RefEq()));
					copy.name = original.name + "(Clone)";
					Host.CallMethod(copy, "Awake", null, false);
					Host.CallMethod(copy, "OnEnable", null, false);
				}
				else
				{
					copy = original.ShallowCopy();
					copy.name = original.name + "(Clone)";
				}
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(new RefEq());
			List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
			Host.BeginBuild();
			GameObject root;
			try
			{
				root = CloneTree(srcGo, map, comps);
				foreach (var p in comps) CopyFields(p.Key, p.Value, map);
				root.name = srcGo.name + "(Clone)";
				Transform rt = root.m_Transform, st = srcGo.m_Transform;
				if (setPose)
				{
					if (parent != null) rt.SetParent(parent, false);
					rt.position = pos;
					rt.rotation = rot;
				}
				else if (parent != null)
				{
					if (worldStays)
					{
						rt.position = st.position; rt.rotation = st.rotation; rt.localScale = st.lossyScale;
						rt.SetParent(parent, true);
					}
					else rt.SetParent(parent, false);
				}
				else if (st.m_Parent != null)
				{
					rt.position = st.position; rt.rotation = st.rotation; rt.localScale = st.lossyScale;
				}
			}
			finally { Host.EndBuild(); }
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> comps)
		{
			GameObject go = new GameObject(src.name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			map[src] = go;
			if (src.m_Transform is RectTransform) Host.AddComponent(go, typeof(RectTransform));
			Transform st = src.m_Transform, dt = go.m_Transform;
			if (st is RectTransform) ((RectTransform)dt).CopyRect((RectTransform)st);
			dt.m_LocalPosition = st.m_LocalPosition;
			dt.m_LocalRotation = st.m_LocalRotation;
			dt.m_LocalScale = st.m_LocalScale;
			map[st] = dt;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = go;
				go.m_Components.Add(n);
				Host.Deferred(n);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)n).m_Enabled = b.m_Enabled;
				map[c] = n;
				comps.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.m_Children)
			{
				GameObject cc = CloneTree(child.m_GameObject, map, comps);
				cc.m_Transform.m_Parent = dt;
				dt.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(object);
		}

		static bool IsStub(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// Fields the engine's serializer keeps: public or [SerializeField], not static/readonly/[NonSerialized]; stand-in types keep all their state.
		static FieldInfo[] Fields(Type type)
		{
			lock (s_Fields)
			{
				FieldInfo[] found;
				if (s_Fields.TryGetValue(type, out found)) return found;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsNotSerialized) continue;
						if (IsStub(t)) { list.Add(f); continue; }
						if (f.IsInitOnly) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
						if (!Serializable(f.FieldType)) continue;
						list.Add(f);
					}
				found = list.ToArray();
				s_Fields[type] = found;
				return found;
			}
		}

		internal static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
			if (IsStub(t)) return true;
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}
		static bool SerializableElement(Type t)
		{
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
			return Serializable(t);
		}

		// The engine copies by serializing: the source hears OnBeforeSerialize, the copy OnAfterDeserialize.
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			ISerializationCallbackReceiver cb = src as ISerializationCallbackReceiver;
			if (cb != null) cb.OnBeforeSerialize();
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				object nv = CloneValue(v, f.FieldType, map, 0);
				if (nv == Skip) continue;
				f.SetValue(dst, nv);
			}
			cb = dst as ISerializationCallbackReceiver;
			if (cb != null) cb.OnAfterDeserialize();
		}

		static readonly object Skip = new object();

		static object CloneValue(object v, Type declared, Dictionary<object, object> map, int depth)
		{
			// A null value stays null in the copy, even for a field of a serializable plain class,
			// which Unity's serializer fills with a new instance when it copies.
			if (v == null) return null;
			if (v is Delegate) return CloneDelegate((Delegate)v, map, depth);
			Object uo = v as Object;
			if (uo != null)
			{
				object mapped;
				return map.TryGetValue(uo, out mapped) ? mapped : v;
			}
			// Copying follows the runtime type of the value. A subclass held in a base-typed field
			// keeps its own fields here, while Unity's serializer without SerializeReference
			// stores such a field by its declared type.
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (depth > 10) return Skip;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = CloneValue(a.GetValue(i), t.GetElementType(), map, depth + 1);
					n.SetValue(e == Skip ? null : e, i);
				}
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList n = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (object o in l) { object e = CloneValue(o, et, map, depth + 1); n.Add(e == Skip ? null : e); }
				return n;
			}
			if (t.IsValueType && !IsStub(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return v;
			if (!IsStub(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return IsStub(declared) ? v : Skip;
			object existing;
			// Two fields that hold the same class instance end up sharing one copy here. Unity's
			// serializer stores each one inline and gives the clone separate copies.
			if (map.TryGetValue(v, out existing)) return existing;
			object copy = t.IsValueType ? v : NewInstance(t);
			if (!t.IsValueType) map[v] = copy;
			foreach (FieldInfo f in Fields(t))
			{
				object fv = CloneValue(f.GetValue(v), f.FieldType, map, depth + 1);
				if (fv == Skip) continue;
				f.SetValue(copy, fv);
			}
			return copy;
		}

		// A listener bound to an object inside the clone (or to a stand-in call record) is bound to its copy.
		static Delegate CloneDelegate(Delegate d, Dictionary<object, object> map, int depth)
		{
			Delegate result = null;
			foreach (Delegate one in d.GetInvocationList())
			{
				Delegate n = one;
				object target = one.Target;
				if (target != null && !one.Method.IsStatic && (target is Object || (IsStub(target.GetType()) && !(target is Delegate))))
				{
					object nt = CloneValue(target, target.GetType(), map, depth + 1);
					if (nt != Skip && !ReferenceEquals(nt, target)) n = Delegate.CreateDelegate(one.GetType(), nt, one.Method);
				}
				result = Delegate.Combine(result, n);
			}
			return result;
		}

		static object NewInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
		}
	}
}
