using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The engine's part: the scene table, the player loop and the typed input lines
/// (click, key, text, mouse, hover, scroll, set, frames, show, quit). It ends when the game quits or the input ends.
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
    }

    public static int Main(string[] _args)
    {
        Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GodSimulation");
        SetUpScenes();
        // A desktop's display: its 1920 x 1080 mode first, then the common modes it lists in the settings.
        var desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        Screen.SetDisplay(desktop, desktop, new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 720, refreshRate = 60 });
        // A desktop's usual frame rate: the level's adaptive time scale lowers time under 30 frames a second.
        PlayerLoop.frameDuration = 1f / 60f;
        // The first argument names the scene to start from (e.g. "Mod", the mod editor).
        SceneManager.LoadScene(_args.Length > 0 ? _args[0] : BootScene);
        PlayerLoop.RunFrames(240);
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
            case "mouse":
                var xy = arg.Split(' ');
                Input.SetMousePosition(xy.Length == 2 && float.TryParse(xy[0], out float x) && float.TryParse(xy[1], out float y)
                    ? new Vector3(x, y) : Camera.main.WorldToScreenPoint(Find(arg).transform.position));
                break;
            case "hover": Hover(Find(arg)); break;
            case "scroll":
                // The mouse wheel turns for one frame (the engine's axis: 0.1 a notch, forward positive).
                Input.SetAxis("Mouse ScrollWheel", float.Parse(arg));
                PlayerLoop.RunFrame();
                Input.SetAxis("Mouse ScrollWheel", 0f);
                break;
            case "set":
                var setArgs = arg.Split(' ', 2);
                var target = Find(setArgs[0]);
                if (target.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(setArgs[1]);
                else target.GetComponent<TMP_Dropdown>().value = int.Parse(setArgs[1]);
                break;
            case "frames": PlayerLoop.RunFrames(int.Parse(arg)); return;
            case "show": Console.Write(Show()); return;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown: " + parts[0]); return;
        }
        PlayerLoop.RunFrames(60);
    }

    /// <summary>An active object by its path from a root object ("Root/Child/Button"); "Name[n]" is the n-th active one of that name (from 0).</summary>
    public static GameObject Find(string _path)
    {
        var candidates = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
        Transform found = null;
        foreach (var segment in _path.Split('/'))
        {
            var indexed = System.Text.RegularExpressions.Regex.Match(segment, @"^(.*)\[(\d+)\]$");
            var name = indexed.Success ? indexed.Groups[1].Value : segment;
            found = candidates.Where(t => t.name == name && t.gameObject.activeInHierarchy)
                .ElementAtOrDefault(indexed.Success ? int.Parse(indexed.Groups[2].Value) : 0);
            if (found == null) throw new ArgumentException("no active object " + _path);
            candidates = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    static GameObject s_hovered;

    /// <summary>The pointer enters the object and leaves the one it entered before, as moving the cursor does.</summary>
    public static void Hover(GameObject _target)
    {
        var data = new PointerEventData(EventSystem.current);
        if (s_hovered != null)
            foreach (var handler in s_hovered.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(data);
        s_hovered = _target;
        foreach (var handler in _target.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(data);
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
        var roots = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList();
        foreach (var root in roots)
            foreach (var label in root.GetComponentsInChildren<Graphic>())
            {
                var shown = label is TMP_Text tmp ? tmp.text : label is Text uiText ? uiText.text : null;
                if (!string.IsNullOrEmpty(shown)) text.AppendLine($"{PathOf(label.transform, roots)}: {shown}");
            }
        return text.ToString();
    }

    /// <summary>The path Find takes back: "[n]" where active objects share a name under one parent.</summary>
    static string PathOf(Transform _t, System.Collections.Generic.List<Transform> _roots)
    {
        var siblings = (_t.parent == null ? _roots : _t.parent.Cast<Transform>())
            .Where(t => t.name == _t.name && t.gameObject.activeInHierarchy).ToList();
        var name = siblings.Count > 1 ? $"{_t.name}[{siblings.IndexOf(_t)}]" : _t.name;
        return _t.parent == null ? name : PathOf(_t.parent, _roots) + "/" + name;
    }
}
