using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The engine's part: the scene table, the player loop and the typed input lines
/// (click, key, text, frames, show, quit). It ends when the game quits or the input ends.
/// </summary>
public static class Program
{
    public const string BootScene = "0_Boot";

    /// <summary>For each scene the game loads, the prefabs (Resources paths) it holds.</summary>
    public static void SetUpScenes()
    {
        SceneManager.sceneTable[BootScene] = new[] { "Scenes/Boot" };
        SceneManager.sceneTable["1_MainMenu"] = new[] { "Scenes/MainMenu" };
        SceneManager.sceneTable["2_Samsara"] = new[] { "Scenes/Samsara" };
        SceneManager.sceneTable["3_Level"] = new[] { "Scenes/Level" };
        SceneManager.sceneTable["Mod"] = new[] { "Scenes/Mod" };
        SceneManager.sceneTable["PathTest"] = new[] { "Scenes/PathTest" };
    }

    public static int Main(string[] _args)
    {
        Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GodSimulation");
        SetUpScenes();
        // The first argument names the scene to start from (e.g. "Mod", the mod editor).
        SceneManager.LoadScene(_args.Length > 0 ? _args[0] : BootScene);
        PlayerLoop.RunFrames(120);
        string line;
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            try { Run(line.Trim()); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
        return 0;
    }

    static void Run(string _line)
    {
        var parts = _line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        var arg = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "click": Click(Find(arg)); break;
            case "key": Input.TapKey(Enum.Parse<KeyCode>(arg, true)); break;
            case "text":
                var textArgs = arg.Split(' ', 2);
                var field = Find(textArgs[0]).GetComponent<TMP_InputField>();
                field.ActivateInputField();
                field.text = textArgs.Length > 1 ? textArgs[1] : "";
                field.DeactivateInputField();
                break;
            case "frames": PlayerLoop.RunFrames(int.Parse(arg)); return;
            case "show": Console.Write(Show()); return;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown: " + parts[0]); return;
        }
        PlayerLoop.RunFrames(30);
    }

    /// <summary>An active object by its path from a root object ("Root/Child/Button").</summary>
    public static GameObject Find(string _path)
    {
        var go = GameObject.Find(_path);
        if (go == null) throw new ArgumentException("no active object " + _path);
        return go;
    }

    /// <summary>A left click, as the event system delivers it to the object's click handlers.</summary>
    public static void Click(GameObject _target)
    {
        // The event system's raycasts pass over objects under a CanvasGroup that blocks none.
        if (_target.GetComponentsInParent<CanvasGroup>().Any(g => !g.blocksRaycasts)) throw new ArgumentException(_target.name + " takes no clicks now");
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
        foreach (var handler in _target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
        // An object with a 2D collider gets the mouse-up message, as the engine sends it to scripts.
        if (_target.GetComponent<Collider2D>() != null)
            foreach (var script in _target.GetComponents<MonoBehaviour>())
                script.GetType().GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
    }

    /// <summary>The open views (top last) and the text of the active objects under each root.</summary>
    public static string Show()
    {
        var text = new System.Text.StringBuilder();
        if (UIManager.IsInited)
            foreach (var view in Object.FindObjectsOfType<UI_Base>()) text.AppendLine("view " + view.GetType().Name);
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            foreach (var label in root.GetComponentsInChildren<TMP_Text>())
                if (!string.IsNullOrEmpty(label.text)) text.AppendLine($"{PathOf(label.transform)}: {label.text}");
        return text.ToString();
    }

    static string PathOf(Transform _t) => _t.parent == null ? _t.name : PathOf(_t.parent) + "/" + _t.name;
}
