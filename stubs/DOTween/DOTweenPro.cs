// Stand-in for the DG.DOTweenPro namespace: the tree imports it but uses none of its types.
namespace DG.DOTweenPro
{
    internal static class DOTweenProNamespace { }
}
