// Stands in for the engine's coroutine handle and yield instructions (Coroutine, WaitForSeconds, WaitUntil...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Coroutine only holds state: its owner, its routine, a stack of nested enumerators, its
	/// current wait, the yield frame and the resume time. Each CustomYieldInstruction holds its
	/// routine while MoveNext returns keepWaiting.
	/// </summary>
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_YieldFrame;
		internal float m_ResumeTime;
		internal bool m_Done;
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
		float m_WaitUntilTime = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
				if (!wait) m_WaitUntilTime = -1f;
				return wait;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		internal bool m_IsDone;
		internal Action m_OnActivate;
		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
		internal void Complete() { m_IsDone = true; m_Progress = 1f; }
	}
}
