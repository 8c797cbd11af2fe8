// Stand-in for the Unity engine (UnityEngine.dll): the player loop, which a host steps one frame at a time
// (Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines and Destroy), with Time, Debug
// and the yield instructions the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Steps one frame per Step call, in this order: Start for new behaviours, Update, coroutines,
	/// LateUpdate, one OnGUI pass, end-of-frame coroutines, then queued destruction. Game time
	/// advances by the fixed frameTime, unlike Unity, where it follows real elapsed time.
	/// </summary>
	public static class PlayerLoop
	{
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> toDestroy = new List<Object>();

		// the host's step; a frame lasts this many seconds of game time
		public static float frameTime = 1f / 30f;
		public static int frameCount;

		internal static void Register(Behaviour b) { behaviours.Add(b); }

		internal static void DestroyAtEndOfFrame(Object obj)
		{
			if (obj != null && !toDestroy.Contains(obj)) toDestroy.Add(obj);
		}

		// runs one frame: waits for the downloads in flight, then the engine's order of events
		public static void Step()
		{
			WWW.WaitForPending();
			frameCount++;
			Time.Advance(frameTime);
			Input.BeginFrame();

			foreach (MonoBehaviour mb in Running())
			{
				if (!mb.started)
				{
					mb.started = true;
					mb.Call("Start", null);
				}
			}
			Physics.SendContacts();
			foreach (MonoBehaviour mb in Running()) if (mb.started) mb.Call("Update", null);
			ResumeCoroutines(false);
			Animations.Advance(Time.deltaTime);
			foreach (MonoBehaviour mb in Running()) if (mb.started) mb.Call("LateUpdate", null);

			GUI.BeginFrame();
			foreach (MonoBehaviour mb in Running())
			{
				if (mb.started && mb.HasMethod("OnGUI"))
				{
					GUI.BeginBehaviour();
					// OnGUI runs once per frame here, while Unity calls it several times per
					// frame, once per GUI event such as layout and repaint.
					mb.Call("OnGUI", null);
				}
			}
			GUI.EndFrame();

			ResumeCoroutines(true);
			foreach (Object obj in toDestroy.ToArray()) Object.DestroyNow(obj);
			toDestroy.Clear();
			behaviours.RemoveAll(b => b.destroyed);
			Input.EndFrame();
		}

		static List<MonoBehaviour> Running()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Behaviour b in behaviours.ToArray())
			{
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) list.Add(mb);
			}
			return list;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			owner.coroutines.Add(c);
			coroutines.Add(c);
			c.MoveNext();
			return c;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.ReadyToResume(endOfFrame)) c.MoveNext();
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float resumeTime;
		int startFrame;
		internal bool done;
		internal bool stopped;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator routine) { return stack.Contains(routine); }

		internal bool ReadyToResume(bool endOfFrame)
		{
			if (stopped || owner.destroyed)
			{
				Finish();
				return false;
			}
			if (waitingOn is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (waitingOn is WaitForSeconds) return Time.time >= resumeTime;
			WWW www = waitingOn as WWW;
			if (www != null) return www.isDone;
			Coroutine nested = waitingOn as Coroutine;
			if (nested != null) return nested.done;
			return PlayerLoop.frameCount > startFrame;
		}

		void Finish()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		// runs the routine up to its next yield, stepping into nested enumerators at once
		internal void MoveNext()
		{
			while (stack.Count > 0)
			{
				if (stopped || owner.destroyed) break;
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					break;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = current;
				startFrame = PlayerLoop.frameCount;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null) resumeTime = Time.time + wait.seconds;
				return;
			}
			Finish();
		}
	}

	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float timeValue;
		static float deltaValue;

		public static float timeScale = 1f;
		public static float time { get { return timeValue; } }
		public static float deltaTime { get { return deltaValue * timeScale; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get { return PlayerLoop.frameCount; } }

		internal static void Advance(float seconds)
		{
			deltaValue = seconds;
			timeValue += seconds * timeScale;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Write(message); }
		/// <summary>
		/// The context argument is ignored here; in Unity it highlights that object in the Editor
		/// when the message is clicked.
		/// </summary>
		public static void Log(object message, Object context) { Write(message); }
		public static void LogWarning(object message) { Write(message); }
		public static void LogWarning(object message, Object context) { Write(message); }
		public static void LogError(object message) { Write(message); }
		public static void LogError(object message, Object context) { Write(message); }
		public static void LogException(Exception exception) { Write(exception); }
		/// <summary>
		/// Draws nothing, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Break() { }

		static void Write(object message)
		{
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
		}
	}
}
