// Stand-in for the engine's MonoBehaviour (UnityEngine): script base; lifecycle messages, coroutines, Invoke.
using System;
using System.Collections;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
	[NonSerialized] internal bool awoken, started, live;

	public Coroutine StartCoroutine(IEnumerator routine)
	{
		var c = new Coroutine { owner = this };
		if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); c.done = true; return c; }
		c.stack.Push(routine);
		c.Step();
		if (!c.done) EngineLoop.coroutines.Add(c);
		return c;
	}

	public void Invoke(string methodName, float time) => EngineLoop.invokes.Add(new EngineLoop.Invoker { owner = this, method = methodName, due = Time.timeD + time });
	public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.invokes.Add(new EngineLoop.Invoker { owner = this, method = methodName, due = Time.timeD + time, repeat = repeatRate });
	public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));

	public static void print(object message) => Debug.Log(message);

	// Object became active (or enabled): Awake once, then OnEnable if enabled.
	internal void Wake()
	{
		if (gameObject.isAsset || !gameObject.activeInHierarchy || destroyed) return;
		if (!awoken) { awoken = true; EngineLoop.behaviours.Add(this); Messages.Call(this, "Awake"); }
		if (_enabled && !live && !destroyed && gameObject.activeInHierarchy) { live = true; Messages.Call(this, "OnEnable"); }
	}

	internal void Sleep() { if (live) { live = false; Messages.Call(this, "OnDisable"); } }

	internal override void Gone()
	{
		if (awoken) Messages.Call(this, "OnDestroy");
		destroyed = true;
		EngineLoop.StopCoroutines(this);
		CancelInvoke();
	}
}
