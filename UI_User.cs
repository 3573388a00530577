/*
 * Runs a save-slot screen where each entry in userItems matches the Game.I.userDatas slot with the
 * same index. From it the player starts a new save, switches to another save or deletes one.
 * Refresh fills each slot and rebuilds its delete and choose listeners, so it runs on open and
 * after a delete that leaves the current save in place. Starting or choosing a slot sets
 * Game.I.curUserData, saves, and loads the main menu scene, whose callback unstacks this view.
 * Closing writes typed names back into used slots, saves, then calls the request's OnClose.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class UIRequest_User : UIRequest
{
    public Action OnClose { get; set; }
}

public class UI_User : UI_Base<UIRequest_User>
{
    public List<UIPart_UserItem> userItems;

    protected override void OnInitInternal()
    {
        for (int i = 0; i < this.userItems.Count; i++)
        {
            // Each lambda needs its own copy of the slot number; capturing i would give every
            // handler the value it holds after the loop ends.
            int index = i;
            // These listeners are added once at init and never cleared, unlike the delete and
            // choose listeners that Refresh replaces each time.
            userItems[index].btnActive.onClick.AddListener(() =>
            {
                SceneLoader.I.LoadScene("1_MainMenu", () =>
                {
                    UIManager.Instance.UnstackView<UI_User>();
                }, () =>
                {
                    Game.I.userDatas[index].isUsed = true;
                    Game.I.userDatas[index].name = Config_LocalizedText.I.uiNewSave.Text.Text;
                    Game.I.userDatas[index].date = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    Game.I.curUserData = index;
                    Game.I.SaveGameData();
                });
            });
        }
    }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        this.Refresh();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_User>();
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < this.userItems.Count; i++)
        {
            int index = i;
            UIPart_UserItem ui = this.userItems[index];
            UserData data = Game.I.userDatas[index];
            ui.Setup(data,Game.I.curUserData == index);
            // Slot 0 can never be deleted, because deleting the current save falls back to slot 0.
            ui.btnDelete.interactable = index != 0;
            ui.btnDelete.onClick.RemoveAllListeners();
            ui.btnDelete.onClick.AddListener(() =>
            {
                UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup()
                {
                    Content = Config_LocalizedText.I.uiDeleteConfirmTip.Text.Text,
                    OnConfirm = () =>
                    {
                        // The slot is reset to an empty UserData stamped with the current Unix
                        // time, not removed, so the list keeps its length.
                        Game.I.userDatas[index] = new UserData("", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        
                        // Deleting the current save makes slot 0 current and reloads the main
                        // menu, which closes this view; any other delete only redraws the slots.
                        if (Game.I.curUserData == index)
                        {
                            Game.I.curUserData = 0;
                            SceneLoader.I.LoadScene("1_MainMenu",() =>
                            {
                                UIManager.Instance.UnstackView<UI_User>();
                            });
                        }
                        else
                        {
                            this.Refresh();
                        }
                        Game.I.SaveGameData();
                        Game.I.DeleteUserData(index);
                        UIManager.Instance.UnstackView<UI_Popup>();
                    },
                    OnCancel = () => { UIManager.Instance.UnstackView<UI_Popup>(); }
                });
            });
            // The current save has no choose button.
            ui.btnChoose.gameObject.SetActive(Game.I.curUserData != index);
            ui.btnChoose.onClick.RemoveAllListeners();
            ui.btnChoose.onClick.AddListener(() =>
            {
                Game.I.curUserData = index;
                Game.I.SaveGameData();
                SceneLoader.I.LoadScene("1_MainMenu",() =>
                {
                    UIManager.Instance.UnstackView<UI_User>();
                });
            });
        }
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        for (int i = 0; i < this.userItems.Count; i++)
        {
            int index = i;
            UIPart_UserItem ui = this.userItems[index];
            // Only used slots take the field text, so a cleared slot keeps its empty name.
            if(Game.I.userDatas[index].isUsed)
                Game.I.userDatas[index].name = ui.inputField.text;
        }
        Game.I.SaveGameData();
        Request.OnClose?.Invoke();
    }
}
