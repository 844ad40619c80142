// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent with persistent (inspector) and runtime listeners; a throwing listener is logged and the others still run, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();
        // inspector listeners: serialized target + public method name, optionally an object argument (copied and remapped by Instantiate)
        [Serializable] internal class PersistentCall { public Object m_Target; public string m_MethodName; public Object m_Argument; }
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();
        List<PersistentCall> Persistent => m_PersistentCalls ??= new List<PersistentCall>();
        internal void AddPersistent(Object target, string method, Object argument = null) => Persistent.Add(new PersistentCall { m_Target = target, m_MethodName = method, m_Argument = argument });
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        public void RemoveAllListeners() => Listeners.Clear();
        // persistent calls first (with their object argument if set, else a method taking the event's arguments, else one without), then the runtime listeners
        internal void Raise(Action<Delegate> call, params object[] args)
        {
            foreach (var p in Persistent.ToArray())
            {
                if (Object.IsNull(p.m_Target)) continue;
                try
                {
                    var t = p.m_Target.GetType();
                    var a = Object.IsNull(p.m_Argument) ? args : new object[] { p.m_Argument };
                    var m = t.GetMethod(p.m_MethodName, Array.ConvertAll(a, x => x?.GetType() ?? typeof(object)))
                        ?? t.GetMethod(p.m_MethodName, Type.EmptyTypes) ?? throw new MissingMethodException(t.Name, p.m_MethodName);
                    m.Invoke(p.m_Target, m.GetParameters().Length == 0 ? null : a);
                }
                catch (Exception ex) { Debug.LogException(ex is TargetInvocationException ti ? ti.InnerException : ex); }
            }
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
        public void Invoke() => Raise(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => Raise(d => ((UnityAction<T0>)d)(arg0), arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1) => Raise(d => ((UnityAction<T0, T1>)d)(arg0, arg1), arg0, arg1);
    }
}
