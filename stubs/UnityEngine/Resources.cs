// Stands in for UnityEngine.Resources: Load reads Assets/Resources/<path>.json with Newtonsoft into the asset type.
// A field holding another asset is written as that asset's Resources path (or inline, "$type" naming a subclass);
// art and sound without a file become blank placeholders; a prefab path gives Host.Prefabs[path].
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = LoadAny(path, systemTypeInstance);
			return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}

		static Object LoadAny(string path, Type type)
		{
			GameObject prefab;
			if (Host.Prefabs.TryGetValue(path, out prefab) && (typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(GameObject))))
			{
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
				return prefab;
			}
			Object cached;
			if (s_Cache.TryGetValue(path, out cached) && cached != null) return cached;
			// Only Assets/Resources is searched, by a file lookup that follows the file system's
			// case rules; Unity looks in every Resources folder of the project and matches paths
			// ignoring case.
			string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
			Object result = null;
			if (File.Exists(file))
			{
				Type t = type == typeof(Object) ? null : type;
				JToken token = JToken.Parse(File.ReadAllText(file));
				result = ReadAsset(token, t ?? typeof(ScriptableObject), Serializer);
			}
			else if (IsArt(type)) result = Blank(type);
			if (result != null)
			{
				if (string.IsNullOrEmpty(result.name)) result.name = Path.GetFileName(path);
				s_Cache[path] = result;
			}
			return result;
		}

		static bool IsArt(Type t)
		{
			if (typeof(GameObject).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t) || t == typeof(Object)) return false;
			return typeof(Object).IsAssignableFrom(t);
		}

		static Object Blank(Type t)
		{
			try { return (Object)Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); }
		}

		internal static Type ResolveType(string name, Type baseType)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t == null)
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type x in types) if (x != null && x.Name == name && baseType.IsAssignableFrom(x)) { t = x; break; }
				}
				if (t != null && baseType.IsAssignableFrom(t)) return t;
			}
			return null;
		}

		static Object ReadAsset(JToken token, Type declared, JsonSerializer serializer)
		{
			if (token.Type == JTokenType.Null) return null;
			if (token.Type == JTokenType.String) return Load((string)token, declared);
			JObject jo = token as JObject;
			if (jo == null) return null;
			Type t = declared;
			JToken typeName;
			if (jo.TryGetValue("$type", out typeName)) { t = ResolveType((string)typeName, declared); if (t == null) throw new JsonSerializationException("Unknown asset type " + typeName); }
			if (!typeof(ScriptableObject).IsAssignableFrom(t))
			{
				// Any asset type other than ScriptableObject keeps only its name from the file,
				// unlike Unity, which loads the asset's full data.
				Object blank = Blank(t);
				if (jo["name"] != null) blank.name = (string)jo["name"];
				return blank;
			}
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(t, true);
			JObject body = (JObject)jo.DeepClone();
			body.Remove("$type");
			JToken n = body["name"];
			body.Remove("name");
			using (JsonReader r = body.CreateReader()) serializer.Populate(r, so);
			FillLists(so, 0);
			if (n != null) so.name = (string)n;
			ISerializationCallbackReceiver cb = so as ISerializationCallbackReceiver;
			if (cb != null) cb.OnAfterDeserialize();
			Host.CallMethod(so, "Awake", null, false);
			Host.CallMethod(so, "OnEnable", null, false);
			return so;
		}

		// As the engine's serializer does, a list or array the file leaves out is empty, in nested serializable classes too.
		static void FillLists(object o, int depth)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in UnityFields.Fields(o.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(o);
				if (v == null)
				{
					if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
					continue;
				}
				if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || v is string) continue;
				if (v is System.Collections.IList)
					foreach (object e in (System.Collections.IList)v) { if (e != null && !(e is Object) && !e.GetType().IsPrimitive && !(e is string)) FillLists(e, depth + 1); }
				else if (!t.IsValueType) FillLists(v, depth + 1);
			}
		}

		static JsonSerializer s_Serializer;
		static JsonSerializer Serializer
		{
			get
			{
				if (s_Serializer == null)
				{
					s_Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new UnityFields(), ObjectCreationHandling = ObjectCreationHandling.Replace });
					s_Serializer.Converters.Add(new AssetConverter());
				}
				return s_Serializer;
			}
		}

		// The engine's serialized fields: public or [SerializeField], not static/readonly/[NonSerialized]; no properties.
		sealed class UnityFields : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) { return new List<MemberInfo>(Fields(objectType)); }

			internal static List<FieldInfo> Fields(Type objectType)
			{
				List<FieldInfo> list = new List<FieldInfo>();
				bool stub = objectType.Assembly == typeof(Object).Assembly;
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized || f.Name.Contains("<")) continue;
						if (!stub && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
						if (!stub && !Cloner.Serializable(f.FieldType)) continue;
						list.Add(f);
					}
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true; p.Writable = true;
				return p;
			}
		}

		sealed class AssetConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override bool CanWrite { get { return false; } }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return ReadAsset(JToken.Load(reader), objectType, serializer);
			}
		}
	}
}
