// Stand-in for UnityEngine.HideFlags (the engine's values).
namespace UnityEngine
{
    [System.Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }
}
