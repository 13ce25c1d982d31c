// Working replacement for DG.Tweening (DOTween), which no registry serves: tweens that move their values over the
// Unity stand-in's clock, with eases, delays, sequences, callbacks, and kill/pause/play by target.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack, OutBounce }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, playing = true, killed, completed, begun;
        internal TweenCallback onComplete;

        internal abstract void Apply(float t);
        internal virtual void Begin() { }
        /// <summary>Moves the tween on by dt; returns true once it is complete.</summary>
        internal bool Advance(float dt)
        {
            if (killed || completed) return completed;
            elapsed += dt;
            if (elapsed < delay) return false;
            if (!begun) { begun = true; Begin(); }
            float p = duration <= 0f ? 1f : Mathf.Min(1f, (elapsed - delay) / duration);
            Apply(Eval(ease, p));
            return p >= 1f && Finish();
        }
        bool Finish()
        {
            completed = true;
            try { onComplete?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }
        internal static float Eval(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InBack: return (s + 1f) * t * t * t - s * t * t;
                case Ease.OutBack: return 1f + (s + 1f) * Mathf.Pow(t - 1f, 3f) + s * Mathf.Pow(t - 1f, 2f);
                case Ease.InOutBack: { float c = s * 1.525f; return t < 0.5f ? Mathf.Pow(2f * t, 2f) * ((c + 1f) * 2f * t - c) / 2f : (Mathf.Pow(2f * t - 2f, 2f) * ((c + 1f) * (t * 2f - 2f) + c) + 2f) / 2f; }
                case Ease.OutBounce:
                    {
                        const float n = 7.5625f, d = 2.75f;
                        if (t < 1f / d) return n * t * t;
                        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                        t -= 2.625f / d; return n * t * t + 0.984375f;
                    }
            }
            return t;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Func<object> getStart;
        readonly Action<object, object, float> lerp;
        object start;
        internal Tweener(object target, float duration, Func<object> getStart, Action<object, object, float> lerp)
        { this.target = target; this.duration = duration; this.getStart = getStart; this.lerp = lerp; }
        internal override void Begin() => start = getStart();
        internal override void Apply(float t) { if (start == null) Begin(); if (target is UnityEngine.Object o && o == null) { killed = true; return; } lerp(start, target, t); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;
        internal Sequence() { ease = Ease.Linear; }
        public Sequence Append(Tween t) { Add(duration, t); return this; }
        public Sequence Join(Tween t) { Add(lastStart, t); return this; }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        void Add(float at, Tween t)
        {
            DOTween.tweens.Remove(t);
            items.Add((at, t));
            lastStart = at;
            duration = Mathf.Max(duration, at + t.delay + t.duration);
        }
        internal override void Apply(float t)
        {
            float now = t * duration;
            foreach (var (at, tw) in items)
                if (now >= at && !tw.completed && !tw.killed) tw.Advance(Mathf.Min(now - at, tw.delay + tw.duration) - tw.elapsed);
        }
    }

    /// <summary>
    /// This component is empty here, and tweens advance through Runtime.TweenStep; in DOTween, this
    /// component's own update loop drives them.
    /// </summary>
    public class DOTweenComponent : MonoBehaviour { }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;
        public static DOTweenComponent instance { get; private set; }
        /// <summary>
        /// This stub ignores all three arguments and only sets up the update hook, whereas DOTween
        /// applies recycling, safe mode and log behaviour from them.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) => Hook();
        /// <summary>
        /// This stub does nothing, whereas DOTween grows its tween pools to these capacities.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity) { }
        internal static T Add<T>(T t) where T : Tween { Hook(); tweens.Add(t); return t; }
        static void Hook()
        {
            if (instance == null) { instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>(); UnityEngine.Object.DontDestroyOnLoad(instance.gameObject); }
            if (hooked) return;
            hooked = true;
            Runtime.TweenStep += Update;
        }
        static void Update()
        {
            foreach (var t in tweens.ToList())
            {
                if (t.killed) { tweens.Remove(t); continue; }
                if (!t.playing) continue;
                if (t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime)) tweens.Remove(t);
            }
        }
        public static Sequence Sequence() => Add(new Sequence());
        // as in DOTween, a tween nested in a sequence is out of the active list: by target, only top tweens are found
        static IEnumerable<Tween> Of(object target) => tweens.Where(t => t.target == target).ToList();
        /// <summary>
        /// This stub matches only tweens whose target equals the argument, whereas DOTween also
        /// matches a tween's id.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = Of(targetOrId).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        public static int KillAll(bool complete = false) { var n = tweens.Count; foreach (var t in tweens.ToList()) t.Kill(complete); tweens.Clear(); return n; }
        public static int Pause(object targetOrId) { var l = Of(targetOrId).ToList(); foreach (var t in l) t.playing = false; return l.Count; }
        public static int Play(object targetOrId) { var l = Of(targetOrId).ToList(); foreach (var t in l) t.playing = true; return l.Count; }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(null, 0f, () => null, (s, o, p) => { }) { delay = delay, unscaled = ignoreTimeScale };
            t.onComplete = callback;
            return DOTween.Add(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && !t.killed && !t.completed;
        public static bool IsPlaying(this Tween t) => t.IsActive() && t.playing;
        public static void Play(this Tween t) => t.playing = true;
        public static void Pause(this Tween t) => t.playing = false;
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.killed) return;
            if (complete && !t.completed) { t.Apply(1f); t.completed = true; t.onComplete?.Invoke(); }
            t.killed = true;
            DOTween.tweens.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object target, float duration, Func<object> start, Action<object, object, float> lerp) => DOTween.Add(new Tweener(target, duration, start, lerp));
        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
            => To(t, duration, () => t.localScale, (s, o, p) => t.localScale = Vector3.LerpUnclamped((Vector3)s, end, p));
        public static Tweener DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);
        public static Tweener DOMove(this Transform t, Vector3 end, float duration)
            => To(t, duration, () => t.position, (s, o, p) => t.position = Vector3.LerpUnclamped((Vector3)s, end, p));
        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
            => To(t, duration, () => t.localPosition, (s, o, p) => t.localPosition = Vector3.LerpUnclamped((Vector3)s, end, p));
        public static Tweener DOLocalMoveX(this Transform t, float end, float duration)
            => To(t, duration, () => t.localPosition.x, (s, o, p) => { var v = t.localPosition; v.x = Mathf.LerpUnclamped((float)s, end, p); t.localPosition = v; });
        public static Tweener DOAnchorPosY(this RectTransform t, float end, float duration)
            => To(t, duration, () => t.anchoredPosition.y, (s, o, p) => { var v = t.anchoredPosition; v.y = Mathf.LerpUnclamped((float)s, end, p); t.anchoredPosition = v; });
        public static Tweener DOColor(this SpriteRenderer r, Color end, float duration)
            => To(r, duration, () => r.color, (s, o, p) => r.color = LerpColor((Color)s, end, p));
        public static Tweener DOColor(this Graphic g, Color end, float duration)
            => To(g, duration, () => g.color, (s, o, p) => g.color = LerpColor((Color)s, end, p));
        public static Tweener DOFade(this Graphic g, float end, float duration)
            => To(g, duration, () => g.color.a, (s, o, p) => { var c = g.color; c.a = Mathf.LerpUnclamped((float)s, end, p); g.color = c; });
        static Color LerpColor(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
