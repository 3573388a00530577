/*
 * Shows the god task list, or an artifact choice page in its place while the player still has
 * artifact picks left. RefreshWindowView decides which page shows. Picking an artifact calls
 * PlayerControl.I.ChooseArtifact and rebuilds, so the choice page comes back until the picks run
 * out. Task rows come from a pool that starts with the prefab and grows by cloning it, and each
 * row gets RefreshWindowView and RefreshTaskView as callbacks.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> 神明任务窗口 </summary>
public class UI_GodTask : UI_Base<UIRequest_GodTask>
{
    public GameObject basePage;
    public Button btnClose;
    public UIPart_GodTaskView taskPrefab;
    public GameObject noTaskTip;
    public GameObject choosePage;
    public Button chooseRefreshBtn;
    public TextMeshProUGUI chooseRefreshTimes;
    /// <summary>
    /// The pool of task rows; its first entry is the prefab itself.
    /// </summary>
    public List<UIPart_GodTaskView> godTaskViews;
    public List<UIPart_ArtifactChoose> chooseArtifctUIs;

    protected override void OnInitInternal()
    {
        // Called without the include-inactive flag, so only artifact slots active at init are
        // collected.
        chooseArtifctUIs = choosePage.GetComponentsInChildren<UIPart_ArtifactChoose>().ToList();
        // A reroll spends one artifact refresh, restarts the page and shows a new set.
        chooseRefreshBtn.onClick.AddListener(() =>
        {
            PlayerControl.I.remainArtifctRefreshTimes--;
            choosePage.gameObject.SetActive(false);
            choosePage.gameObject.SetActive(true);
            RefreshChooseView(PlayerControl.I.GetRandomArtifacts(true));
        });
        btnClose.onClick.AddListener(() => UIManager.Instance.UnstackView<UI_GodTask>());
        // The prefab serves as the first row, so it is added to the pool and made visible.
        godTaskViews.Add(taskPrefab);
        taskPrefab.gameObject.SetActive(true);
    }
    protected override void OnOpenInternal()
    {
        RefreshWindowView();
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }

    protected override void OnUpdateInternal()
    {
        if (UIManager.Instance.IsButtonDown("UIExit"))
        {
            UIManager.Instance.UnstackView<UI_GodTask>();
        }
    }

    /// <summary>
    /// Fills the artifact slots from the list given. A click locks all slots and applies the pick
    /// in the animation callback; extra slots are hidden and their detail cancelled.
    /// </summary>
    public void RefreshChooseView(List<Config_Artifact> _artifacts)
    {
        // The label is the refresh word plus the remaining count, for example "(1)"; the button
        // hides once the count reaches 0.
        chooseRefreshTimes.text = string.Format("{0}({1})", Config_LocalizedText.I.uiRefresh.Text.Text, PlayerControl.I.remainArtifctRefreshTimes);
        chooseRefreshBtn.gameObject.SetActive(PlayerControl.I.remainArtifctRefreshTimes > 0);
        for (int i = 0; i < chooseArtifctUIs.Count; i++)
        {
            UIPart_ArtifactChoose chooseArtifctUI = chooseArtifctUIs[i];
            if (i < _artifacts.Count)
            {
                var artifact = _artifacts[i];
                chooseArtifctUI.gameObject.SetActive(true);
                chooseArtifctUI.EventTrigger.OnPointerClick = (_) =>
                {
                    if (chooseArtifctUI.interactable)
                    {
                        //进行动画时按钮不可再被点击
                        foreach (var otherAbility in chooseArtifctUIs)
                            otherAbility.interactable = false;
                        chooseArtifctUI.PlayClickAnim(() =>
                        {
                            // The page is hidden before RefreshWindowView, which shows it again
                            // with new artifacts if picks remain.
                            PlayerControl.I.ChooseArtifact(artifact);
                            choosePage.SetActive(false);
                            RefreshWindowView();
                        });
                        if (chooseArtifctUI.soundDown != null)
                            SoundManager.Instance.PlaySoundEffect(chooseArtifctUI.soundDown);
                    }
                };
                chooseArtifctUI.EventTrigger.SetDetail(_getSecDetails: () =>
                    {
                        return artifact.GetSecDetails();
                    },
                    _dir: DetailDirection.Right,
                    _space: 2f,
                    _offset: new Vector2(0, 20),
                    _mainDesTextAlignmentOptions: TMPro.TextAlignmentOptions.Center);
                chooseArtifctUI.Setup(artifact);
            }
            else
            {
                chooseArtifctUI.gameObject.SetActive(false);
                chooseArtifctUI.EventTrigger.CancelDetail();
            }
        }
    }

    /// <summary>
    /// The task list is rebuilt even while picks remain, but stays hidden behind the choice page.
    /// </summary>
    public void RefreshWindowView()
    {
        RefreshTaskView();
        if(PlayerControl.I.remainArtifctSelectTimes > 0)
        {
            basePage.SetActive(false);
            choosePage.SetActive(true);
            RefreshChooseView(PlayerControl.I.GetRandomArtifacts());
        }
        else
        {
            basePage.SetActive(true);
            choosePage.SetActive(false);
        }
    }

    public void RefreshTaskView()
    {
        // Tasks are sorted by stage; OrderBy keeps the incoming order among equal stages.
        var allTask = TaskControl.I.OrderGodTasks.OrderBy(a => a.stage).ToList();
        int index;
        for (index = 0; index < allTask.Count; index++)
        {
            // Adds one clone under the prefab's parent whenever tasks outnumber rows; rows are
            // never destroyed. For example, 5 tasks with 3 rows clone 2 more, and a later list of
            // 2 tasks hides rows 2 to 4.
            if (index >= godTaskViews.Count)
            {
                godTaskViews.Add(Instantiate(taskPrefab, taskPrefab.transform.parent));
            }
            var task = allTask[index];
            var taskView = godTaskViews[index];
            taskView.gameObject.SetActive(true);
            taskView.Setup(task, new Action(RefreshWindowView), new Action(RefreshTaskView));
        }
        for(; index < godTaskViews.Count; index++)
        {
            godTaskViews[index].gameObject.SetActive(false);
        }
        noTaskTip.SetActive(allTask.Count == 0);
    }
}

public class UIRequest_GodTask : UIRequest
{

    public Action OnClose { get; set; }
}
