// Stand-in for DG.Tweening.Sequence: tweens and callbacks placed on one timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> m_Items = new List<Item>();
        private float m_Duration;
        private float m_LastStart;
        private float m_Position;

        internal Sequence() { easeType = Ease.Linear; }

        internal override float duration => m_Duration;

        // The tween leaves the update list: from now on the sequence moves it.
        internal void Insert(float _at, Tween _tween)
        {
            // DOTween's public Insert returns the sequence and refuses a killed or already
            // sequenced tween, whereas this internal one returns nothing and takes any tween.
            DOTween.Remove(_tween);
            _tween.sequenceParent = this;
            m_Items.Add(new Item { at = _at, tween = _tween });
            m_LastStart = _at;
            m_Duration = Math.Max(m_Duration, _at + _tween.fullDuration);
        }

        internal float lastStart => m_LastStart;

        internal void AddInterval(float _interval) { m_Duration += _interval; }

        protected override void Apply(float easedRatio)
        {
            float position = easedRatio * m_Duration;
            // Going back (a new loop) lets the callbacks ahead fire again.
            bool back = position < m_Position;
            m_Position = position;
            foreach (var item in m_Items.ToArray())
            {
                if (item.tween != null) item.tween.Goto(position - item.at);
                else if (back && item.at > position) item.fired = false;
                else if (!item.fired && position >= item.at)
                {
                    item.fired = true;
                    item.callback?.Invoke();
                }
            }
        }

        internal override void Kill(bool _complete)
        {
            if (!active) return;
            base.Kill(_complete);
            foreach (var item in m_Items) item.tween?.Kill(false);
        }
    }
}
