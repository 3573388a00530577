// Stand-in for DG.Tweening.ShortcutExtensions: tweens of a Transform and killing by target.
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(target, () => target.position, a => target.position = a, endValue, duration, Lerp);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(target, () => target.localScale, a => target.localScale = a, endValue, duration, Lerp);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            // randomness and randomnessMode are not passed on here, while DOTween uses them to
            // vary the direction of each shake.
            return DOTween.Shake(target, () => target.localPosition, a => target.localPosition = a, duration, strength, vibrato, snapping, fadeOut);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        public static int DOKill(this GameObject target, bool complete = false) { return DOTween.Kill(target, complete); }
    }
}
