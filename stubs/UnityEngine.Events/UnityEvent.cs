// Stand-in for UnityEngine.Events (UnityAction delegates, UnityEvent and UnityEvent<T0>): persistent calls set by the scene, then runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners of an event. Those the scene sets (Host PersistentCall targets) are the event's persistent calls: they run first,
    /// RemoveAllListeners keeps them, and Instantiate copies them bound to the copy. Listeners added at run time are kept as one
    /// combined delegate that Instantiate does not copy, as in the engine.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private Delegate m_Calls;

        protected void Add(Delegate d)
        {
            PersistentCall call = d != null ? d.Target as PersistentCall : null;
            if (call != null) m_PersistentCalls.Add(call);
            else m_Calls = Delegate.Combine(m_Calls, d);
        }

        protected void Remove(Delegate d)
        {
            PersistentCall call = d != null ? d.Target as PersistentCall : null;
            if (call != null) m_PersistentCalls.Remove(call);
            else m_Calls = Delegate.RemoveAll(m_Calls, d);
        }

        protected PersistentCall[] PersistentCalls { get { return m_PersistentCalls.ToArray(); } }
        protected Delegate Calls { get { return m_Calls; } }

        public void RemoveAllListeners() { m_Calls = null; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke()
        {
            foreach (PersistentCall call in PersistentCalls) call.Invoke();
            ((UnityAction)Calls)?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall call in PersistentCalls) call.Invoke1(arg0);
            ((UnityAction<T0>)Calls)?.Invoke(arg0);
        }
    }
}
