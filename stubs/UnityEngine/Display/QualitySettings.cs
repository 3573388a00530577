// Stand-in for UnityEngine.QualitySettings: keeps what is set.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
