/*
 * Shows the pause menu and picks its visible buttons on each open from Game.I.stage, plus the
 * level's sandbox and game-over flags. Actions that leave or abandon a world first stack a
 * UI_Popup, and the action runs in its OnConfirm; cancelling closes only that popup. The UIExit
 * input and the continue button both close the menu, and the request's OnClose runs on close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIRequest_PauseMenu : UIRequest
{
    public Action OnClose { get; set; }
}
public class UI_PauseMenu : UI_Base<UIRequest_PauseMenu>
{
    public Button continueButton;
    public Button giveUpButton;
    public Button sandBoxLeaveButton;
    public Button sandBoxSaveButton;
    public Button settingsButton;
    public Button backSamsaraButton;
    public Button backMenuButton;
    public Button exitApplicationButton;
    public GameObject boxSideObj;
    protected override void OnInitInternal()
    {
        //放弃
        giveUpButton.onClick.AddListener(() =>
        {
            // On confirm, the pause menu is unstacked, paganismFaithPoint is set to the duration's
            // TotalPaganFaith, and UpdateFaithPoint is then called so the level applies the new
            // value.
            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
            {
                Content = Config_LocalizedText.I.uiConfirmGiveUpWorld.Text.Text,
                OnConfirm = () =>
                {
                    UIManager.Instance.UnstackView<UI_PauseMenu>();
                    Level.I.paganismFaithPoint = Level.I.processNodeData.duration.TotalPaganFaith;
                    Level.I.UpdateFaithPoint();
                },
                OnCancel = () =>
                {
                    // Closes only the popup; the pause menu stays open underneath.
                    UIManager.Instance.UnstackView<UI_Popup>();
                }
            });
        });
        //返回
        backSamsaraButton.onClick.AddListener(() =>
        {
            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
            {
                Content = Config_LocalizedText.I.uiConfirmLeaveWorld.Text.Text,
                OnConfirm = () =>
                {
                    // Calls BackToSamsara without unstacking the pause menu, unlike the sandbox
                    // leave button.
                    Game.I.BackToSamsara();
                },
                OnCancel = () =>
                {
                    UIManager.Instance.UnstackView<UI_Popup>();
                }
            });
        });
        sandBoxLeaveButton.onClick.AddListener(() =>
        {
            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
            {
                Content = Config_LocalizedText.I.uiConfirmSandBoxLeaveWorld.Text.Text,
                OnConfirm = () =>
                {
                    // The pause menu is unstacked before BackToSamsara is called.
                    UIManager.Instance.UnstackView<UI_PauseMenu>();
                    Game.I.BackToSamsara();
                },
                OnCancel = () =>
                {
                    UIManager.Instance.UnstackView<UI_Popup>();
                }
            });
        });
        sandBoxSaveButton.onClick.AddListener(() =>
        {
            // LoadScene gets null as its first argument, a callback that saves the level to the
            // current sandbox world's SavePath, and a loading condition. The condition is true
            // while Level.I exists and reports a save or load in progress, and the null check
            // keeps it from throwing once Level.I is gone.
            SceneLoader.I.LoadScene(null, () =>
            {
                Game.I.SaveLevelData(Samsara.I.currentSandBoxWorld.SavePath);
            }, customLoadingCondition: () =>
            {
                return Level.I != null && Level.I.IsSaveDataSavingOrLoading;
            });

        });
        //设置
        settingsButton.onClick.AddListener(() =>
        {
            UIManager.Instance.StackView<UI_Settings>(new UIRequest_Settings());
        });
        //返回菜单
        backMenuButton.onClick.AddListener(() =>
        {
            Game.I.BackToMainMenu();
        });
        //继续
        continueButton.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_PauseMenu>();
        });
        exitApplicationButton.onClick.AddListener(() =>
        {
            Game.I.QuitGame();
        });
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        // Every button's visibility is set on each open. The main menu shows settings and exit;
        // samsara shows settings, back to menu and boxSideObj. A stage with no case keeps whatever
        // the last open set.
        switch (Game.I.stage)
        {
            case Game.Stage.MainMenu:
                giveUpButton.gameObject.SetActive(false);
                sandBoxLeaveButton.gameObject.SetActive(false);
                sandBoxSaveButton.gameObject.SetActive(false);
                settingsButton.gameObject.SetActive(true);
                backSamsaraButton.gameObject.SetActive(false);
                backMenuButton.gameObject.SetActive(false);
                exitApplicationButton.gameObject.SetActive(true);
                boxSideObj.SetActive(false);
                break;
            case Game.Stage.Samsara:
                giveUpButton.gameObject.SetActive(false);
                sandBoxLeaveButton.gameObject.SetActive(false);
                sandBoxSaveButton.gameObject.SetActive(false);
                settingsButton.gameObject.SetActive(true);
                backSamsaraButton.gameObject.SetActive(false);
                backMenuButton.gameObject.SetActive(true);
                exitApplicationButton.gameObject.SetActive(false);
                boxSideObj.SetActive(true);
                break;
            case Game.Stage.Level:

                // Give-up shows only while the level is running and not a sandbox; sandbox leave
                // and save show only in a sandbox; back to samsara shows only after game over;
                // back to menu shows outside sandboxes. E.g. a finished regular level shows
                // settings, back to samsara and back to menu.
                giveUpButton.gameObject.SetActive(!Level.I.IsGameOver && !Level.I.IsSandBox);
                sandBoxLeaveButton.gameObject.SetActive(Level.I.IsSandBox);
                sandBoxSaveButton.gameObject.SetActive(Level.I.IsSandBox);
                settingsButton.gameObject.SetActive(true);
                backSamsaraButton.gameObject.SetActive(Level.I.IsGameOver);
                backMenuButton.gameObject.SetActive(!Level.I.IsSandBox);
                exitApplicationButton.gameObject.SetActive(false);
                boxSideObj.SetActive(true);
                break;
        }
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // The UIExit input closes the menu the same way the continue button does.
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_PauseMenu>();
            return;
        }
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // The caller's OnClose is optional and runs after the base close handling.
        Request.OnClose?.Invoke();
    }
}
