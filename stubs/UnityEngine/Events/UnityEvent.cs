// Stands in for UnityEngine.Events (UnityAction, UnityEvent and its generic forms).
// Working replacement: listeners added at run time are called in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments.</summary>
    public delegate void UnityAction();

    /// <summary>A callback with one argument.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Common base of the events: holds the listeners.</summary>
    public abstract class UnityEventBase
    {
        private readonly List<System.Delegate> _listeners = new List<System.Delegate>();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        protected void Add(System.Delegate listener)
        {
            _listeners.Add(listener);
        }

        /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
        protected System.Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }
    }

    /// <summary>An event without arguments (Button.onClick).</summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void Invoke()
        {
            foreach (System.Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    /// <summary>An event with one argument (Toggle.onValueChanged).</summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (System.Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
