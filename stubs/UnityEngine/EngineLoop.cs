// Stand-in for the engine's player loop (UnityEngine): one call runs a frame; script messages found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public static class EngineLoop
{
	internal static event Action BeforeFrame;	// network polls sockets, input samples keys
	internal static event Action AfterFixedUpdate;	// physics step
	internal static event Action EndOfFrame;	// input clears per-frame state

	internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();	// awoken, not destroyed
	internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
	internal static readonly List<Invoker> invokes = new List<Invoker>();
	internal static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();

	internal sealed class Invoker { public MonoBehaviour owner; public string method; public double due; public float repeat; }

	public static void RunFrame(float deltaTime)
	{
		Time.frameCount++;
		BeforeFrame?.Invoke();
		// deltaTime is taken as given, unlike Unity, which caps a frame's step at
		// Time.maximumDeltaTime, so a long frame here runs every FixedUpdate step it owes.
		Time.delta = deltaTime * Time.timeScale;
		Time.now += Time.delta;
		Starts();
		while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6 && Time.fixedDeltaTime > 0f) {
			Time.fixedNow += Time.fixedDeltaTime;
			Time.inFixed = true;
			try { Each("FixedUpdate"); AfterFixedUpdate?.Invoke(); }
			finally { Time.inFixed = false; }
		}
		Starts();
		Each("Update");
		foreach (var c in coroutines.ToArray()) {
			if (c.done || c.frame == Time.frameCount || !c.Ready()) continue;
			c.Step();
		}
		coroutines.RemoveAll(c => c.done);
		foreach (var i in invokes.ToArray()) {
			if (i.due > Time.now + 1e-6 || !invokes.Contains(i)) continue;
			if (i.repeat > 0f) i.due += i.repeat; else invokes.Remove(i);
			if (!i.owner.destroyed) Messages.Invoke(i.owner, i.method, Array.Empty<object>());
		}
		Each("LateUpdate");
		var due = doomed.FindAll(d => d.due <= Time.now + 1e-6);
		doomed.RemoveAll(d => d.due <= Time.now + 1e-6);
		foreach (var d in due) Object.DestroyNow(d.obj);
		behaviours.RemoveAll(m => m.destroyed);
		EndOfFrame?.Invoke();
	}

	static void Starts()
	{
		foreach (var m in behaviours.ToArray())
			if (m.live && !m.started && !m.destroyed) { m.started = true; Messages.Call(m, "Start"); }
	}

	static void Each(string message)
	{
		foreach (var m in behaviours.ToArray())
			if (m.live && m.started && !m.destroyed) Messages.Call(m, message);
	}

	internal static void StopCoroutines(MonoBehaviour m)
	{
		foreach (var c in coroutines) if (ReferenceEquals(c.owner, m)) c.done = true;
	}
}

// Calls script methods by name (public or not, inherited too), cached per type.
internal static class Messages
{
	static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

	static MethodInfo Find(Type type, string name, int argc)
	{
		if (cache.TryGetValue((type, name, argc), out var mi)) return mi;
		for (var t = type; t != null && mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.GetParameters().Length == argc && !m.ContainsGenericParameters) { mi = m; break; }
		return cache[(type, name, argc)] = mi;
	}

	internal static void Call(MonoBehaviour target, string method) => Invoke(target, method, Array.Empty<object>());

	// Calls method on target with args (a one-argument call may also reach a method without parameters).
	internal static bool Invoke(Component target, string method, object[] args)
	{
		var mi = Find(target.GetType(), method, args.Length);
		if (mi == null && args.Length == 1) { mi = Find(target.GetType(), method, 0); args = Array.Empty<object>(); }
		if (mi == null) return false;
		try {
			if (mi.Invoke(target, args) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
		} catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
		catch (ArgumentException ex) { Debug.LogError(method + ": " + ex.Message); }
		return true;
	}

	// SendMessage: to every script on an active object.
	internal static bool Send(GameObject g, string method, object value)
	{
		// Gives false with nothing logged when no script has the method, where Unity's SendMessage
		// by default logs an error.
		if (!g.activeInHierarchy) return false;
		bool found = false;
		foreach (var c in g.components.ToArray())
			if (c is MonoBehaviour && !c.destroyed) found |= Invoke(c, method, new[] { value });
		return found;
	}

	// To every script on every active scene object (OnServerInitialized etc.).
	internal static void Broadcast(string name, params object[] args)
	{
		foreach (var g in GameObject.all.ToArray())
			if (g.activeInHierarchy && !g.destroyed)
				foreach (var c in g.components.ToArray())
					if (c is MonoBehaviour && !c.destroyed) Invoke(c, name, args);
	}
}
