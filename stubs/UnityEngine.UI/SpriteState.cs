// Stand-in for UnityEngine.UI.SpriteState: the sprites a Selectable swaps between.
namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }
}
