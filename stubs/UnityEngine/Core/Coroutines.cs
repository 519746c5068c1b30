// Stand-in for the Unity engine: coroutines and the yield instructions, resumed by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Custom, Async, Child }
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal Wait m_Wait;
		internal double m_Until;
		internal int m_Stamp;
		internal object m_On;
		internal List<Coroutine> m_Waiters;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting {
			get {
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait) m_WaitUntil = -1f;
				return wait;
			}
		}
		public override void Reset() { m_WaitUntil = -1f; }
	}

	/// <summary>
	/// No constructor sets the predicate, so it stays null and keepWaiting throws
	/// NullReferenceException; Unity's WaitWhile takes the predicate in its constructor and waits
	/// while it returns true.
	/// </summary>
	public class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	/// <summary>
	/// The predicate is never set here either, so keepWaiting throws; Unity's WaitUntil takes a
	/// Func&lt;bool&gt; in its constructor and waits until it returns true.
	/// </summary>
	public class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	internal static class CoroutineRunner
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();
		static int s_FixedSteps, s_EndOfFrames;

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
			var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			owner.m_Coroutines.Add(c);
			s_Running.Add(c);
			Advance(c);
			return c;
		}

		public static void Stop(Coroutine c) {
			if (c.m_Done) return;
			c.m_Done = true;
			c.m_Owner.m_Coroutines.Remove(c);
			s_Running.Remove(c);
		}

		static void Finish(Coroutine c) {
			Stop(c);
			if (c.m_Waiters == null) return;
			foreach (var w in c.m_Waiters.ToArray())
				if (!w.m_Done && w.m_Wait == Coroutine.Wait.Child && w.m_On == c) Advance(w);
		}

		// Runs the routine to its next yield and records what it waits for.
		static void Advance(Coroutine c) {
			bool more;
			try {
				more = c.m_Routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (c.m_Done) return;
			if (!more) { Finish(c); return; }
			var y = c.m_Routine.Current;
			c.m_Stamp = Time.frameCount;
			c.m_On = y;
			if (y is WaitForSeconds) {
				c.m_Wait = Coroutine.Wait.Seconds;
				c.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
			} else if (y is WaitForFixedUpdate) {
				c.m_Wait = Coroutine.Wait.Fixed;
				c.m_Stamp = s_FixedSteps;
			} else if (y is WaitForEndOfFrame) {
				c.m_Wait = Coroutine.Wait.EndOfFrame;
				c.m_Stamp = s_EndOfFrames;
			} else if (y is Coroutine) {
				WaitOnChild(c, (Coroutine)y);
			} else if (y is AsyncOperation) {
				c.m_Wait = Coroutine.Wait.Async;
			} else if (y is CustomYieldInstruction) {
				c.m_Wait = Coroutine.Wait.Custom;
				var unused = ((CustomYieldInstruction)y).keepWaiting;
			} else if (y is IEnumerator) {
				var owner = c.m_Owner;
				var child = owner.m_GameObject != null && owner.m_GameObject.activeInHierarchy ? Start(owner, (IEnumerator)y, null) : null;
				if (child == null) c.m_Wait = Coroutine.Wait.Frame;
				else WaitOnChild(c, child);
			} else {
				c.m_Wait = Coroutine.Wait.Frame;
			}
		}

		static void WaitOnChild(Coroutine c, Coroutine child) {
			if (child.m_Done) { c.m_Wait = Coroutine.Wait.Frame; return; }
			c.m_Wait = Coroutine.Wait.Child;
			c.m_On = child;
			(child.m_Waiters ?? (child.m_Waiters = new List<Coroutine>())).Add(c);
		}

		static bool Ready(Coroutine c) {
			switch (c.m_Wait) {
				case Coroutine.Wait.Frame: return Time.frameCount > c.m_Stamp;
				case Coroutine.Wait.Seconds: return Time.frameCount > c.m_Stamp && Time.s_Time >= c.m_Until;
				case Coroutine.Wait.Custom: return Time.frameCount > c.m_Stamp && !((CustomYieldInstruction)c.m_On).keepWaiting;
				case Coroutine.Wait.Async: return Time.frameCount > c.m_Stamp && ((AsyncOperation)c.m_On).isDone;
				default: return false;
			}
		}

		// After Update: resumes the coroutines whose frame, seconds, custom or async wait is over.
		public static void ResumeUpdate() {
			foreach (var c in s_Running.ToArray())
				if (!c.m_Done && Ready(c)) Advance(c);
		}

		public static void ResumeFixed() {
			s_FixedSteps++;
			foreach (var c in s_Running.ToArray())
				if (!c.m_Done && c.m_Wait == Coroutine.Wait.Fixed && c.m_Stamp < s_FixedSteps) Advance(c);
		}

		public static void ResumeEndOfFrame() {
			s_EndOfFrames++;
			foreach (var c in s_Running.ToArray())
				if (!c.m_Done && c.m_Wait == Coroutine.Wait.EndOfFrame && c.m_Stamp < s_EndOfFrames) Advance(c);
		}
	}
}
