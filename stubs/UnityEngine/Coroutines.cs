// Stand-in for the engine's coroutine types (UnityEngine): YieldInstruction, WaitForSeconds, Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
	internal readonly float seconds;
	public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
	internal MonoBehaviour owner;
	internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();	// nested IEnumerators run inside
	internal object wait;
	internal double resumeAt;
	internal int frame;
	internal bool done;

	// Runs until the next yield that waits (null, WaitForSeconds, Coroutine, anything with isDone such as WWW).
	internal void Step()
	{
		frame = Time.frameCount;
		try {
			while (stack.Count > 0) {
				var e = stack.Peek();
				if (!e.MoveNext()) { stack.Pop(); continue; }
				wait = e.Current;
				if (wait is IEnumerator n) { stack.Push(n); continue; }
				if (wait is WaitForSeconds w) resumeAt = Time.timeD + w.seconds;
				return;
			}
		} catch (Exception ex) { Debug.LogError(ex); }
		done = true;
	}

	internal bool Ready()
	{
		switch (wait) {
			case null: return true;
			case WaitForSeconds _: return Time.timeD >= resumeAt - 1e-6;
			case Coroutine c: return c.done;
		}
		var p = wait.GetType().GetProperty("isDone");
		return p == null || (bool)p.GetValue(wait);
	}
}
