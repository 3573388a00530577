/*
 * On Awake, instantiates the "Game" resource, keeps it across scene loads, and then enters Samsara
 * or shows the mod HUD, depending on type.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Launcher : MonoBehaviour
{
    public LauncherType type;

    private void Awake()
    {
        // If Game.I is already set, return early so that no second Game object is created.
        if (Game.I != null)
        {
            return;
        }

        Object.DontDestroyOnLoad(Object.Instantiate(Resources.Load<Game>("Game")).gameObject);

        switch (type)
        {
            case LauncherType.Samsara:
                Samsara.I.OnEnter();
                Game.I.stage = Game.Stage.Samsara;
                break;
            case LauncherType.Mod:
                UIManager.Instance.StackView<UI_ModHud>();
                break;
        }
    }
}
