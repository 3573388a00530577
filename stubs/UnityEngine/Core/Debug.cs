// Stand-in for UnityEngine.Debug: the log goes to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string _level, object _message, Object _context)
        {
            var context = ReferenceEquals(_context, null) ? "" : $" [{_context.name}]";
            Console.Error.WriteLine($"{_level}{_message}{context}");
        }

        public static void Log(object message) => Write("", message, null);
        public static void Log(object message, Object context) => Write("", message, context);
        public static void LogWarning(object message) => Write("Warning: ", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);
        public static void LogError(object message) => Write("Error: ", message, null);
        public static void LogError(object message, Object context) => Write("Error: ", message, context);
        public static void LogException(Exception exception) => Write("Exception: ", exception, null);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception, context);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public static class Application
    {
        static string s_persistentDataPath;

        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        /// <summary>The data folder inside the install (its parent is the game's root); a test may set it.</summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory;

        /// <summary>The save folder; the host or a test sets it.</summary>
        public static string persistentDataPath
        {
            get => s_persistentDataPath ??= System.IO.Path.Combine(AppContext.BaseDirectory, "PersistentData");
            set => s_persistentDataPath = value;
        }

        /// <summary>The last address OpenURL was asked to show (no browser runs here).</summary>
        public static string openedURL { get; private set; }
        public static void OpenURL(string url) => openedURL = url;

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        static bool s_quitRequested;
        public static bool hasQuit { get; private set; }

        /// <summary>Asks to quit; at the end of the frame every wantsToQuit handler must agree.</summary>
        public static void Quit() => s_quitRequested = true;

        internal static void EndOfFrame()
        {
            if (!s_quitRequested) return;
            s_quitRequested = false;
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return;
            quitting?.Invoke();
            hasQuit = true;
        }

        internal static void Reset()
        {
            s_quitRequested = hasQuit = false;
            wantsToQuit = null;
            quitting = null;
            openedURL = null;
            dataPath = AppContext.BaseDirectory;
        }
    }
}
