using System;
using DG.Tweening;
using UnityEngine;

namespace GameModules.DtAnim
{
    /// <summary>
    /// One tween of a preset, played on a target object relative to the pose it has when the tween
    /// starts. The tweens of a target use the target object as their DOTween id.
    /// </summary>
    [Serializable]
    public class DtAnimBehavior
    {
        public enum AnimType
        {
            Scale,
            Move,
            Rotate,
            Fade,
        }

        public AnimType type;

        /// <summary>
        /// Scale multiplies the start local scale, Move and Rotate add to the start local position
        /// and euler angles, Fade sets the CanvasGroup alpha from x. With to at rest (scale one,
        /// offset zero) the target ends where it started.
        /// </summary>
        public Vector3 from = Vector3.one;
        public Vector3 to = Vector3.one;
        public float duration = 0.3f;
        public float delay;
        public Ease ease = Ease.OutQuad;

        /// <summary>
        /// -1 loops forever.
        /// </summary>
        public int loops = 1;

        /// <summary>
        /// Plays every behaviour of the preset on the target, after finishing what still runs on it.
        /// </summary>
        public static void Play(GameObject _target, DtAnimPreset _preset)
        {
            Kill(_target);
            foreach (var behavior in _preset.behaviors)
            {
                behavior.DOPlay(_target, null);
            }
        }

        /// <summary>
        /// Completes and kills every tween on the target, so a pooled object goes back at its end
        /// pose and not half way.
        /// </summary>
        public static void Kill(GameObject _target)
        {
            DOTween.Kill(_target, true);
        }

        public Tween DOPlay(GameObject _target, Action _onComplete)
        {
            Transform transform = _target.transform;
            Vector3 startPos = transform.localPosition;
            Vector3 startScale = transform.localScale;
            Quaternion startRot = transform.localRotation;
            CanvasGroup canvasGroup = _target.GetComponent<CanvasGroup>();
            float progress = 0;

            void Apply(float _t)
            {
                progress = _t;
                Vector3 value = Vector3.LerpUnclamped(from, to, _t);
                switch (type)
                {
                    case AnimType.Scale:
                        transform.localScale = Vector3.Scale(startScale, value);
                        break;
                    case AnimType.Move:
                        transform.localPosition = startPos + value;
                        break;
                    case AnimType.Rotate:
                        transform.localRotation = startRot * Quaternion.Euler(value);
                        break;
                    case AnimType.Fade:
                        if (canvasGroup != null)
                            canvasGroup.alpha = value.x;
                        break;
                }
            }

            // The start value shows at once, also while a delay runs.
            Apply(0);
            return DOTween.To(() => progress, Apply, 1f, duration)
                .SetEase(ease)
                .SetDelay(delay)
                .SetLoops(loops)
                .SetTarget(_target)
                .OnComplete(() => _onComplete?.Invoke());
        }
    }
}
