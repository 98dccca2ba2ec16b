// Stands in for DOTween's Tween, Tweener, TweenCallback, Ease and LoopType (DG.Tweening).
// Working replacement: a tween moves one value of its target over its duration on the engine's frame clock.
using System;

namespace DG.Tweening
{
    /// <summary>Callback run by a tween, for example when it completes.</summary>
    public delegate void TweenCallback();

    /// <summary>How a tween's progress is shaped over its duration.</summary>
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad
    }

    /// <summary>How a looping tween starts each new cycle.</summary>
    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>A running animation: delay, duration, loops, ease and a completion callback.</summary>
    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        internal abstract bool Step(float deltaTime);
        internal abstract void Complete();
    }

    /// <summary>A tween that drives one value of a target from its value at start to an end value.</summary>
    public class Tweener : Tween
    {
        private readonly UnityEngine.Object _target;
        private readonly float _duration;
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;
        private float _elapsed;

        /// <param name="begin">Called when the delay is over: reads the start value and returns the setter for a progress 0..1.</param>
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
            TweenManager.Add(this);
        }

        /// <summary>Moves the tween on; false once it has finished or its target is gone.</summary>
        internal override bool Step(float deltaTime)
        {
            if (_target == null)
            {
                return false;
            }
            _elapsed += deltaTime;
            if (_elapsed < delay)
            {
                return true;
            }
            if (_apply == null)
            {
                _apply = _begin();
            }
            float played = _elapsed - delay;
            if (loops >= 0 && played >= _duration * Math.Max(loops, 1))
            {
                Complete();
                return false;
            }
            int cycle = (int)(played / _duration);
            float t = (played - cycle * _duration) / _duration;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1)
            {
                t = 1f - t;
            }
            _apply(Shape(t));
            return true;
        }

        /// <summary>Sets the end value and runs the completion callback.</summary>
        internal override void Complete()
        {
            if (_target == null)
            {
                return;
            }
            if (_apply == null)
            {
                _apply = _begin();
            }
            bool backAtStart = loopType == LoopType.Yoyo && Math.Max(loops, 1) % 2 == 0;
            _apply(backAtStart ? 0f : 1f);
            onComplete?.Invoke();
        }

        private float Shape(float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }
}
