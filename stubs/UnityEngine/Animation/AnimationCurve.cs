// Stand-in for UnityEngine.AnimationCurve / Keyframe: a curve through keys, evaluated with Hermite interpolation.
namespace UnityEngine
{
    [System.Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys = new Keyframe[0];

        /// <summary>A straight line from (start time, start value) to (end time, end value).</summary>
        public static AnimationCurve Linear(float _timeStart, float _valueStart, float _timeEnd, float _valueEnd)
        {
            float slope = _timeEnd == _timeStart ? 0f : (_valueEnd - _valueStart) / (_timeEnd - _timeStart);
            return new AnimationCurve { m_Keys = new[] { new Keyframe(_timeStart, _valueStart, 0f, slope), new Keyframe(_timeEnd, _valueEnd, slope, 0f) } };
        }

        /// <summary>The value at _time; before the first and after the last key the end values hold.</summary>
        public float Evaluate(float _time)
        {
            if (m_Keys == null || m_Keys.Length == 0) return 0f;
            if (_time <= m_Keys[0].time) return m_Keys[0].value;
            if (_time >= m_Keys[m_Keys.Length - 1].time) return m_Keys[m_Keys.Length - 1].value;
            int i = 1;
            while (m_Keys[i].time < _time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            // An infinite tangent makes a step.
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (_time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [System.Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float _time, float _value, float _inTangent, float _outTangent)
        {
            time = _time;
            value = _value;
            inTangent = _inTangent;
            outTangent = _outTangent;
        }
    }
}
