/*
 * Boots the game the way the host does, setting up scenes, loading the boot scene and stepping 120
 * frames, then checks where it lands and how quitting behaves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start as the host runs it: its scene table, the boot scene, then frames.</summary>
public class StartTests : EngineTest
{
    static void Boot()
    {
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
    }

    [Fact]
    public void BootReachesMainMenuWithConfigsLoaded()
    {
        Boot();
        Assert.Empty(PlayerLoop.exceptions);
        Assert.Equal("1_MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(Game.I.isLoadAsyncDone);
        // Each config must be the very asset in Resources, not a copy.
        Assert.Same(Resources.Load<ConfigTables>("ConfigTables"), ConfigTables.I);
        Assert.Same(Resources.Load<Config_Samsara>("Config_Samsara"), Config_Samsara.I);
        Assert.Same(Resources.Load<Config_Level>("Config_Level"), Config_Level.I);
        Assert.Same(Resources.Load<Config_Achievement>("Config_Achievement"), Config_Achievement.I);
        Assert.Contains("MainMenu/Start: Start", Program.Show());
    }

    [Fact]
    public void QuitAsksThroughPopupAndConfirmEnds()
    {
        Boot();
        // Quit is intercepted: two frames later the game has not quit and the confirm popup is
        // open instead.
        Application.Quit();
        Frames(2);
        Assert.False(Application.hasQuit);
        var popup = UIManager.Instance.GetView<UI_Popup>();
        Assert.True(popup.IsOpen);
        Program.Click(popup.btnConfirm.gameObject);
        Frames(1);
        Assert.True(Application.hasQuit);
    }
}
