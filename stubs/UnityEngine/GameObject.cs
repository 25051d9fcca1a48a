// Stand-in for the engine's GameObject (UnityEngine): components, activation, Find, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

public sealed class GameObject : Object
{
	internal static readonly List<GameObject> all = new List<GameObject>();	// live scene objects

	// Every component of type T on the live scene objects (on the active ones only, with inc_active).
	internal static List<T> AllComponents<T>(bool inc_active) where T : Component
	{
		var l = new List<T>();
		foreach (GameObject g in all.ToArray())
			if (!inc_active || g.activeInHierarchy)
				foreach (Component c in g.components) if (c is T t) l.Add(t);
		return l;
	}
	internal static bool buildingAsset;	// set while Resources builds a prefab asset
	internal bool isAsset;
	internal readonly List<Component> components = new List<Component>();
	readonly Transform _transform;

	public GameObject() : this("New Game Object") { }
	public GameObject(string name) : this(name, buildingAsset, !buildingAsset) { }
	internal GameObject(string name, bool asset, bool register)
	{
		_name = name; isAsset = asset;
		_transform = new Transform();
		Attach(_transform);
		if (register) all.Add(this);
	}

	internal void Attach(Component c) { c._go = this; components.Add(c); }

	public Transform transform => _transform;
	public GameObject gameObject => this;
	public int layer { get; set; }
	public string tag { get; set; } = "Untagged";
	public bool CompareTag(string tag) => this.tag == tag;
	public bool activeSelf { get; internal set; } = true;
	public bool activeInHierarchy => activeSelf && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);
	public bool active { get => activeInHierarchy; set => SetActive(value); }

	public void SetActive(bool value) { if (activeSelf != value) ChangeActive(() => activeSelf = value); }

	// Runs a change and then sends Awake/OnEnable or OnDisable to every object of the tree whose activeInHierarchy changed.
	internal void ChangeActive(Action change)
	{
		var tree = new List<GameObject>();
		Collect(tree);
		var was = tree.ConvertAll(g => g.activeInHierarchy);
		change();
		if (isAsset || destroyed) return;
		for (int i = 0; i < tree.Count; i++)
			if (tree[i].activeInHierarchy != was[i]) tree[i].Activated(!was[i]);
	}

	internal void Activated(bool on)
	{
		foreach (var c in components.ToArray())
			if (c is MonoBehaviour m && !m.destroyed) {
				if (on) m.Wake();
				else { m.Sleep(); EngineLoop.StopCoroutines(m); }
			}
	}

	internal void Collect(List<GameObject> list, bool inactive = true)
	{
		if (!inactive && !activeInHierarchy) return;
		list.Add(this);
		foreach (var c in transform.children) c.gameObject.Collect(list, inactive);
	}

	// A fresh copy joins the scene: registered, then Awake/OnEnable where active.
	internal void Spawn()
	{
		var tree = new List<GameObject>();
		Collect(tree);
		all.AddRange(tree);
		foreach (var g in tree) if (g.activeInHierarchy && !g.destroyed) g.Activated(true);
	}

	public static GameObject Find(string name)
	{
		bool rooted = name.StartsWith("/");
		var path = name.Split('/', StringSplitOptions.RemoveEmptyEntries);
		foreach (var g in all) {
			if (!g.activeInHierarchy) continue;
			var t = g.transform;
			int i = path.Length - 1;
			for (; i >= 0 && !(t is null) && t.gameObject._name == path[i]; i--) t = t._parent;
			if (i < 0 && (!rooted || t is null)) return g;
		}
		return null;
	}

	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	public Component AddComponent(Type componentType)
	{
		var c = (Component)Activator.CreateInstance(componentType, true);
		Attach(c);
		if (c is MonoBehaviour m) m.Wake();
		return c;
	}

	public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
	public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
	public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type || c.GetType().FullName == type);
	public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in components) if (c is T t) l.Add(t); return l.ToArray(); }
	public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default; }
	public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
	public T[] GetComponentsInChildren<T>(bool includeInactive)
	{
		var tree = new List<GameObject>();
		Collect(tree, includeInactive);
		var l = new List<T>();
		foreach (var g in tree) l.AddRange(g.GetComponents<T>());
		return l.ToArray();
	}

	public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
	public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
	public void SendMessage(string methodName, object value, SendMessageOptions options)
	{
		if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			Debug.LogError("SendMessage " + methodName + " has no receiver!");
	}

	public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
	{
		var tree = new List<GameObject>();
		Collect(tree, false);
		bool found = false;
		foreach (var g in tree) found |= Messages.Send(g, methodName, parameter);
		if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
	}
}
