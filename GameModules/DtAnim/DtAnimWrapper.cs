using UnityEngine;

namespace GameModules.DtAnim
{
    /// <summary>
    /// Plays a preset on this object (or on target) while enabled: enabling plays it, disabling
    /// kills it, Replay starts it again from the current pose.
    /// </summary>
    public class DtAnimWrapper : MonoBehaviour
    {
        public DtAnimPreset preset;
        public GameObject target;
        public bool playOnEnable = true;

        GameObject Target => target != null ? target : gameObject;

        private void OnEnable()
        {
            if (playOnEnable)
            {
                Replay();
            }
        }

        private void OnDisable()
        {
            DtAnimBehavior.Kill(Target);
        }

        public void Replay()
        {
            DtAnimBehavior.Play(Target, preset);
        }
    }
}
