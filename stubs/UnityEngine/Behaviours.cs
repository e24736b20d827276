// Stand-in for the game engine (not the engine itself): behaviours, their messages (found by
// name whatever their access) and coroutines, run by the frame loop in EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool m_awoken;
        internal bool m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (s_messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            }
            s_messages[(type, name)] = found;
            return found;
        }

        internal void SendMessageNow(string name, params object[] args)
        {
            MethodInfo method = FindMessage(GetType(), name, args.Length);
            if (method == null) return;
            try
            {
                method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        internal void DoAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            SendMessageNow("Awake");
        }

        internal void DoDestroy()
        {
            // Only OnDestroy is sent here; the engine first sends OnDisable to an enabled
            // behaviour, and this stub sends OnEnable and OnDisable to no MonoBehaviour.
            m_coroutines.Clear();
            if (m_awoken) SendMessageNow("OnDestroy");
            World.Behaviours.Remove(this);
        }

        internal bool IsLive { get { return !m_destroyed && enabled && m_awoken && gameObject.activeInHierarchy; } }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The engine refuses to start a coroutine on an inactive object and logs an error;
            // here it starts, runs to its first yield, and is dropped at the next frame's step.
            Coroutine coroutine = new Coroutine(routine);
            m_coroutines.Add(coroutine);
            coroutine.Step();
            if (coroutine.m_done) m_coroutines.Remove(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines() { m_coroutines.Clear(); }

        internal void StepCoroutines()
        {
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                m_coroutines.Clear();
                return;
            }
            foreach (Coroutine coroutine in m_coroutines.ToList())
            {
                if (!m_coroutines.Contains(coroutine)) continue;
                coroutine.Step();
                if (coroutine.m_done) m_coroutines.Remove(coroutine);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_waitingOn;
        internal bool m_done;

        internal Coroutine(IEnumerator routine) { m_stack.Push(routine); }

        // Runs the routine until its next yield that has to wait.
        internal void Step()
        {
            if (IsWaiting()) return;
            m_waitingOn = null;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is WaitForSeconds w) w.m_until = Time.time + w.m_seconds;
                if (yielded is WaitForSecondsRealtime r) r.m_until = Time.realtimeSinceStartup + r.m_seconds;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_waitingOn = yielded;
                return;
            }
            m_done = true;
        }

        private bool IsWaiting()
        {
            switch (m_waitingOn)
            {
                case WaitForSeconds w: return Time.time < w.m_until;
                case CustomYieldInstruction c: return c.keepWaiting;
                case Coroutine other: return !other.m_done;
                default: return false;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        internal float m_until;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float m_seconds;
        internal float m_until;
        public WaitForSecondsRealtime(float time) { m_seconds = time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
    }
}
