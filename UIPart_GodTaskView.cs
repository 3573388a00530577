/*
 * Fills a task detail panel with the issuing society, goal, reward and any failure reason. It
 * wires the complete button and shows only the frame that matches the task's stage.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_GodTaskView : MonoBehaviour
{
    public List<SerializableKeyValue<GodTaskStage, GameObject>> frameDatas;
    public TextMeshProUGUI societyName;
    public TextMeshProUGUI goalDescription;
    public TextMeshProUGUI rewardDescription;
    public Button completeButton;
    public TextMeshProUGUI failText;

    public GodTask godTask;

    public void Setup(GodTask _godTask,Action _refreshTaskWindow,Action _refreshTaskView)
    {
        godTask = _godTask;
        societyName.text = godTask.issueSociety.DisplayName;
        goalDescription.text = godTask.Description.Text;
        rewardDescription.text = godTask.RewardDescription;
        // Clearing the listeners first keeps repeated Setup calls from stacking click handlers.
        completeButton.onClick.RemoveAllListeners();
        completeButton.onClick.AddListener(() =>
        {
            // A click does nothing unless the task has reached its goal; after completing, the
            // window refresh callback runs if one was given.
            if (_godTask.stage == GodTaskStage.Reached)
            {
                _godTask.Complete();
                _refreshTaskWindow?.Invoke();
            }
        });
        if (_godTask.failText != null)
        {
            failText.text = Config_LocalizedText.I.uiFailed.Text.Text + "(" + _godTask.failText.Text.Text + ")";
        }
        RefreshView();
    }

    private void RefreshView()
    {
        // All frames are hidden first, then each frame whose key equals the stage is shown; if no
        // key matches, none is visible.
        frameDatas.ForEach(a => a.value.SetActive(false));
        frameDatas.ForEach(a =>
        {
            if (a.key == godTask.stage)
            {
                a.value.SetActive(true);
            }
        });
    }
}
