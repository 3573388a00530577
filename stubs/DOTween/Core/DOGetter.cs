// Stand-in for DG.Tweening.Core.DOGetter/DOSetter: how a tweener reads and writes its value.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
