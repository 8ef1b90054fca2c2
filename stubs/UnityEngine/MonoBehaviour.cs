// Stand-in for Unity 4's MonoBehaviour: coroutines and Invoke, run by the stand-in's frame loop (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, live, started;

		// Runs to the first yield at once, as in Unity; not on an inactive object.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, frame = Time.frameCount });
		}
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		int lastFrame;
		float resumeAt;
		bool waitFixed;
		Coroutine waitFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			if (routine == null) done = true; else stack.Push(routine);
		}

		// null, WWW and anything else: the next frame; WaitForSeconds: once that much game time passed.
		internal bool Ready(bool fixedPhase)
		{
			if (done || lastFrame >= Time.frameCount) return false;
			if (waitFor != null) return waitFor.done;
			if (waitFixed) return fixedPhase;
			return !fixedPhase && Time.time + 0.0001f >= resumeAt;
		}

		internal void Step()
		{
			lastFrame = Time.frameCount;
			waitFor = null; waitFixed = false; resumeAt = 0f;
			while (!done)
			{
				if (owner.destroyed || !owner.go.activeInHierarchy) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); done = true; return; }
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
				if (y is Coroutine) { if (((Coroutine)y).done) continue; waitFor = (Coroutine)y; return; }
				if (y is WaitForSeconds) { resumeAt = Time.time + ((WaitForSeconds)y).seconds; return; }
				if (y is WaitForFixedUpdate) { waitFixed = true; return; }
				return;
			}
		}
	}
}
