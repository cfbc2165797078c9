// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (AddListener) and persistent
// calls (a target object and a method name, as the inspector stores them); persistent calls survive
// Instantiate with their target remapped into the copy, runtime listeners do not.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates UnityEvent: Invoke runs the persistent calls, each found by name through reflection
    /// on its live target, then a snapshot of the runtime listeners.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>What the inspector does: calls target.methodName (private methods too), with an optional fixed argument.</summary>
        public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        public void AddPersistentListener(Object target, string methodName, object argument)
            => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                object[] args = call.hasArgument ? new[] { call.argument } : dynamicArgs;
                MethodInfo m = Engine.FindMethod(call.target.GetType(), call.methodName, args.Length);
                if (m == null) m = Engine.FindMethod(call.target.GetType(), call.methodName, 0);
                if (m == null)
                {
                    Debug.LogError($"UnityEvent: no method {call.methodName} on {call.target.GetType().Name}");
                    continue;
                }
                try
                {
                    m.Invoke(call.target, m.GetParameters().Length == 0 ? Array.Empty<object>() : args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction a in listeners.ToArray()) Run(() => a());
        }

        internal static void Run(Action a)
        {
            // An exception from a listener is logged and the remaining listeners still run, while
            // in Unity it propagates out of Invoke.
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in listeners.ToArray()) UnityEvent.Run(() => a(arg0));
        }
    }
}
