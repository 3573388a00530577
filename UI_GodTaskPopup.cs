/*
 * Presents one god task at a time from the societies still able to issue one, with accept, ignore
 * and a limited refresh. CheckShowTask scans the societies in order, takes the first task found
 * and marks societies that have none. When no task is left, the popup closes. If PlayerControl
 * then reports a completed task, the task window opens and the level HUD stays paused until that
 * window closes.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;
using GameModules.DtAnim;

/// <summary> 发布神明任务弹窗UI </summary>
public class UI_GodTaskPopup : UI_Base<UIRequest_GodTaskPopup>
{
    public DtAnimWrapper window;
    public TextMeshProUGUI title;
    public TextMeshProUGUI content;
    public Button btnAccept;
    public Button btnIgnore;
    public Button btnRefresh;
    public GodTask CurGodTask { get; set; }
    protected override void OnInitInternal()
    {
        btnAccept.onClick.AddListener(() =>
        {
            TaskControl.I.AcceptTask(CurGodTask);
            // Accepting and ignoring both stop this society from issuing more tasks, so the next
            // scan moves on to another society.
            CurGodTask.issueSociety.isCanIssueTask = false;
            TryClose();
        });
        btnIgnore.onClick.AddListener(() =>
        {
            TaskControl.I.IgnoreTask(CurGodTask);
            CurGodTask.issueSociety.isCanIssueTask = false;
            TryClose();
        });
        btnRefresh.onClick.AddListener(() =>
        {
            var curGodTaskSociety = CurGodTask.issueSociety;
            // A refresh spends one of the society's refreshes and ignores the current task to draw
            // another.
            if (curGodTaskSociety.issueTaskRefreshTimes > 0)
            {
                curGodTaskSociety.issueTaskRefreshTimes--;
                TaskControl.I.IgnoreTask(CurGodTask);
                // With no new task from this faction, move on to the next faction or close.
                CurGodTask = curGodTaskSociety.GetRandomIssueTask();
                if (CurGodTask == null)
                    TryClose();
                else
                    RefreshTask();
            }
        });
    }

    /// 满足条件则打开下一个任务窗口，否则打开神之任务列表窗口
    public void TryClose()
    {
        // Drops the current task and scans again, skipping any society whose flag was just
        // cleared.
        CheckShowTask();
        if (CurGodTask != null)
        {
            //有剩余的任务则刷新窗口
            RefreshTask();
        }
        else
        {
            //没有任务就检查是否需要完成神迹
            UIManager.Instance.UnstackView<UI_GodTaskPopup>();
            if (PlayerControl.I.TaskCompletedTip)
            {
                // Pause and Resume share the "Task" key, so the HUD resumes when the task window
                // closes.
                UIManager.Instance.GetView<UI_LevelHud>().Pause("Task");
                UIManager.Instance.StackView<UI_GodTask>(new UIRequest_GodTask()
                {
                    OnClose = () =>
                    {
                        UIManager.Instance.GetView<UI_LevelHud>().Resume("Task");
                    }
                });
            }
        }
    }

    /// <summary>
    /// With no task available on open, the popup goes straight to the task window with the same HUD
    /// pause, and does not check TaskCompletedTip.
    /// </summary>
    protected override void OnOpenInternal()
    {
        CheckShowTask();
        if (CurGodTask == null)
        {
            UIManager.Instance.UnstackView<UI_GodTaskPopup>();
            UIManager.Instance.GetView<UI_LevelHud>().Pause("Task");
            UIManager.Instance.StackView<UI_GodTask>(new UIRequest_GodTask()
            {
                OnClose = () =>
                {
                    UIManager.Instance.GetView<UI_LevelHud>().Resume("Task");
                }
            });
        }
        else
        {
            RefreshTask();
        }
    }

    public void CheckShowTask()
    {
        CurGodTask = null;
        // Filtered into a list first. Societies found to have no task get their flag cleared, so
        // later scans skip them.
        var societies = SocietyControl.I.societies.Where(a => a.isCanIssueTask).ToList();
        foreach (var society in societies)
        {
            CurGodTask = society.GetRandomIssueTask();
            if (CurGodTask != null)
                break;
            else
                society.isCanIssueTask = false;
        }
    }

    /// <summary>
    /// Restarts the window animation and rebuilds the text: the title uses the society name, and
    /// the body is the event text plus the time limit in 【】. For example, with limitDay 3 the limit
    /// text gets "3" as sub-text 0 and the task description as sub-text 1.
    /// </summary>
    public void RefreshTask()
    {
        window.Replay();
        var limitText = Config_LocalizedText.I.uiLimitDay.Text;
        limitText.AddSubText("0", new LocalizeText() { content = CurGodTask.config.limitDay.ToString() });
        limitText.AddSubText("1", CurGodTask.Description);
        var eventText = CurGodTask.config.EventDescription;
        eventText.AddSubText("SocietyName", CurGodTask.issueSociety.DisplayName);
        eventText.AddSubText("TargetSociety", CurGodTask.targetSociety.DisplayName);
        title.text = string.Format(Config_LocalizedText.I.uiGodTaskPopupTitle.Text.Text, CurGodTask.issueSociety.DisplayName);
        content.text = eventText.Text + "\n\n【" + limitText.Text + "】";
        // The refresh button shows only while the issuing society has refreshes left, and it is
        // labelled with that count.
        btnRefresh.gameObject.SetActive(CurGodTask.issueSociety.issueTaskRefreshTimes > 0);
        btnRefresh.GetComponentInChildren<TextMeshProUGUI>().text = Config_LocalizedText.I.uiRefresh.Text.Text + string.Format("({0})", CurGodTask.issueSociety.issueTaskRefreshTimes);
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }
}

public class UIRequest_GodTaskPopup : UIRequest
{
    //关闭窗口时的回调
    public Action OnClose { get; set; }
}
