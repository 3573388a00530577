// Stand-in for DG.Tweening.DOTween: creates tweens, keeps the running ones and advances them.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static DOTweenComponent s_Component;

        // Tweens play from the next frame on, moved by a component made on first use.
        internal static T Add<T>(T _tween) where T : Tween
        {
            if (s_Component == null)
            {
                // A destroyed component means the engine was started anew; its tweens go with it.
                s_Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Component = go.AddComponent<DOTweenComponent>();
            }
            s_Tweens.Add(_tween);
            return _tween;
        }

        internal static void Remove(Tween _tween) { s_Tweens.Remove(_tween); }

        internal static TweenerCore<T> To<T>(object _target, DOGetter<T> _getter, DOSetter<T> _setter, T _endValue, float _duration, Func<T, T, float, T> _evaluate)
        {
            var tween = Add(new TweenerCore<T>(_getter, _setter, _endValue, _duration, _evaluate));
            tween.target = _target;
            return tween;
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return To(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static TweenerCore<Vector3> Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool ignoreZAxis = true, bool fadeOut = true)
        {
            return Shake(null, getter, setter, duration, new Vector3(strength, strength, ignoreZAxis ? 0 : strength), vibrato, false, fadeOut);
        }

        // The value moves through vibrato random offsets a second within strength, starting and
        // ending at the start value; fadeOut shrinks the offsets towards the end.
        internal static TweenerCore<Vector3> Shake(object _target, DOGetter<Vector3> _getter, DOSetter<Vector3> _setter, float _duration, Vector3 _strength, int _vibrato, bool _snapping, bool _fadeOut)
        {
            int count = Math.Max(2, (int)(_vibrato * _duration));
            var points = new Vector3[count + 1];
            for (int i = 1; i < count; i++)
            {
                points[i] = new Vector3(UnityEngine.Random.Range(-1f, 1f) * _strength.x, UnityEngine.Random.Range(-1f, 1f) * _strength.y, UnityEngine.Random.Range(-1f, 1f) * _strength.z);
            }
            return To(_target, _getter, _setter, Vector3.zero, _duration, (start, _, t) =>
            {
                float p = t * count;
                int i = Math.Min((int)p, count - 1);
                Vector3 offset = (points[i] + (points[i + 1] - points[i]) * (p - i)) * (_fadeOut ? 1 - t : 1);
                Vector3 value = start + offset;
                return _snapping ? new Vector3(MathF.Round(value.x), MathF.Round(value.y), MathF.Round(value.z)) : value;
            });
        }

        public static Sequence Sequence() { return Add(new DG.Tweening.Sequence()); }

        // Kills the tweens whose target is targetOrId; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            var tweens = s_Tweens.Where(a => Equals(a.target, targetOrId)).ToList();
            foreach (var tween in tweens) tween.Kill(complete);
            return tweens.Count;
        }

        // Advances the tweens set to UpdateType.Manual.
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime) { Update(true, deltaTime, unscaledDeltaTime); }

        internal static void Update(bool _manual, float _deltaTime, float _unscaledDeltaTime)
        {
            foreach (var tween in s_Tweens.ToArray())
            {
                if (tween.active && tween.isPlaying && (tween.updateType == UpdateType.Manual) == _manual)
                {
                    tween.Step(tween.isIndependentUpdate ? _unscaledDeltaTime : _deltaTime);
                }
            }
        }
    }
}
