// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with runtime listeners; a throwing listener is logged and the others still run, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();
        List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        internal void Remove(Delegate d) { int i = Listeners.LastIndexOf(d); if (i >= 0) Listeners.RemoveAt(i); }
        public void RemoveAllListeners() => Listeners.Clear();
        public int GetPersistentEventCount() => 0;
        internal void Raise(Action<Delegate> call)
        {
            foreach (var d in Listeners.ToArray())
            {
                try { call(d); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Raise(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Raise(d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Raise(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
