// Stand-in for UnityEngine.FullScreenMode.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        /// <summary>
        /// Unity's MaximizedWindow, value 2, has no member here.
        /// </summary>
        Windowed = 3,
    }
}
