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
        Assert.True(staff.localizationObj.activeSelf);
        Assert.False(staff.developmentObj.activeSelf);
        Click(UI + "UI_Staff(Clone)/Close");
        Assert.False(staff.IsOpen);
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
        FileIO.Save(Game.I.GetSavePath(Game.SAVE_DATA_SAMSARA), "{}");

        Click("MainMenu/Saves");
        Click(UI + "UI_User(Clone)/Slot0/Active/Choose");
        Frames(30);
        Assert.Equal(0, Game.I.curUserData);
        Assert.Equal(0, JsonUtility.FromJson<Game.Data>(FileIO.Load(Game.SAVE_DATA_GAME)).curUserData);

        Click("MainMenu/Saves");
        Click(UI + "UI_User(Clone)/Slot1/Active/Delete");
        Click(UI + "UI_Popup(Clone)/Confirm");
        Assert.False(FileIO.CheckDirectoryExists("User_1"));
        Assert.False(Game.I.userDatas[1].isUsed);
        Assert.False(JsonUtility.FromJson<Game.Data>(FileIO.Load(Game.SAVE_DATA_GAME)).userDatas[1].isUsed);
        Assert.Empty(PlayerLoop.exceptions);
    }
}
