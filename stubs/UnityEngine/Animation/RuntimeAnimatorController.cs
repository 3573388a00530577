// Stand-in for UnityEngine.RuntimeAnimatorController: the states an Animator can play, one clip each, named as the clip.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public AnimationClip[] animationClips => m_AnimationClips;
    }
}
