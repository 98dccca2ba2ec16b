// Stands in for Unity's coroutine scheduler and its yield instructions (YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation, Coroutine).
// Working replacement on the Engine's frame clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the engine's yield instructions.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once this many seconds of scaled game time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>Resumes the coroutine at the end of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield that waits while keepWaiting is true (checked once per frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    /// <summary>An operation that finishes later (scene load, asset request); a coroutine waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's AsyncOperation also has allowSceneActivation, priority and a completed event,
        /// and its progress rises while loading. Here only isDone and progress exist: a scene
        /// operation stays at progress 0 until the engine runs the load at the end of a frame, then
        /// both jump at once to done and 1.
        /// </summary>
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal double _waitUntil;
        internal int _resumeFrame;
        internal bool _done;
    }

    /// <summary>Not Unity API: the coroutine scheduler.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Engine.ReportError("Coroutine couldn't be started: the routine is null.");
                return null;
            }
            if (owner._destroyed || !owner._gameObject.IsLive || !owner._gameObject.activeInHierarchy)
            {
                Engine.ReportError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            co._stack.Push(routine);
            _running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._owner == (object)owner && match(co))
                {
                    co._done = true;
                    _running.Remove(co);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in _running)
            {
                co._done = true;
            }
            _running.Clear();
        }

        /// <summary>Resumes every coroutine whose wait is over: the normal pass after Update, or the end-of-frame pass.</summary>
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (!co._done && (co._wait is WaitForEndOfFrame) == endOfFrame && Ready(co))
                {
                    Step(co);
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (Engine._frameCount < co._resumeFrame && !(co._wait is WaitForEndOfFrame))
            {
                return false;
            }
            switch (co._wait)
            {
                case WaitForSeconds _:
                    return Engine._time + 1e-6 >= co._waitUntil;
                case CustomYieldInstruction custom:
                    return !(bool)(Engine.Guard(() => custom.keepWaiting) ?? false);
                case Coroutine other:
                    return other._done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co._done)
            {
                IEnumerator top = co._stack.Peek();
                bool moved = false;
                bool failed = true;
                Engine.Guard(() =>
                {
                    moved = top.MoveNext();
                    failed = false;
                    return null;
                });
                if (failed)
                {
                    Finish(co);
                }
                if (co._done)
                {
                    return;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._wait = y;
                co._resumeFrame = Engine._frameCount + 1;
                if (y is WaitForSeconds wait)
                {
                    co._waitUntil = Engine._time + wait._seconds;
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co._done = true;
            _running.Remove(co);
        }
    }
}
