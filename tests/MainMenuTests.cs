/*
 * Boots the program as the host does and drives the main menu with clicks on object paths, key
 * taps and widget values, then checks the game's views, save files and engine settings. Boot
 * builds the scene table and loads the boot scene, and Click gives each click 30 frames. Tests
 * that check what a later start restores call PlayerLoop.Reset, point
 * Application.persistentDataPath at the same saveDir again and boot once more. SaveRunningLevel
 * writes by hand the files a running level leaves behind, so the start button's handling of them
 * can be tested without playing a level.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The main menu's jobs from the program's start, through the game's own views.</summary>
public class MainMenuTests : EngineTest
{
    static void Boot()
    {
        Program.SetUpScenes();
        SceneManager.LoadScene(Program.BootScene);
        Frames(120);
    }

    // A click as the host makes it, then the frames the host runs after it.
    static void Click(string _path)
    {
        Program.Click(Program.Find(_path));
        Frames(30);
    }

    /// <summary>
    /// Views are created under the UIManager clone, so their object paths begin with this prefix,
    /// while the main menu's own buttons are found as "MainMenu/...".
    /// </summary>
    const string UI = "UIManager(Clone)/";

    [Fact]
    public void CreditsOpenAndCloseByTheirCloseButton()
    {
        Boot();
        Assert.NotNull(EventSystem.current);
        Click("MainMenu/Staff");
        var staff = UIManager.Instance.GetView<UI_Staff>();
        Assert.True(staff.IsOpen);
        Click(UI + "UI_Staff(Clone)/Tabs/Localization");
        // A tab shows its own page and hides the development page.
        Assert.True(staff.localizationObj.activeSelf);
        Assert.False(staff.developmentObj.activeSelf);
        Click(UI + "UI_Staff(Clone)/Close");
        Assert.False(staff.IsOpen);
        // Opening the saves view after the credits close shows that the menu still answers clicks.
        Click("MainMenu/Saves");
        Assert.True(UIManager.Instance.GetView<UI_User>().IsOpen);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SlotsAreCreatedChosenAndDeletedWithTheirFolder()
    {
        Boot();
        Click("MainMenu/Saves");
        Click(UI + "UI_User(Clone)/Slot1/Empty/Create");
        Frames(30);
        Assert.Equal(1, Game.I.curUserData);
        Assert.True(Game.I.userDatas[1].isUsed);
        // Writes a file into slot 1's save path, so that slot's folder is not empty when it is
        // deleted below.
        FileIO.Save(Game.I.GetSavePath(Game.SAVE_DATA_SAMSARA), "{}");

        Click("MainMenu/Saves");
        Click(UI + "UI_User(Clone)/Slot0/Active/Choose");
        Frames(30);
        Assert.Equal(0, Game.I.curUserData);
        // The choice is also written to the game's save file, not only held in Game.I.curUserData.
        Assert.Equal(0, JsonUtility.FromJson<Game.Data>(FileIO.Load(Game.SAVE_DATA_GAME)).curUserData);

        Click("MainMenu/Saves");
        Click(UI + "UI_User(Clone)/Slot1/Active/Delete");
        Click(UI + "UI_Popup(Clone)/Confirm");
        // Deleting slot 1 removes its "User_1" folder together with the file written above, and
        // marks the slot unused both in memory and in the saved game file.
        Assert.False(FileIO.CheckDirectoryExists("User_1"));
        Assert.False(Game.I.userDatas[1].isUsed);
        Assert.False(JsonUtility.FromJson<Game.Data>(FileIO.Load(Game.SAVE_DATA_GAME)).userDatas[1].isUsed);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void SettingsAreAppliedSavedAndBackAtTheNextStart()
    {
        var desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        Screen.SetDisplay(desktop, desktop, new Resolution { width = 1280, height = 720, refreshRate = 60 });
        Boot();
        Click("MainMenu/Settings");
        Click(UI + "UI_PauseMenu(Clone)/Settings");
        var view = UIManager.Instance.GetView<UI_Settings>();
        Assert.True(view.IsOpen);
        // The player's drags and picks, as the widgets raise them.
        view.mainVolume.value = 0.8f;
        view.musicVolume.value = 0.2f;
        view.soundVolume.value = 0.3f;
        view.dubbingVolume.value = 0.4f;
        // These indices are read back in AssertApplied: language 0 as "zh", window mode 2 as
        // Windowed, resolution 1 as width 1280, quality 3, name style 1 as Chinese.
        view.language.value = 0;
        view.windowMode.value = 2;
        view.resolution.value = 1;
        view.imageQuality.value = 3;
        view.nameStyle.value = 1;
        // This click turns vertical sync off, which AssertApplied checks as a vSyncCount of 0.
        Click(UI + "UI_Settings(Clone)/VerticalSync");
        Input.TapKey(KeyCode.Escape);
        Frames(30);
        Assert.False(view.IsOpen);
        AssertApplied();

        // The next start reads them back from User07 and applies them again.
        PlayerLoop.Reset();
        // The new start must read the same save folder the first run wrote.
        Application.persistentDataPath = saveDir;
        // Display, vSyncCount and volume are set back to other values, so AssertApplied can only
        // pass if the start applies the saved settings again.
        Screen.SetDisplay(desktop, desktop, new Resolution { width = 1280, height = 720, refreshRate = 60 });
        QualitySettings.vSyncCount = 1;
        AudioListener.volume = 1;
        Boot();
        AssertApplied();
        Assert.Empty(PlayerLoop.exceptions);

        // Settings saved by a build that listed more graphics qualities: the start takes the first quality.
        FileIO.Save(Game.SAVE_DATA_GAME, Game.I.Save().Replace("\"graphicsQualityIndex\":3", "\"graphicsQualityIndex\":9"));
        PlayerLoop.Reset();
        Application.persistentDataPath = saveDir;
        Boot();
        // An index that is out of range falls back to the first quality instead of failing the
        // start.
        Assert.Same(Game.I.graphicsQualities[0], Game.I.graphicsQuality);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void PauseMenuGoesBackToTheMainMenuAndQuitsThroughTheConfirmPopup()
    {
        Boot();
        // Start goes to the Samsara stage first and not straight into a level.
        Click("MainMenu/Start");
        Frames(120);
        Assert.Equal(Game.Stage.Samsara, Game.I.stage);
        Input.TapKey(KeyCode.Escape);
        Frames(30);
        Click(UI + "UI_PauseMenu(Clone)/BackMenu");
        Frames(30);
        Assert.Equal("1_MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(Game.Stage.MainMenu, Game.I.stage);
        // Going back must also take the Samsara view off the view stack.
        Assert.False(UIManager.Instance.IsStackView<UI_Samsara>());

        Input.TapKey(KeyCode.Escape);
        Frames(30);
        Assert.True(UIManager.Instance.GetView<UI_PauseMenu>().IsOpen);
        Click(UI + "UI_PauseMenu(Clone)/Exit");
        Assert.False(Application.hasQuit);
        // The game file is already saved when the confirm popup opens, before the quit is
        // confirmed.
        Assert.True(FileIO.CheckFileExists(Game.SAVE_DATA_GAME));
        Click(UI + "UI_Popup(Clone)/Confirm");
        // The quit happens only after Confirm, never at the Exit click itself.
        Assert.True(Application.hasQuit);
    }

    // A running level as the game leaves it: its folder's Thumb (ProtoBufTool) and Samsara07 pointing at it.
    static string SaveRunningLevel(string _version, bool _sandBox)
    {
        Object.Instantiate(Game.I.samsaraPrefab);
        Samsara.I.Create();
        // A sandbox level saves under the path of a SandBoxWorld with guid "1"; any other level
        // saves under the level save path.
        Samsara.I.runningLevelSaveDataName = _sandBox ? new SandBoxWorld { guid = "1" }.SavePath : Game.I.GetSavePath(Game.SAVE_DATA_LEVEL);
        Samsara.I.runningLevelIsSandBox = _sandBox;
        Samsara.I.Save();
        Object.Destroy(Samsara.I.gameObject);
        // The Thumb file is what carries the level save version that the start compares with its
        // own.
        ProtoBufTool.SaveFile(System.IO.Path.Combine(Samsara.I.runningLevelSaveDataName, "Thumb"), new Level.ThumbData { levelSaveDataVersion = _version });
        return Samsara.I.runningLevelSaveDataName;
    }

    [Fact]
    public void StartDeletesASandBoxLevelSaveOfAnotherVersionWithItsPopup()
    {
        Boot();
        // A sandbox save whose version does not match is deleted outright, unlike the failed level
        // load in Level2Tests, which is moved aside.
        string dir = SaveRunningLevel("v0.9", true);
        Frames(1);
        Click("MainMenu/Start");
        Frames(120);
        Assert.Equal("2_Samsara", SceneManager.GetActiveScene().name);
        Assert.False(FileIO.CheckDirectoryExists(dir));
        var popup = UIManager.Instance.GetView<UI_Popup>();
        Assert.True(popup.IsOpen);
        Assert.Equal(Config_LocalizedText.I.uiLoadDataVersionFail.Text.Text, popup.content.text);
    }

    static void AssertApplied()
    {
        Assert.Equal(0.8f, AudioListener.volume);
        Assert.Equal(0.2f, SoundManager.Instance.MusicVolume);
        Assert.Equal(0.3f, SoundManager.Instance.SoundVolume);
        Assert.Equal(0.4f, SoundManager.Instance.DubbingVolume);
        // Language code "zh" must also change the main menu's Start label in the dumped text, not
        // only the code.
        Assert.Equal("zh", LocalizationManager.CurrentLanguageCode);
        Assert.Contains("MainMenu/Start: 开始游戏", Program.Show());
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(3, Game.I.graphicsQualities.IndexOf(Game.I.graphicsQuality));
        // The chosen quality's pipeline asset must become the active one in GraphicsSettings.
        Assert.Same(Game.I.graphicsQuality.renderPipelineAsset, GraphicsSettings.renderPipelineAsset);
        Assert.Equal(NameStyle.Chinese, Game.I.nameStyle);
    }
}
