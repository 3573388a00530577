// Stand-in for SFB (UnityStandaloneFileBrowser): the native open-file dialog and its extension filters.
namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // no desktop window can open a native dialog here, so it ends as a cancelled one: no paths
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
            => new string[0];
    }
}
