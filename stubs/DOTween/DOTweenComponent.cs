// Stand-in for DOTween's updater component: advances the running tweens every frame.
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update() { DOTween.Update(false, Time.deltaTime, Time.unscaledDeltaTime); }
    }
}
