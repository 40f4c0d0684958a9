// Stand-in for DG.Tweening (DOTween): the DO... extension methods the project calls, with delay,
// loops, relative and From tweens, unscaled updates and completion callbacks. Eases run linearly.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, InOutQuart, InOutElastic, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum UpdateType { Late }
    public enum AxisConstraint { None = 0, Y = 4 }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal bool independent, relative, started, killed;
        internal TweenCallback onComplete;

        internal abstract void Begin();
        internal abstract void Apply(float t);
        internal abstract void JumpToEndFrom();

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal void Update(float dt, float unscaledDt)
        {
            if (killed) return;
            if (TargetGone) { killed = true; return; }
            float step = independent ? unscaledDt : dt;
            if (!started)
            {
                delay -= step;
                if (delay > 0) return;
                step = -delay;
                started = true;
                Begin();
            }
            elapsed += step;
            while (duration <= 0 || elapsed >= duration)
            {
                bool backward = loopType == LoopType.Yoyo && loopsDone % 2 == 1;
                Apply(backward ? 0 : 1);
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops)
                {
                    killed = true;
                    onComplete?.Invoke();
                    return;
                }
                if (duration <= 0) return;
                elapsed -= duration;
            }
            float t = elapsed / duration;
            Apply(loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1 - t : t);
        }
    }

    public sealed class Tweener<T> : Tween
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        T start, end;
        bool from;
        T fromValue;

        internal Tweener(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.end = end; this.duration = duration; this.lerp = lerp; this.add = add;
            DOTween.tweens.Add(this);
        }

        /// <summary>The start value is read when the tween starts, after its delay.</summary>
        internal override void Begin()
        {
            if (from) { start = fromValue; return; }
            start = getter();
            if (relative) end = add(start, end);
        }

        internal override void Apply(float t) => setter(lerp(start, end, t));

        /// <summary>Jumps to the given value at once and tweens back to the current one.</summary>
        internal override void JumpToEndFrom()
        {
            var current = getter();
            fromValue = relative ? add(current, end) : end;
            end = current;
            from = true;
            setter(fromValue);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static void Update()
        {
            foreach (var t in tweens.ToArray()) t.Update(Time.deltaTime, Time.unscaledDeltaTime);
            tweens.RemoveAll(t => t.killed);
        }

        internal static void Clear() => tweens.Clear();

        internal static int Kill(object target)
        {
            int n = 0;
            foreach (var t in tweens) if (!t.killed && ReferenceEquals(t.target, target)) { t.killed = true; n++; }
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        /// <summary>
        /// The ease is ignored here, so every tween runs linearly; DOTween shapes the tween's
        /// progress with the chosen ease.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween => t;
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T From<T>(this T t) where T : Tween { t.JumpToEndFrom(); return t; }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener<float>(null, () => 0, _ => { }, 0, 0, (a, b, x) => 0, (a, b) => 0) { delay = delay, independent = ignoreTimeScale };
            t.onComplete = callback;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Vector3 LerpV(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
        static Vector3 AddV(Vector3 a, Vector3 b) => a + b;
        static float LerpF(float a, float b, float t) => a + (b - a) * t;
        static float AddF(float a, float b) => a + b;

        static Tweener<Vector3> V(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d) => new Tweener<Vector3>(target, get, set, end, d, LerpV, AddV);
        static Tweener<float> F(object target, Func<float> get, Action<float> set, float end, float d) => new Tweener<float>(target, get, set, end, d, LerpF, AddF);

        /// <summary>
        /// snapping is ignored in these move shortcuts; DOTween rounds the values to whole numbers
        /// when it is true.
        /// </summary>
        public static Tweener<Vector3> DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => V(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener<float> DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) => F(t, () => t.position.x, v => t.position = new Vector3(v, t.position.y, t.position.z), endValue, duration);
        public static Tweener<float> DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => F(t, () => t.position.y, v => t.position = new Vector3(t.position.x, v, t.position.z), endValue, duration);
        public static Tweener<Vector3> DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => V(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
        public static Tweener<float> DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) => F(t, () => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z), endValue, duration);
        public static Tweener<float> DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) => F(t, () => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z), endValue, duration);
        /// <summary>
        /// The start is read from the x scale alone, and each step sets all three axes to one
        /// value, so a non-uniform scale snaps to uniform when the tween starts; DOTween tweens the
        /// whole scale vector from its current value.
        /// </summary>
        public static Tweener<float> DOScale(this Transform t, float endValue, float duration) => F(t, () => t.localScale.x, v => t.localScale = Vector3.one * v, endValue, duration);

        public static Tweener<Quaternion> DOLocalRotate(this Transform t, Vector3 endValue, float duration)
            => new Tweener<Quaternion>(t, () => t.localRotation, v => t.localRotation = v, Quaternion.Euler(endValue), duration, Quaternion.Slerp, (a, b) => a * b);

        public static Tweener<Quaternion> DORotateQuaternion(this Transform t, Quaternion endValue, float duration)
            => new Tweener<Quaternion>(t, () => t.rotation, v => t.rotation = v, endValue, duration, Quaternion.Slerp, (a, b) => a * b);

        public static Tweener<Quaternion> DOLookAt(this Transform t, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None)
        {
            var dir = towards - t.position;
            if (axisConstraint == AxisConstraint.Y) dir.y = 0;
            return t.DORotateQuaternion(Quaternion.LookRotation(dir), duration);
        }

        public static Tweener<float> DOFade(this CanvasGroup g, float endValue, float duration) => F(g, () => g.alpha, v => g.alpha = v, endValue, duration);

        public static Tweener<float> DOFade(this TMP_Text text, float endValue, float duration)
            => F(text, () => text.color.a, v => text.color = new Color(text.color.r, text.color.g, text.color.b, v), endValue, duration);

        public static Tweener<Color> DOColor(this Material m, Color endValue, string property, float duration)
            => new Tweener<Color>(m, () => m.GetColor(property), v => m.SetColor(property, v), endValue, duration, Color.LerpUnclamped,
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));

        public static Tweener<float> DOFloat(this Material m, float endValue, string property, float duration) => F(m, () => m.GetFloat(property), v => m.SetFloat(property, v), endValue, duration);

        /// <summary>Kills the target's tweens without completing them.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target);
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween without completing it; a tween never made is ignored.</summary>
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.killed = true; }
    }
}
