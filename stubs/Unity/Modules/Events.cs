// Stand-in for Unity's UnityEngine.Events (engine not rebuilt): UnityAction and UnityEvent with real
// listeners, called in the order they were added. There is no inspector here, so GetPersistentTarget
// gives the target object of the listener at that index (null for a lambda).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> calls;
        List<Delegate> Calls => calls ??= new List<Delegate>();

        protected void AddCall(Delegate call) => Calls.Add(call);
        protected void RemoveCall(Delegate call) => Calls.RemoveAll(c => c.Equals(call));
        protected Delegate[] GetCalls() => Calls.ToArray();
        public void RemoveAllListeners() => Calls.Clear();
        public Object GetPersistentTarget(int index) => index >= 0 && index < Calls.Count ? Calls[index].Target as Object : null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction c in GetCalls()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> c in GetCalls()) c(arg0);
        }
    }
}
