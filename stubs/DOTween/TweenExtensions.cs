// Stand-in for DG.Tweening.TweenExtensions: controlling and querying a tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { t.Kill(complete); }
        public static T Play<T>(this T t) where T : Tween { t.isPlaying = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.isPlaying = false; return t; }

        // Waits in a coroutine until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new WaitWhile(() => t.active && !t.isComplete); }
    }
}
