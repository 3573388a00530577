// Stand-in for DOTween's UI module: tweens of CanvasGroup, Graphic, Image and RectTransform values.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        private static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerp);
        }

        // Also fades Image, Text and TextMeshPro texts, which are Graphics.
        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.To(target, () => target.color.a, a =>
            {
                Color color = target.color;
                color.a = a;
                target.color = color;
            }, endValue, duration, Lerp);
        }

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(target, () => target.fillAmount, a => target.fillAmount = a, endValue, duration, Lerp);
        }

        /// <summary>
        /// DOTween's DOAnchorPosY also takes a snapping flag and tweens the whole anchored position
        /// as a Vector2, whereas this one tweens only the y as a float.
        /// </summary>
        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(target, () => target.anchoredPosition.y, a => target.anchoredPosition = new Vector2(target.anchoredPosition.x, a), endValue, duration, Lerp);
        }
    }
}
