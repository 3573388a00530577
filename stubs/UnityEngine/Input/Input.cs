// Stand-in for UnityEngine.Input: key, mouse-button and axis state that the host sets, read per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Changes the host makes wait here; each frame takes at most one change per key, so a tap
        // (down then up) is held for one frame and released in the next.
        static readonly List<(KeyCode key, bool down)> s_pending = new List<(KeyCode, bool)>();
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static int s_frame = -1;

        public static Vector3 mousePosition { get; private set; }

        // Starts a new input frame the first time the state is read in a frame.
        static void Sync()
        {
            if (s_frame == Time.frameCount) return;
            s_frame = Time.frameCount;
            s_down.Clear();
            s_up.Clear();
            var seen = new HashSet<KeyCode>();
            for (int i = 0; i < s_pending.Count; i++)
            {
                var (key, down) = s_pending[i];
                if (!seen.Add(key)) continue;
                s_pending.RemoveAt(i--);
                if (down && s_held.Add(key)) s_down.Add(key);
                else if (!down && s_held.Remove(key)) s_up.Add(key);
            }
        }

        public static bool GetKey(KeyCode _key) { Sync(); return s_held.Contains(_key); }
        public static bool GetKeyDown(KeyCode _key) { Sync(); return s_down.Contains(_key); }

        public static bool GetMouseButtonDown(int _button) => GetKeyDown(KeyCode.Mouse0 + _button);

        /// <summary>The axis value the host set ("Mouse ScrollWheel", "Horizontal", ...), else 0.</summary>
        public static float GetAxis(string _axisName) => s_axes.TryGetValue(_axisName, out float v) ? v : 0f;

        /// <summary>Stand-in API: an axis value ("Mouse ScrollWheel", ...) that GetAxis gives until it is set again.</summary>
        public static void SetAxis(string _axisName, float _value) => s_axes[_axisName] = _value;

        /// <summary>Stand-in API: press (true) or release (false) a key or mouse button (KeyCode.Mouse0 + n).</summary>
        public static void SetKey(KeyCode _key, bool _down) => s_pending.Add((_key, _down));

        /// <summary>Stand-in API: press a key in the next frame and release it in the one after.</summary>
        public static void TapKey(KeyCode _key)
        {
            SetKey(_key, true);
            SetKey(_key, false);
        }

        /// <summary>Stand-in API: the mouse position in screen pixels (origin bottom-left).</summary>
        public static void SetMousePosition(Vector3 _position) => mousePosition = _position;

        internal static void Reset()
        {
            s_pending.Clear();
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
            s_frame = -1;
            mousePosition = Vector3.zero;
        }
    }
}
