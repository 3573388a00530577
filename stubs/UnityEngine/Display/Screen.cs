// Stand-in for UnityEngine.Screen: the window size and mode, kept as set; the display modes are the host's to set.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution s_desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static Resolution[] s_resolutions = { s_desktop };

        public static int width { get; private set; } = s_desktop.width;
        public static int height { get; private set; } = s_desktop.height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The desktop's display mode.</summary>
        public static Resolution currentResolution => s_desktop;

        /// <summary>The display modes the monitor offers.</summary>
        public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();

        public static void SetResolution(int _width, int _height, FullScreenMode _fullscreenMode, int _preferredRefreshRate)
        {
            width = _width;
            height = _height;
            fullScreenMode = _fullscreenMode;
        }

        internal static void Reset() => SetDisplay(new Resolution { width = 1920, height = 1080, refreshRate = 60 });

        /// <summary>Stand-in API: the host describes the display (desktop mode first, then the other modes).</summary>
        public static void SetDisplay(Resolution _desktop, params Resolution[] _modes)
        {
            s_desktop = _desktop;
            s_resolutions = _modes.Length > 0 ? _modes : new[] { _desktop };
            width = _desktop.width;
            height = _desktop.height;
        }
    }
}
