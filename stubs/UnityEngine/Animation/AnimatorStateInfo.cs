// Stand-in for UnityEngine.AnimatorStateInfo: which state an Animator layer is in and how far through it.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_name;
        internal float m_normalizedTime;

        public bool IsName(string _name) => m_name != null && m_name == _name;

        /// <summary>Passes through the state so far: 1 at the end of the first pass.</summary>
        public float normalizedTime => m_normalizedTime;
    }
}
