// Stand-in for UnityEngine.TextAsset: a text file asset (Resources reads the file into it).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string _text) { text = _text; }

        public string text { get; }

        public override string ToString() => text;
    }
}
