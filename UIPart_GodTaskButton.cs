/*
 * Button for a god task that reflects the task's stage. It plays a cover animation while the task
 * waits to start, fills a slider with progress while it runs, shows one stage object per stage,
 * and shows a single task icon when the task is not in use. Awake collects and hides the icons
 * under iconParent. Setup stores the task, and UpdateView redraws from it and can be called
 * repeatedly.
 */
using System.Collections.Generic;
using System.Linq;
using GameModules.DtAnim;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_GodTaskButton : MonoBehaviour
{
    public UIPart_EventTrigger eventTrigger;

    public UIPart_PanelAnim coverAnim;
    public RectTransform iconParent;
    public Image slider;
    public List<SerializableKeyValue<GodTaskStage, GameObject>> taskStageObjs;
    public GodTask godTask;
    public List<Image> iconImages;
    public List<DtAnimWrapper> iconDtAnims;

    /// <summary>
    /// Adds an event trigger on first access when none is assigned; UpdateView reads its hover
    /// state.
    /// </summary>
    public UIPart_EventTrigger EventTrigger
    {
        get
        {
            if (!eventTrigger)
            {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    private void Awake()
    {
        iconImages = iconParent.GetComponentsInChildren<Image>().ToList();
        // iconDtAnims lines up index by index with iconImages, and UpdateView uses the same j for
        // both lists.
        iconDtAnims = iconImages.Select(a => a.GetComponent<DtAnimWrapper>()).ToList();
        for (int j = 0; j < iconImages.Count; j++)
        {
            iconImages[j].gameObject.SetActive(false);
        }
    }

    public void Setup(GodTask _godTask)
    {
        godTask = _godTask;
    }

    public void UpdateView(bool _isUsing)
    {
        // With no task the whole icon area is hidden and nothing else is updated.
        iconParent.gameObject.SetActive(godTask != null);
        if (godTask == null) return;

        coverAnim.SetStatus(godTask.stage == GodTaskStage.WaitStart);

        // For example, 3 of 12 gives a fill of 0.25. The float cast keeps integer division from
        // producing 0, and any stage other than Running shows an empty bar.
        slider.fillAmount = godTask.stage == GodTaskStage.Running ? (float)godTask.currentCount / godTask.requestCount : 0;
        // At most one icon is shown: none while in use, otherwise the first one.
        int showCount = _isUsing ? 0 : 1;
        for (int j = 0; j < iconImages.Count; j++)
        {
            if (j < showCount)
            {
                // The icon animation plays only while the trigger is hovered and the task is not
                // in use.
                iconDtAnims[j].enabled = !_isUsing && EventTrigger.isHover && j == showCount - 1;
                // Position and tilt are randomized only when an icon turns on, so later calls
                // leave it in place. The tilt falls between -30 and 30 degrees, drawn from Level's
                // rogue random.
                if (!iconImages[j].gameObject.activeSelf)
                {
                    iconImages[j].gameObject.SetActive(true);
                    iconImages[j].rectTransform.anchoredPosition = (Level.I.rogueRandom.NextOffset(Level.I.rogueRandom.Range(0f, 3f)) + Vector3.down);
                    iconImages[j].rectTransform.eulerAngles = new Vector3(0, 0, Level.I.rogueRandom.Range(-30f, 30f));
                    iconImages[j].sprite = Art_Level.I.taskIcon;
                    iconImages[j].SetNativeSize();
                }
            }
            else
            {
                iconImages[j].gameObject.SetActive(false);
            }
        }

        foreach (var d in taskStageObjs)
        {
            d.value.SetActive(d.key == godTask.stage);
        }
    }
}
