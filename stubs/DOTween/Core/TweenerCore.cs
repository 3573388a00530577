// Stand-in for DG.Tweening.Core.TweenerCore: moves a value from its start to its end value.
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> m_Getter;
        private readonly DOSetter<T> m_Setter;
        private readonly T m_EndValue;
        private readonly float m_Duration;
        // Gives the value at a ratio from the start and end values; shakes use their own.
        private readonly Func<T, T, float, T> m_Evaluate;
        private T m_StartValue;

        internal TweenerCore(DOGetter<T> _getter, DOSetter<T> _setter, T _endValue, float _duration, Func<T, T, float, T> _evaluate)
        {
            m_Getter = _getter;
            m_Setter = _setter;
            m_EndValue = _endValue;
            m_Duration = _duration;
            m_Evaluate = _evaluate;
        }

        internal override float duration => m_Duration;

        protected override void Startup() { m_StartValue = m_Getter(); }

        protected override void Apply(float easedRatio) { m_Setter(m_Evaluate(m_StartValue, m_EndValue, easedRatio)); }
    }
}
