// Stands in for DOTween's hidden updater. Working replacement: steps every live tween once per engine frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Holds the live tweens and moves them on at each Engine.FrameTick by Time.deltaTime.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.FrameTick += Tick;
        }

        internal static void Add(Tween tween)
        {
            _tweens.Add(tween);
        }

        /// <summary>Removes every tween; with complete, finite ones first jump to their end and call back.</summary>
        internal static int KillAll(bool complete)
        {
            var killed = new List<Tween>(_tweens);
            _tweens.Clear();
            if (complete)
            {
                foreach (Tween tween in killed)
                {
                    if (tween.loops >= 0)
                    {
                        tween.Complete();
                    }
                }
            }
            return killed.Count;
        }

        private static void Tick()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!_tweens.Contains(tween))
                {
                    continue;
                }
                // An exception in a tween or its callback is reported like any engine callback and ends that tween.
                bool alive = Engine.Guard(() => tween.Step(deltaTime)) is bool stepped && stepped;
                if (!alive)
                {
                    _tweens.Remove(tween);
                }
            }
        }
    }
}
