// Stand-in for UnityEngine.Animator: plays the controller's states by name and tracks their time (nothing is animated).
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        RuntimeAnimatorController m_startedController;
        AnimationClip m_state;
        float m_startNormalizedTime;
        float m_startTime;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        // A controller not yet started begins in its first state.
        void Sync()
        {
            if (m_startedController == m_Controller) return;
            m_startedController = m_Controller;
            m_state = m_Controller != null && m_Controller.animationClips.Length > 0 ? m_Controller.animationClips[0] : null;
            m_startNormalizedTime = 0f;
            m_startTime = Time.time;
        }

        /// <summary>Switches to the named state at the given point; a name the controller lacks leaves the state as it is.</summary>
        public void Play(string _stateName, int _layer, float _normalizedTime)
        {
            Sync();
            AnimationClip clip = m_Controller == null ? null : System.Array.Find(m_Controller.animationClips, c => c != null && c.name == _stateName);
            if (clip == null)
            {
                Debug.LogWarning($"Animator.Play: state '{_stateName}' could not be found");
                return;
            }
            m_state = clip;
            m_startNormalizedTime = _normalizedTime;
            m_startTime = Time.time;
            m_firedUntil = _normalizedTime * clip.length - 0.0001f;
        }

        /// <summary>Blends are not drawn here, so the new state starts at once from its beginning.</summary>
        public void CrossFade(string _stateName, float _normalizedTransitionDuration) => Play(_stateName, 0, 0f);

        float m_firedUntil = -1f;

        /// <summary>Fires the events of the playing clip whose time has come since the last frame (the clip does not loop here).</summary>
        void Update()
        {
            Sync();
            if (m_state == null) return;
            float seconds = m_startNormalizedTime * m_state.length + (Time.time - m_startTime) * speed;
            foreach (var e in m_state.events)
            {
                if (e.time <= m_firedUntil || e.time > seconds) continue;
                foreach (var script in GetComponents<MonoBehaviour>())
                {
                    var method = script.GetType().GetMethod(e.functionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    if (method == null) continue;
                    method.Invoke(script, method.GetParameters().Length == 0 ? null : new object[] { e.stringParameter });
                }
            }
            m_firedUntil = seconds;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layerIndex)
        {
            Sync();
            if (m_state == null) return default;
            return new AnimatorStateInfo
            {
                m_name = m_state.name,
                m_normalizedTime = m_startNormalizedTime + (Time.time - m_startTime) * speed / Mathf.Max(m_state.length, 0.0001f),
            };
        }
    }
}
