// Stand-in for UnityEngine.ScreenCapture: no frame is drawn here, so there is no picture to save.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string _filename) { }
    }
}
