// Stand-in for the Unity 4 engine's serialization as Instantiate uses it (serialized fields copied, in-hierarchy references remapped).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
	static class Serializer
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object Skip = new object();
		static Dictionary<Type, List<FieldInfo>> sFields = new Dictionary<Type, List<FieldInfo>>();

		static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

		static List<FieldInfo> Fields(Type type)
		{
			if (sFields.TryGetValue(type, out var l)) return l;
			l = new List<FieldInfo>();
			for (Type t = type; t != typeof(Component); t = t.BaseType)
				if (t != typeof(MonoBehaviour)) foreach (FieldInfo f in t.GetFields(Flags))
					if (IsEngine(t) || (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
						l.Add(f);
			return sFields[type] = l;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			bool engine = IsEngine(src.GetType());
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = Copy(f.GetValue(src), f.FieldType, map, engine || IsEngine(f.DeclaringType), 0);
				if (v != Skip) f.SetValue(dst, v);
			}
		}

		static object Copy(object v, Type declared, Dictionary<object, object> map, bool engine, int depth)
		{
			if (typeof(Object).IsAssignableFrom(declared))
				return v != null && map.TryGetValue(v, out object m) ? m : v;
			if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string) || declared == typeof(decimal)) return v;
			if (depth > 7) return Skip;
			if (declared.IsArray && declared.GetArrayRank() == 1)
			{
				if (v == null) return null;
				Type et = declared.GetElementType(); Array a = (Array)v, r = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) { object e = Copy(a.GetValue(i), et, map, engine, depth + 1); if (e == Skip) return Skip; r.SetValue(e, i); }
				return r;
			}
			if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (v == null) return null;
				Type et = declared.GetGenericArguments()[0]; IList l = (IList)v, r = (IList)Activator.CreateInstance(declared);
				foreach (object x in l) { object e = Copy(x, et, map, engine, depth + 1); if (e == Skip) return Skip; r.Add(e); }
				return r;
			}
			if (declared.IsValueType && (IsEngine(declared) || engine)) return v;
			if (typeof(Delegate).IsAssignableFrom(declared) || declared.IsInterface || declared == typeof(object)) return engine ? v : Skip;
			if (!declared.IsSerializable || declared.IsAbstract || (declared.Namespace ?? "").StartsWith("System")) return engine ? v : Skip;
			// A null field of a serializable class stays null in this stub. Unity's serializer
			// instead fills it with a new empty instance.
			if (v == null) return null;
			object n = RuntimeHelpers.GetUninitializedObject(v.GetType());
			ConstructorInfo ctor = v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) n = ctor.Invoke(null);
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				object e = Copy(f.GetValue(v), f.FieldType, map, false, depth + 1);
				if (e != Skip) f.SetValue(n, e);
			}
			return n;
		}
	}
}
