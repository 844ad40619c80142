// Stand-in for the Unity engine (UnityEngine.MonoBehaviour, Coroutine, yield instructions, AsyncOperation): messages found by name, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started, m_OnEnableCalled;
        [NonSerialized] MessageTable m_Messages;
        internal MessageTable Messages => m_Messages ??= MessageTable.For(GetType());

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = MessageTable.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            IEnumerator e;
            try { e = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception ex) { Debug.LogException(ex); return null; }
            return EngineLoop.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.m_Root == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.m_MethodName == methodName);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
    }

    internal sealed class MessageTable
    {
        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnGUI;
        static readonly Dictionary<Type, MessageTable> s_Cache = new Dictionary<Type, MessageTable>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static MessageTable For(Type t)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(t, out var mt)) return mt;
                mt = new MessageTable
                {
                    Awake = FindMethod(t, "Awake", 0), OnEnable = FindMethod(t, "OnEnable", 0), Start = FindMethod(t, "Start", 0),
                    Update = FindMethod(t, "Update", 0), LateUpdate = FindMethod(t, "LateUpdate", 0), FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                    OnDisable = FindMethod(t, "OnDisable", 0), OnDestroy = FindMethod(t, "OnDestroy", 0),
                    OnApplicationQuit = FindMethod(t, "OnApplicationQuit", 0), OnGUI = FindMethod(t, "OnGUI", 0)
                };
                s_Cache[t] = mt;
                return mt;
            }
        }

        // paramCount: 0 or 1 exactly; -1 = prefer none, accept one
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            if (name == null) return null;
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((t, name, paramCount), out var cached)) return cached;
                MethodInfo found = null;
                for (var ty = t; ty != null && ty != typeof(MonoBehaviour) && ty != typeof(object) && found == null; ty = ty.BaseType)
                {
                    foreach (var m in ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (paramCount == -1 ? n <= 1 : n == paramCount)
                        {
                            if (found == null || n < found.GetParameters().Length) found = m;
                        }
                    }
                }
                s_Methods[(t, name, paramCount)] = found;
                return found;
            }
        }

        internal static void Call(MonoBehaviour target, MethodInfo m)
        {
            if (m == null) return;
            object r;
            try { r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception ex) { Debug.LogException(ex, target); return; }
            if (r is IEnumerator e && !Object.IsNull(target)) target.StartCoroutine(e);
        }

        internal static void CallByName(object target, string name)
        {
            for (var ty = target.GetType(); ty != null && ty != typeof(object); ty = ty.BaseType)
            {
                var m = ty.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception ex) { Debug.LogException(ex); }
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_ResumeFrame;
        internal float m_ResumeTime = float.NegativeInfinity;
        internal bool m_EndOfFrame;
        internal Coroutine m_WaitCoroutine;
        internal AsyncOperation m_WaitOperation;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This base operation reports done at once, and only subclasses that override this check
        /// wait; in Unity, isDone follows the real progress of the load or request.
        /// </summary>
        internal virtual bool IsDoneNow => true;
        public bool isDone => IsDoneNow;
        internal AsyncOperation() { EngineLoop.s_AsyncOps.Add(this); }
    }
}
