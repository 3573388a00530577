// Stand-in for TMPro.TextMeshPro: a TextMeshPro text placed in the world.
namespace TMPro
{
    public class TextMeshPro : TMP_Text { }
}
