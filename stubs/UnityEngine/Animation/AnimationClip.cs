// Stand-in for UnityEngine.AnimationClip: a named animation of a given length (its keyframes are not played here).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;

        /// <summary>In seconds.</summary>
        public float length => m_Length;
    }
}
