// Stand-in for DOTween (not here): tweens that advance with the engine's frame loop, their settings and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease { OutQuad, InCubic, OutCubic }

    public class Tween
    {
        internal object target;
        internal float duration, delay;
        internal Ease ease = Ease.OutQuad;
        internal bool ignoreTimeScale;
        internal volatile bool killed;
        internal TweenCallback onStart, onComplete;
        /// <summary>Reads the start values when the tween starts and gives the setter of the eased progress.</summary>
        internal Func<Action<float>> startup;
        Action<float> apply;
        float waited, elapsed;
        bool started;

        internal Tween() { }

        internal void Step(float dt)
        {
            if (!started)
            {
                waited += dt;
                if (waited < delay) return;
                dt = waited - delay;
                started = true;
                if (startup != null) apply = startup();
                onStart?.Invoke();
                if (killed) return;
            }
            elapsed += dt;
            bool done = duration <= 0f || elapsed >= duration;
            apply?.Invoke(done ? 1f : Evaluate(ease, elapsed / duration));
            if (!done || killed) return;
            killed = true;
            onComplete?.Invoke();
        }

        /// <summary>DOTween's default ease is OutQuad.</summary>
        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener() { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    /// <summary>The one list of live tweens, stepped once a frame after coroutines; tweens may be added from any thread.</summary>
    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.OnFrame += Update;
            EngineLoop.OnReset += () => { lock (tweens) tweens.Clear(); };
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            lock (tweens) tweens.Add(tween);
            return tween;
        }

        internal static int Kill(object target)
        {
            int count = 0;
            lock (tweens)
                foreach (var t in tweens)
                    if (!t.killed && ReferenceEquals(t.target, target)) { t.killed = true; count++; }
            return count;
        }

        static void Update(float deltaTime)
        {
            Tween[] all;
            lock (tweens) all = tweens.ToArray();
            foreach (var t in all)
            {
                // As in DOTween's safe mode, a tween whose target was destroyed is dropped and an error in a callback is logged.
                if (t.target is UnityEngine.Object o && o == null) t.killed = true;
                if (t.killed) continue;
                try { t.Step(t.ignoreTimeScale ? Time.unscaledDeltaTime : deltaTime); }
                catch (Exception e) { t.killed = true; Debug.LogException(e); }
            }
            lock (tweens) tweens.RemoveAll(t => t.killed);
        }
    }
}
