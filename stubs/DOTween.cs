// Stand-in for the DOTween tween engine (DG.Tweening): a small working tween engine with the members
// that the project's scripts call. A hidden behaviour kept over scene loads ticks it once a frame, in
// the engine's simulated time.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only six of the library's many eases exist in this stub.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, OutQuart, OutBack }

    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal bool active = true;
        internal Ease ease = Ease.OutQuad;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        private bool begun;

        public float Duration() { return duration; }

        public void Kill()
        {
            if (active)
            {
                active = false;
                DOTween.Run(onKill);
            }
        }

        /// <summary>Moves the tween to time; the last update sets exactly the end value.</summary>
        internal virtual void Goto(float time)
        {
            elapsed = Math.Min(time, duration);
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            apply?.Invoke(elapsed >= duration ? 1f : Evaluate(elapsed / duration));
            DOTween.Run(onUpdate);
            if (elapsed >= duration && active)
            {
                DOTween.Run(onComplete);
                Kill();
            }
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case Ease.OutQuart: return 1 - (1 - t) * (1 - t) * (1 - t) * (1 - t);
                case Ease.OutBack: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
                default: return t;
            }
        }

        internal static float Lerp(float from, float to, float e) { return e == 1f ? to : from + (to - from) * e; }

        internal static Vector3 Lerp(Vector3 from, Vector3 to, float e) { return e == 1f ? to : from + (to - from) * e; }
    }

    /// <summary>Runs its inserted tweens on its own time line and calls its callbacks on the way.</summary>
    public class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> inserted = new List<KeyValuePair<float, Tween>>();
        private readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.tweens.Remove(t);
            inserted.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }

        /// <summary>Called when the sequence reaches its length so far.</summary>
        public Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add(new KeyValuePair<float, TweenCallback>(duration, callback));
            return this;
        }

        internal override void Goto(float time)
        {
            var to = Math.Min(time, duration);
            foreach (var pair in inserted.ToList())
            {
                if (to >= pair.Key && pair.Value.active && active)
                {
                    pair.Value.Goto(to - pair.Key);
                }
            }
            foreach (var pair in callbacks.Where(c => c.Key <= to).ToList())
            {
                callbacks.Remove(pair);
                if (active) DOTween.Run(pair.Value);
            }
            if (active) base.Goto(time);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent driver;

        public static Tween To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return Add(new Tween { duration = duration, begin = () => start = getter(), apply = e => setter(Tween.Lerp(start, endValue, e)) });
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence { ease = Ease.Linear });
        }

        /// <summary>Kills every tween, calling their OnKill.</summary>
        public static int KillAll()
        {
            var all = tweens.ToList();
            tweens.Clear();
            all.ForEach(t => t.Kill());
            return all.Count;
        }

        /// <summary>Drops every tween without calling anything.</summary>
        public static void Clear()
        {
            tweens.ForEach(t => t.active = false);
            tweens.Clear();
        }

        public static int TotalPlayingTweens()
        {
            return tweens.Count(t => t.active);
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (driver == null)
            {
                var gameObject = new GameObject("[DOTween]");
                driver = gameObject.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Tick(float deltaTime)
        {
            foreach (var tween in tweens.ToList())
            {
                if (tween.active)
                {
                    tween.Goto(tween.elapsed + deltaTime);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        /// <summary>An exception from a callback is logged and the other tweens go on.</summary>
        internal static void Run(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.ToString());
            }
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            return DOTween.Add(new Tween { duration = delay, onComplete = callback });
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return DOTween.Add(new Tween { duration = duration, begin = () => start = target.position, apply = e => target.position = Tween.Lerp(start, endValue, e) });
        }

        public static Tween DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0;
            return DOTween.Add(new Tween
            {
                duration = duration,
                begin = () => start = target.localPosition.x,
                apply = e =>
                {
                    var x = Tween.Lerp(start, endValue, e);
                    target.localPosition = new Vector3(snapping ? (float)Math.Round(x) : x, target.localPosition.y, target.localPosition.z);
                }
            });
        }

        /// <summary>Shakes with a fading strength, then puts the camera back where it was.</summary>
        public static Tween DOShakePosition(this Camera target, float duration, Vector3 strength, int vibrato, float randomness)
        {
            // In this stub the vibrato and randomness arguments are never read: each update jumps
            // to a new uniform random offset within strength, shrinking linearly. The library
            // instead uses vibrato for how often the camera shakes and randomness as an angle
            // range.
            var start = Vector3.zero;
            var shaken = target.transform;
            return DOTween.Add(new Tween
            {
                duration = duration,
                ease = Ease.Linear,
                begin = () => start = shaken.position,
                apply = e => shaken.position = e == 1f ? start : start + Vector3.Scale(strength, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1 - e)
            });
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }
}
