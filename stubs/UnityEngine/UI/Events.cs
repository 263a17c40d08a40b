// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): working replacement, runtime listeners really invoked.
// Listeners live in a delegate field, so like Unity's runtime listeners they are not copied by Instantiate.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Invocation works on the delegate as it was when Invoke began (listeners may add or remove listeners meanwhile).
        [NonSerialized] protected Delegate m_Calls;
        protected void Add(Delegate d) => m_Calls = Delegate.Combine(m_Calls, d);
        protected void Remove(Delegate d) => m_Calls = Delegate.Remove(m_Calls, d);
        public void RemoveAllListeners() => m_Calls = null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => (m_Calls as UnityAction)?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => (m_Calls as UnityAction<T0>)?.Invoke(arg0);
    }
}
