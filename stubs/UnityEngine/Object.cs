// Stand-in for the engine's Object (UnityEngine): names, Instantiate (a copy of the object tree), Destroy, the null rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
	internal string _name = "";
	internal bool destroyed;

	public string name {
		get { return this is Component c ? c.gameObject._name : _name; }
		set { if (this is Component c) c.gameObject._name = value; else _name = value; }
	}

	// Unity's null rule: a destroyed object equals null.
	static bool Dead(Object o) => o is null || o.destroyed;
	public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
	public static bool operator !=(Object a, Object b) => !(a == b);
	public static implicit operator bool(Object o) => !Dead(o);
	public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && destroyed);
	public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
	public override string ToString() => (this is Component c && !(c._go is null) ? c._go._name : _name) + " (" + GetType().FullName + ")";

	public static Object Instantiate(Object original) => Clone(original, null, null);
	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
	public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

	public static void Destroy(Object obj) => Destroy(obj, 0f);
	public static void Destroy(Object obj, float t) { if (!Dead(obj)) EngineLoop.doomed.Add((obj, Time.timeD + t)); }
	public static void DestroyImmediate(Object obj) => DestroyNow(obj);
	/// <summary>
	/// The allowDestroyingAssets argument is ignored in this stub, so the object is destroyed at
	/// once whatever is passed. In the engine, DestroyImmediate on an asset with this argument
	/// false refuses the call and logs an error instead of deleting the asset.
	/// </summary>
	public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);

	internal static void DestroyNow(Object o)
	{
		if (Dead(o)) return;
		if (o is GameObject g) {
			var tree = new List<GameObject>();
			g.Collect(tree);
			if (g.activeInHierarchy) foreach (var x in tree) x.Activated(false);
			foreach (var x in tree) foreach (var c in x.components.ToArray()) c.Gone();
			foreach (var x in tree) x.destroyed = true;
			var set = new HashSet<GameObject>(tree);
			GameObject.all.RemoveAll(set.Contains);
			g.transform._parent?.children.Remove(g.transform);
		} else if (o is Component c) {
			if (c is Transform) { Debug.LogError("Can't destroy Transform component of " + c.name); return; }
			if (c is MonoBehaviour m) m.Sleep();
			c.Gone();
			c.gameObject.components.Remove(c);
		} else o.destroyed = true;
	}

	static Object Clone(Object original, Vector3? pos, Quaternion? rot)
	{
		if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
		var src = original as GameObject ?? (original as Component)?.gameObject;
		if (src is null) {
			var copy = (Object)original.MemberwiseClone();
			copy._name = original._name + "(Clone)";
			return copy;
		}
		var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		var comps = new List<Component>();
		var root = CopyTree(src, map, comps);
		root._name = src._name + "(Clone)";
		root.transform.lp = pos ?? src.transform.position;
		root.transform.lr = rot ?? src.transform.rotation;
		foreach (var c in comps) CopyFields(c, map[c], map);
		root.Spawn();
		return original is Component oc ? (Object)map[oc] : root;
	}

	static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<Component> comps)
	{
		var g = new GameObject(src._name, false, false) { layer = src.layer, tag = src.tag, activeSelf = src.activeSelf };
		Transform st = src.transform, t = g.transform;
		map[src] = g; map[st] = t;
		t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
		foreach (var c in src.components) {
			if (c is Transform) continue;
			var n = (Component)Activator.CreateInstance(c.GetType(), true);
			g.Attach(n);
			map[c] = n; comps.Add(c);
		}
		foreach (var ch in st.children) {
			var cg = CopyTree(ch.gameObject, map, comps);
			cg.transform._parent = t; t.children.Add(cg.transform);
		}
		return g;
	}

	// Engine components copy all their fields; script fields follow the engine's serialization rule
	// (public or [SerializeField], not [NonSerialized], of a serializable type). References into the copied tree are remapped.
	static void CopyFields(object src, object dst, Dictionary<object, object> map)
	{
		for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsNotSerialized || f.IsInitOnly) continue;
				bool engine = t.Assembly == typeof(Object).Assembly;
				if (!engine && !((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))) continue;
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			}
	}

	static bool Serializable(Type t)
	{
		if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
		if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| (t.IsValueType && t.Assembly == typeof(Object).Assembly) || CustomSerializable(t);
	}

	static bool CustomSerializable(Type t) => !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
		&& t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly;

	static object CopyValue(object v, Dictionary<object, object> map)
	{
		if (v is null || v is string) return v;
		if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
		var t = v.GetType();
		if (t.IsPrimitive || t.IsEnum) return v;
		if (v is Array a) {
			var r = (Array)a.Clone();
			if (!t.GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
			return r;
		}
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
			var l = (IList)Activator.CreateInstance(t);
			foreach (var x in (IList)v) l.Add(CopyValue(x, map));
			return l;
		}
		if (!t.IsValueType && CustomSerializable(t)) {
			if (map.TryGetValue(v, out var done)) return done;
			var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			map[v] = c;
			CopyFields(v, c, map);
			return c;
		}
		return v;
	}
}
