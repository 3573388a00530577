// Stand-in for UnityEngine.AnimationClip: a named animation of a given length and its events (its keyframes are not played here).
namespace UnityEngine
{
    /// <summary>A call to a method of the animated object's scripts when the clip passes its time.</summary>
    [System.Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    public class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] AnimationEvent[] m_Events = new AnimationEvent[0];

        public AnimationEvent[] events => m_Events;

        /// <summary>In seconds.</summary>
        public float length => m_Length;
    }
}
