// Stand-in for DG.Tweening.Tween: timing, loops, easing and callbacks shared by tweeners and sequences.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal UpdateType updateType;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;
        internal bool active = true, isPlaying = true, started, isComplete;
        internal Sequence sequenceParent;
        private float m_Time;

        // One loop, without the delay.
        internal abstract float duration { get; }

        internal float fullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        // Reads the start values; runs once, when the delay has passed.
        protected virtual void Startup() { }

        protected abstract void Apply(float easedRatio);

        // Moves to _time seconds after the tween began (delay included), applies its value and
        // raises its callbacks; OnComplete fires once on reaching the end.
        internal void Goto(float _time)
        {
            _time = Math.Min(_time, fullDuration);
            if (_time == m_Time && started) return;
            m_Time = _time;
            if (_time < delay)
            {
                // A sequence going back to its start rewinds the tweens it had started.
                if (started) Apply(EaseManager.Evaluate(easeType, 0));
                isComplete = false;
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float elapsed = _time - delay;
            int loop = 0;
            float position = duration;
            if (duration > 0)
            {
                loop = (int)(elapsed / duration);
                position = elapsed - loop * duration;
                if (loops >= 0 && loop >= loops)
                {
                    loop = loops - 1;
                    position = duration;
                }
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) position = duration - position;
            Apply(EaseManager.Evaluate(easeType, duration > 0 ? position / duration : 1));
            onUpdate?.Invoke();
            bool complete = _time >= fullDuration;
            if (complete && !isComplete)
            {
                isComplete = true;
                onComplete?.Invoke();
            }
            else if (!complete) isComplete = false;
        }

        // A tween on a destroyed object is killed, as DOTween's safe mode does.
        internal void Step(float _deltaTime)
        {
            if (target is UnityEngine.Object obj && obj == null)
            {
                Kill(false);
                return;
            }
            Goto(m_Time + _deltaTime);
            if (isComplete && autoKill) Kill(false);
        }

        internal virtual void Kill(bool _complete)
        {
            if (!active) return;
            if (_complete && loops >= 0) Goto(fullDuration);
            active = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }
    }
}
