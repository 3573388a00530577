/*
 * Shows the end-of-level summary screen from the results held by Level.I, plus the request type
 * that carries an OnClose callback. OnInitInternal wires the back and continue buttons and
 * collects the stage-sign triggers; OnOpenInternal uses that list, so init must have run first.
 * Each open toggles the victory or defeat panel and plays its sound. It then fills the rogue or
 * regular reward texts and builds the stage signs, which a 2-second slider tween marks finished as
 * it fills. Last, it writes the statistics and fades the configured canvas groups in, in steps.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRequest_LevelOver : UIRequest
{
    public Action OnClose { get; set; }
}
public class UI_LevelOver : UI_Base<UIRequest_LevelOver>
{
    public GameObject victoryObj;
    public GameObject failedObj;
    public Button backButton;
    public Button continueButton;

    public TextMeshProUGUI faithRewardText;
    public TextMeshProUGUI nodeRewardText;
    public TextMeshProUGUI rogueRewardText;
    public TextMeshProUGUI gameTimeText;
    public TextMeshProUGUI gameDayText;
    public TextMeshProUGUI maxHumanText;
    public TextMeshProUGUI maxTaskText;
    public TextMeshProUGUI olympionFaithHumanText;
    public TextMeshProUGUI maxChildrenHumanText;
    public TextMeshProUGUI spawnSocietyCountCountText;
    public TextMeshProUGUI natureDeadText;
    public TextMeshProUGUI fightDeadText;
    public TextMeshProUGUI naturalDisasterDeadText;
    public TextMeshProUGUI abilityDeadText;
    public TextMeshProUGUI hungryDeadText;
    public TextMeshProUGUI maxAgeHumanText;
    public TextMeshProUGUI maxKillHumanText;


    /// <summary>
    /// Fade length of each delayed canvas group in seconds; the start of each group is offset by
    /// its step times delayTime, so step 3 with delayTime 0.1 starts at 0.3 s.
    /// </summary>
    public float fadeTime = 0.1f;
    public float delayTime = 0.1f;
    public Ease showEase = Ease.OutQuad;
    /// <summary>
    /// Holds the fade tweens from the last open, so the next open can kill them before it resets
    /// their alphas.
    /// </summary>
    public List<Tween> showTweens = new List<Tween>();
    public Anim_Frame[] nodeSelectedStars;
    public Image faithSlider;
    public Transform olympionStageSignPoint;
    /// <summary>
    /// Each entry maps a step number (key) to the canvas groups that fade in together at key ×
    /// delayTime.
    /// </summary>
    public List<SerializableKeyValue<int, List<CanvasGroup>>> delayShow;

    public Tween sliderTween;
    /// <summary>
    /// The subset of olympionStageSigns in use for the current level, in stage order; the slider
    /// callbacks index this list, not the full pool.
    /// </summary>
    private List<GameObject> OlympionStageSigns { get; } = new List<GameObject>();
    public List<UIPart_EventTrigger> olympionStageSigns;
    public GameObject faithRewardTitle;
    public GameObject faithRewardContent;
    public GameObject nodeRewardTitle;
    public GameObject nodeRewardContent;
    public GameObject rogueRewardTitle;
    public GameObject rogueRewardContent;
    protected override void OnInitInternal()
    {
        //返回
        backButton.onClick.AddListener(() =>
        {
            Game.I.BackToSamsara();
        });
        //继续
        continueButton.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_LevelOver>();
        });
        // Passing true includes inactive children, so signs hidden by an earlier open are still
        // collected.
        olympionStageSigns = olympionStageSignPoint.GetComponentsInChildren<UIPart_EventTrigger>(true).ToList();
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        victoryObj.SetActive(Level.I.isVictory);
        failedObj.SetActive(!Level.I.isVictory);
        if (Level.I.isVictory)
        {
            if (Config_Level.I.winSound != null)
                SoundManager.Instance.PlaySoundEffect(Config_Level.I.winSound);
        }
        else
        {
            if (Config_Level.I.lostSound != null)
                SoundManager.Instance.PlaySoundEffect(Config_Level.I.lostSound);
        }

        ProcessNodeData nodeData = Level.I.processNodeData;
        //选中的星虚度
        int selectedStarsNum = nodeData.duration.PaganFaithStageCount - Level.I.paganismStageIndex;
        // Stars shown equal PaganFaithStageCount minus paganismStageIndex: with 3 stages and index
        // 1, stars 0 and 1 are shown; a result of zero or less shows none, and rogue levels hide
        // them all.
        for (int i = 0; i < nodeSelectedStars.Length; i++)
        {
            nodeSelectedStars[i].gameObject.SetActive(i < selectedStarsNum && !Level.I.IsRogue);
        }

        // Rogue levels show only the rogue reward block; all other levels show the faith and node
        // blocks instead.
        faithRewardTitle.SetActive(!Level.I.IsRogue);
        faithRewardContent.SetActive(!Level.I.IsRogue);
        nodeRewardTitle.SetActive(!Level.I.IsRogue);
        nodeRewardContent.SetActive(!Level.I.IsRogue);
        rogueRewardTitle.SetActive(Level.I.IsRogue);
        rogueRewardContent.SetActive(Level.I.IsRogue);
        if (Level.I.IsRogue)
        {
            // Cleared first so a lost rogue level shows an empty line rather than text left over
            // from an earlier open.
            rogueRewardText.text = "";
            SamsaraNode node = Samsara.I.samsaraNodes[nodeData.nodePos];
            if (Level.I.isVictory)
                rogueRewardText.text = Config_LocalizedText.I.faithCoin.Text.Text + "+" + Level.I.processNodeData.RogueFaithCoinReward.ToString();
            // The text starts fully transparent and fades in over 0.2 s after a 2 s delay, the
            // same length as the slider tween below; the other two reward texts use the same
            // timing.
            rogueRewardText.color = new Color(1, 1, 1, 0);
            rogueRewardText.DOFade(1, 0.2f).SetDelay(2f);
        }
        else
        {
            faithRewardText.text = "";
            // The faith-coin line appears only when faithCoinAdditionReward is positive, whether
            // the level was won or lost.
            if (Samsara.I.faithCoinAdditionReward > 0)
                faithRewardText.text = Config_LocalizedText.I.faithCoin.Text.Text + "+" + Samsara.I.faithCoinAdditionReward.ToString();
            faithRewardText.color = new Color(1, 1, 1, 0);
            faithRewardText.DOFade(1, 0.2f).SetDelay(2f);

            nodeRewardText.text = "";
            //胜利后节点奖励
            SamsaraNode lastNode = Samsara.I.samsaraNodes[nodeData.nodePos];
            // The node reward is listed only on victory while the node's stage is Idle. Its
            // description is wrapped in a TextMeshPro color tag whose value is six hex digits from
            // the rarity color, e.g. FF0000 for pure red, since ToHtmlStringRGB leaves out alpha.
            if (Level.I.isVictory && lastNode.stage == NodeStage.Idle)
                nodeRewardText.text += "<color=#" + ColorUtility.ToHtmlStringRGB(lastNode.config.rarity.color) + ">" + lastNode.config.GetRewardDes().Text + "</color>";
            nodeRewardText.color = new Color(1, 1, 1, 0);
            nodeRewardText.DOFade(1, 0.2f).SetDelay(2f);
        }

        // Rebuilt on every open, so the slider callbacks only see the signs for this level's
        // stages.
        OlympionStageSigns.Clear();
        for (int i = 0; i < olympionStageSigns.Count; i++)
        {
            // Only as many signs are used as there are faithRequests entries; the rest of the pool
            // is hidden.
            if (i < Level.I.processNodeData.duration.faithRequests.Count)
            {
                UIPart_EventTrigger trigger = olympionStageSigns[i];
                trigger.gameObject.SetActive(true);
                // A copy of i, so each detail closure reads its own stage; the for-loop variable
                // is shared across iterations and would hold its final value by the time a closure
                // runs.
                int index = i;
                // The detail is passed as a function, so the title (the 1-based stage number) and
                // the description (GetTotalFaith for that stage) are formatted only when the
                // trigger asks for them.
                trigger.SetDetail(() => new Detail
                {
                    title = string.Format(Config_LocalizedText.I.olympionStageTitle.Text.Text, index + 1),
                    description = string.Format(Config_LocalizedText.I.olympionStageDesciption.Text.Text,
                    Level.I.processNodeData.duration.GetTotalFaith(index),
                    Config_LocalizedText.I.uiFaithStageReward.Text.Text)
                }, _mainDesTextAlignmentOptions: TextAlignmentOptions.Center);
                OlympionStageSigns.Add(trigger.gameObject);

                // The coin is shown for stages whose 1-based number is in getCoinFaithStages. It
                // starts black and Finish starts hidden; the slider update turns the coin white
                // and Finish on as the fill passes each stage.
                trigger.transform.Find("Coin").gameObject.SetActive(Config_Samsara.I.getCoinFaithStages.Contains(index + 1));
                trigger.transform.Find("Coin").GetComponent<Image>().color = Color.black;
                trigger.transform.Find("Finish").gameObject.SetActive(false);
            }
            else
                olympionStageSigns[i].gameObject.SetActive(false);
        }

        // Each stage takes 1/Count of the slider. Faith beyond GetTotalFaith(stage − 1), divided
        // by GetFaithInIndex(stage) and capped at 1, gives the progress within the current stage.
        // E.g. with 4 stages, olympionStageIndex 1 and half the stage done: (1 + 0.5) / 4 = 0.375.
        float faith = Level.I.olympianFaithPoint - Level.I.processNodeData.duration.GetTotalFaith(Level.I.olympionStageIndex - 1);
        float faithInStage = faith / Level.I.processNodeData.duration.GetFaithInIndex(Level.I.olympionStageIndex);
        float targetAmount = (Level.I.olympionStageIndex + Mathf.Min(1f, faithInStage)) / Level.I.processNodeData.duration.faithRequests.Count;
        // Reset to empty, so the fill animates from zero on every open.
        faithSlider.fillAmount = 0;
        float signInterval = 1f / Level.I.processNodeData.duration.faithRequests.Count;
        sliderTween = faithSlider.DOFillAmount(targetAmount, 2f).OnUpdate(() =>
        {
            // Signs whose index is below floor(fill / signInterval) are marked finished: at fill
            // 0.375 with 4 stages, floor(1.5) = 1, so only sign 0 is finished. This callback only
            // ever turns Finish on and coins white.
            int index = Mathf.FloorToInt(faithSlider.fillAmount / signInterval);
            for (int i = 0; i < OlympionStageSigns.Count; i++)
            {
                if (index > i)
                {
                    OlympionStageSigns[i].transform.Find("Finish").gameObject.SetActive(true);
                    Transform coin = OlympionStageSigns[i].transform.Find("Coin");
                    if (coin.gameObject.activeSelf)
                        coin.GetComponent<Image>().color = Color.white;
                }
            }
        }).OnComplete(() =>
        {
            // Once the fill reaches 1, the last sign is marked finished directly. Its test in
            // OnUpdate needs floor(fill / signInterval) to reach Count, which float rounding of
            // signInterval can fall just short of.
            if (faithSlider.fillAmount >= 1)
            {
                OlympionStageSigns[OlympionStageSigns.Count - 1].transform.Find("Finish").gameObject.SetActive(true);
                Transform coin = OlympionStageSigns[OlympionStageSigns.Count - 1].transform.Find("Coin");
                if (coin.gameObject.activeSelf)
                    coin.GetComponent<Image>().color = Color.white;
            }
        });

        // Play time in seconds is split into hours, minutes and seconds: 3725 s gives 01:02:05. D2
        // pads to two digits but does not limit hours to 99.
        float playedTime = Level.I.levelPlayTime;
        int hours = (int)(playedTime / 3600);
        int minutes = (int)((playedTime % 3600) / 60);
        int seconds = (int)(playedTime % 60);
        gameTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        // dayTime is shown plus one, so a value of 0 displays as day 1.
        gameDayText.text = (Level.I.dayTime + 1).ToString();
        maxHumanText.text = Level.I.unitControl.SpawnHumanCount.ToString();
        maxTaskText.text = Level.I.taskControl.CompleteTaskCount.ToString();
        // Counts the humans that have a faith whose current faith IsOlympion.
        olympionFaithHumanText.text = Level.I.unitControl.humanDict.Values.Where(a => !a.AttributeHandler.IsEmptyFaith && a.AttributeHandler.currentFaith.IsOlympion).Count().ToString();
        (Human, int) MaxChildrenHuman = Level.I.unitControl.MaxChildrenHuman;
        // A record holder is shown as full name plus the value in full-width parentheses; when
        // Item1 is null the text is left empty. The age and kill records below follow the same
        // rule.
        maxChildrenHumanText.text = MaxChildrenHuman.Item1 != null ? MaxChildrenHuman.Item1.unitLinker.GetFullName() + string.Format("（{0}）", MaxChildrenHuman.Item2) : "";
        spawnSocietyCountCountText.text = Level.I.societyControl.SpawnSocietyCount.ToString();
        Dictionary<DamageSourceType, int> human = Level.I.unitControl.DeadHumans;
        // DeadHumans may have no key for a damage source; that source then shows 0.
        natureDeadText.text = human.ContainsKey(DamageSourceType.Natural) ? human[DamageSourceType.Natural].ToString() : "0";
        fightDeadText.text = human.ContainsKey(DamageSourceType.Fight) ? human[DamageSourceType.Fight].ToString() : "0";
        naturalDisasterDeadText.text = human.ContainsKey(DamageSourceType.NaturalDisaster) ? human[DamageSourceType.NaturalDisaster].ToString() : "0";
        abilityDeadText.text = human.ContainsKey(DamageSourceType.GodAbility) ? human[DamageSourceType.GodAbility].ToString() : "0";
        hungryDeadText.text = human.ContainsKey(DamageSourceType.Hungry) ? human[DamageSourceType.Hungry].ToString() : "0";
        (Human, int) maxAgeHuman = Level.I.unitControl.MaxAgeHuman;
        if (maxAgeHuman.Item1 != null)
        {
            maxAgeHumanText.text = maxAgeHuman.Item1.unitLinker.GetFullName() + string.Format("（{0}）", maxAgeHuman.Item2);
        }
        else
        {
            maxAgeHumanText.text = "";
        }
        (Human, int) maxKiller = Level.I.unitControl.MaxKillHuman;
        if (maxKiller.Item1 != null)
        {
            maxKillHumanText.text = maxKiller.Item1.unitLinker.GetFullName() + string.Format("（{0}）", maxKiller.Item2);
        }
        else
        {
            maxKillHumanText.text = "";
        }

        // Tweens from a previous open are killed before alphas are reset, so an unfinished fade
        // cannot keep running on a group that this open sets back to 0.
        foreach (Tween tween in showTweens)
        {
            tween?.Kill();
        }
        showTweens.Clear();
        foreach (SerializableKeyValue<int, List<CanvasGroup>> kv in delayShow)
        {
            int delay = kv.key;
            foreach (CanvasGroup group in kv.value)
            {
                group.alpha = 0;
                // Each group fades to 1 over fadeTime after key × delayTime seconds; groups
                // sharing a key appear together.
                showTweens.Add(group.DOFade(1, fadeTime).SetEase(showEase).SetDelay(delay * delayTime));
            }
        }
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // The caller's OnClose is optional and runs after the base close handling.
        Request.OnClose?.Invoke();
    }
}
