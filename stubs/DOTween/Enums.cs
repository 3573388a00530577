// Stand-in for the DG.Tweening option enums and the TweenCallback delegate.
namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }

    public enum UpdateType { Normal, Late, Fixed, Manual }

    public enum ShakeRandomnessMode { Full }

    public delegate void TweenCallback();
}
