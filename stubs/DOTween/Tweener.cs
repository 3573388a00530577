// Stand-in for DG.Tweening.Tweener: a tween that moves one value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween { }
}
