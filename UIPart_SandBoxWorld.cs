/*
 * Lists one sandbox save as a selectable entry with its name and a description built from its
 * thumbnail data. Renaming opens a name editor whose confirm and reset callbacks write the world's
 * display name and refresh the label. Saves whose recorded version differs from "v1.0" are shown
 * but cannot be selected.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_SandBoxWorld : MonoBehaviour {
    public Toggle toggle;
    public Button renameBtn;
    public Button deleteBtn;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public SandBoxWorld world;

    private void Awake() {
        renameBtn.onClick.AddListener(() => {
            UIManager.Instance.StackView<UI_NameEdit>(new UIRequest_NameEdit {
                GetName = () => world.displayName,
                OnConfirm = (a) => {
                    world.displayName = a;
                    RefreshNameText();
                },
                OnReset = () => {
                    world.displayName = Config_LocalizedText.I.uiNewWorldDefaultName.Text.Text;
                    RefreshNameText();
				}
            });
        });
    }
    /// <summary>
    /// Picks the largest unit the size reaches and keeps up to two decimals. For example 1536 bytes
    /// give "1.5 KB" and 5242880 give "5 MB", while anything under 1024 bytes is still shown in KB,
    /// so 512 becomes "0.5 KB".
    /// </summary>
    public static string FormatFileSize(long bytes) {
        if(bytes >= 1024 * 1024 * 1024) {
            return $"{(bytes / (1024f * 1024 * 1024)):0.##} GB";
        } else if(bytes >= 1024 * 1024) {
            return $"{(bytes / (1024f * 1024)):0.##} MB";
        } else {
            return $"{(bytes / 1024f):0.##} KB";
        }
    }
    public void Setup(SandBoxWorld _world) {
        world = _world;
        Level.ThumbData thumbData = world.LoadThumbData();
        // Missing thumbnail data still leaves the entry selectable and shows the
        // uiSaveDataWaitInit text in green.
        if (thumbData == null) {
            toggle.interactable = true;
            descriptionText.text = Config_LocalizedText.I.uiSaveDataWaitInit.Text.Text;
            descriptionText.color = Color.green;
        } else if (thumbData.levelSaveDataVersion != "v1.0") {
            toggle.interactable = false;
            descriptionText.text = Config_LocalizedText.I.uiSaveDataVersionMismatch.Text.Text;
            descriptionText.color = Color.yellow;
		} else {
            toggle.interactable = true;
            LocalizeText context = Config_LocalizedText.I.uiWorldThumbDescription.Text;
            // Placeholders 0, 1 and 2 receive the dayTime value, the formatted save size and the
            // save timestamp, which is stored as Unix seconds and shown in local time.
            context.AddSubText("0", new LocalizeText() { content = thumbData.dayTime.ToString() });
            context.AddSubText("1", new LocalizeText() { content = FormatFileSize(thumbData.saveDataSize) });
            context.AddSubText("2", new LocalizeText() { content = DateTimeOffset.FromUnixTimeSeconds(thumbData.saveDate).ToLocalTime().DateTime.ToString("yyyy-MM-dd HH:mm:ss") });
            descriptionText.text = context.Text;
            descriptionText.color = Color.white;
        }
        RefreshNameText();

    }

    void RefreshNameText() {
        nameText.text = world.displayName;
    }
}
