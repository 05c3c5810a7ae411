// Stand-in for the studio's own types in Unity namespaces (library not in the repo): UnityEvent2 / UnityEvent2<T>,
// UnityEvents that also take System.Action listeners (kept in the base event, so it calls all in subscription order),
// and the Button2 / Toggle2 subclasses.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent2 : UnityEvent
    {
        static UnityAction Wrap(Action a) => (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), a.Target, a.Method);
        public void AddListener(Action a) => AddListener(Wrap(a));
        public void RemoveListener(Action a) => RemoveListener(Wrap(a));
    }

    [Serializable]
    public class UnityEvent2<T> : UnityEvent<T>
    {
        static UnityAction<T> Wrap(Action<T> a) => (UnityAction<T>)Delegate.CreateDelegate(typeof(UnityAction<T>), a.Target, a.Method);
        public void AddListener(Action<T> a) => AddListener(Wrap(a));
        public void RemoveListener(Action<T> a) => RemoveListener(Wrap(a));
    }
}

namespace UnityEngine.UI
{
    public class Button2 : Button { }
    public class Toggle2 : Toggle { }
}
