/*
 * Runs the node map shown between levels. It builds one SamsaraNode per configured grid position
 * and tracks picked gods and supplies against their point budgets. It handles hovering, selecting
 * and camera moves, and hands the chosen node to Game.I.LoadLevel or Game.I.LoadWorld. Create sets
 * up a fresh run and Load restores one; either must run before OnEnter, which builds views and
 * faith outlines, plays pending reveal animations and applies any result held in processNode
 * through EndNode. Update then highlights the hovered node and feeds pulsing circles to each
 * outline material, and Save writes the state as JSON on exit, after results, after upgrades and
 * after a skipped reveal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using Sirenix.Utilities;

public class Samsara : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; code in this class also reaches the instance through I, as at the end of
	/// SelectNodePerform.
	/// </summary>
	public static Samsara I { get; set; }
	/// <summary>
	/// Grid neighbours: EndNode unlocks these cells around a completed node, and Load uses them to
	/// unlock unsaved nodes beside a complete one.
	/// </summary>
	public static readonly List<Vector2Int> FOUR_DIRS = new List<Vector2Int>() { Vector2Int.up, Vector2Int.left, Vector2Int.down, Vector2Int.right };
    /// <summary>
    /// Keyed by config.position, so each grid cell holds at most one node; Create and Load fill it
    /// from ConfigTables in table order.
    /// </summary>
    public Dictionary<Vector2Int, SamsaraNode> samsaraNodes = new Dictionary<Vector2Int, SamsaraNode>();
	public float normalCameraSize = 16.875f;
	public TalentControl talentControl;

	public bool IsUnlockRogueMode => RogueNode.IsUnlock;
    public bool IsUnlockSandBoxMode => SandBoxNode.IsUnlock;
    /// <summary>
    /// Budget is the talent bonus plus the config base, and each SelectGod spends exactly one point
    /// whatever the god. Example: talent 1 and base 2 give 3, so after two selections
    /// RemainGodPoint is 1.
    /// </summary>
    public int MaxGodPoint => TalentControl.I.talentLinker.godPoint + Config_Samsara.I.godPoint;
	public int RemainGodPoint => MaxGodPoint - currentGodPoint;
    public int currentGodPoint;
	/// <summary>
	/// Supplies spend their Cost rather than one point each. Example: max 6 with selected costs 2
	/// and 3 leaves RemainSupplyPoint at 1.
	/// </summary>
	public int MaxSupplyPoint => TalentControl.I.talentLinker.supplyPoint + Config_Samsara.I.supplyPoint;
    public int RemainSupplyPoint => MaxSupplyPoint - currentSupplyPoint;
    /// <summary>
    /// Not stored by Save; Load recomputes it as the sum of the selected supplies' costs.
    /// </summary>
    public int currentSupplyPoint;
	public Dictionary<Config_God, bool> gods = new Dictionary<Config_God, bool>();
	public Dictionary<Config_God, int> selectGods = new Dictionary<Config_God, int>();
	public Dictionary<Config_Supply, bool> supplies = new Dictionary<Config_Supply, bool>();
    public Dictionary<Config_Supply, int> selectSupplies = new Dictionary<Config_Supply, int>();
	/// <summary>
	/// One streak per rogue setting combination; EndNode passes 1 to Modify on a win and resets an
	/// existing entry to 0 on a loss.
	/// </summary>
	public Dictionary<RogueConfig, int> winningStreaks = new Dictionary<RogueConfig, int>();
	/// <summary>
	/// Excluded from serialization; Save stores its index in sandBoxWorlds instead and Load looks
	/// it up again.
	/// </summary>
	[NonSerialized]
	public SandBoxWorld currentSandBoxWorld;
    public List<SandBoxWorld> sandBoxWorlds = new List<SandBoxWorld>();

    public HashSet<Config_Artifact> unlockArtifacts = new HashSet<Config_Artifact>();
	public int faithCoin;
	public bool unlockShop;
	public bool newShopTip;
	/// <summary>
	/// These fields down to rogueConfig are copied into Data by Save and back by Load, so a level
	/// result still pending survives a restart.
	/// </summary>
	public string runningLevelSaveDataName;
	public bool runningLevelIsSandBox;
	/// <summary>
	/// Config of the node whose level result has not yet been applied; OnEnter passes it to EndNode
	/// together with isSuccessNode and paganismStageIndex while it is non-null.
	/// </summary>
	public Config_SamsaraNode processNode;
	public bool isSuccessNode;
	public int paganismStageIndex;
	/// <summary>
	/// Extra coins EndNode adds for rogue and normal nodes, not sandbox ones, before it zeroes the
	/// field.
	/// </summary>
	public int faithCoinAdditionReward;
	public RogueConfig rogueConfig;

    /// <summary>
    /// Filled only by RefreshNodeSettingUnlock, which clears and refills these getter-only lists in
    /// place, so the same list instances remain across refreshes.
    /// </summary>
    public List<Config_Faith> RogueUnlockFaiths { get; } = new List<Config_Faith>();
    public List<Config_Faith> SandBoxUnlockFaiths { get; } = new List<Config_Faith>();
	public List<Config_NodeSetting_MapSize> UnlockMapSizes { get; } = new List<Config_NodeSetting_MapSize>();
	public List<Config_NodeSetting_Amplitude_Temperature> UnlockTemperatures { get; } = new List<Config_NodeSetting_Amplitude_Temperature>();
    public List<Config_NodeSetting_Frequency_Temperature> UnlockTemperatureFrequencys { get; } = new List<Config_NodeSetting_Frequency_Temperature>();
    public List<Config_NodeSetting_Amplitude_Fertility> UnlockFertilitys { get; } = new List<Config_NodeSetting_Amplitude_Fertility>();
    public List<Config_NodeSetting_Frequency_Fertility> UnlockFertilityFrequencys { get; } = new List<Config_NodeSetting_Frequency_Fertility>();
    public List<Config_NodeSetting_Amplitude_Altitude> UnlockAltitudes { get; } = new List<Config_NodeSetting_Amplitude_Altitude>();
    public List<Config_NodeSetting_Frequency_Altitude> UnlockAltitudeFrequencys { get; } = new List<Config_NodeSetting_Frequency_Altitude>();
    public List<Config_PaganAbility> UnlockPaganAbilities { get; } = new List<Config_PaganAbility>();
    public List<Config_PaganEvent> UnlockPaganEvents { get; } = new List<Config_PaganEvent>();
    public List<Config_NodeSetting_Duration> UnlockDurations { get; } = new List<Config_NodeSetting_Duration>();
    public List<Config_NodeSetting_Duration> RogueUnlockDuration { get; } = new List<Config_NodeSetting_Duration>();
	public List<Config_NodeSetting_PaganCount> RogueUnlockPaganCounts { get; } = new List<Config_NodeSetting_PaganCount>();
	public List<Config_NodeSetting_InvadeIntensity> RogueUnlockInvadeIntensities { get; } = new List<Config_NodeSetting_InvadeIntensity>();
	public List<Config_NodeSetting_Environment> RogueUnlockEnvironments { get; } = new List<Config_NodeSetting_Environment>();

    /// <summary>
    /// One generator shared by every random pick ProcessNode makes for rogue levels.
    /// </summary>
    public System.Random random = new System.Random();

	/// <summary>
	/// Scans every node on each access and returns the first flagged isRogue, or null when none is.
	/// </summary>
	public SamsaraNode RogueNode => samsaraNodes.Values.ToList().Find(a => a.config.isRogue);
	public SamsaraNode SandBoxNode => samsaraNodes.Values.ToList().Find(a => a.config.isSandBox);

    /// <summary>
    /// The player's explicit choices; null means none has been made yet, and the matching
    /// properties below fall back.
    /// </summary>
    public Config_NodeSetting_Duration rogueDuration;
    public Config_NodeSetting_PaganCount roguePaganCount;
    public Config_NodeSetting_InvadeIntensity rogueInvadeIntensity;
    public Config_NodeSetting_Environment rogueEnvironment;
	public Config_NodeSetting_MapSize sandBoxMapSize;
    public Config_NodeSetting_Amplitude_Temperature sandBoxTemperature;
    public Config_NodeSetting_Frequency_Temperature sandBoxTemperatureFrequency;
    public Config_NodeSetting_Amplitude_Fertility sandBoxFertility;
    public Config_NodeSetting_Frequency_Fertility sandBoxFertilityFrequency;
    public Config_NodeSetting_Amplitude_Altitude sandBoxAltitude;
    public Config_NodeSetting_Frequency_Altitude sandBoxAltitudeFrequency;
    /// <summary>
    /// Rogue settings fall back to the first unlocked option; these rogue lists keep the order of
    /// Config_Samsara's lists, not a sorted one.
    /// </summary>
    public Config_NodeSetting_Duration RogueDuration => rogueDuration ?? RogueUnlockDuration.FirstOrDefault();
    public Config_NodeSetting_PaganCount RoguePaganCount => roguePaganCount ?? RogueUnlockPaganCounts.FirstOrDefault();
    public Config_NodeSetting_InvadeIntensity RogueInvadeIntensity => rogueInvadeIntensity ?? RogueUnlockInvadeIntensities.FirstOrDefault();
    public Config_NodeSetting_Environment RogueEnvironment => rogueEnvironment ?? RogueUnlockEnvironments.FirstOrDefault();
    /// <summary>
    /// Builds a new RogueConfig on every access from the four resolved settings.
    /// </summary>
    public RogueConfig RogueConfig => new RogueConfig(RogueDuration, RoguePaganCount, RogueInvadeIntensity, RogueEnvironment);
	/// <summary>
	/// Falls back to the lowest-Order unlocked map size, since UnlockMapSizes is sorted by Order;
	/// the terrain settings below fall back through GetMiddle instead.
	/// </summary>
	public Config_NodeSetting_MapSize SandBoxMapSize => sandBoxMapSize ?? UnlockMapSizes.FirstOrDefault();
    public Config_NodeSetting_Amplitude_Temperature SandBoxTemperature => sandBoxTemperature ?? UnlockTemperatures.GetMiddle();
    public Config_NodeSetting_Frequency_Temperature SandBoxTemperatureFrequency => sandBoxTemperatureFrequency ?? UnlockTemperatureFrequencys.GetMiddle();
    public Config_NodeSetting_Amplitude_Fertility SandBoxFertility => sandBoxFertility ?? UnlockFertilitys.GetMiddle();
    public Config_NodeSetting_Frequency_Fertility SandBoxFertilityFrequency => sandBoxFertilityFrequency ?? UnlockFertilityFrequencys.GetMiddle();
    public Config_NodeSetting_Amplitude_Altitude SandBoxAltitude => sandBoxAltitude ?? UnlockAltitudes.GetMiddle();
    public Config_NodeSetting_Frequency_Altitude SandBoxAltitudeFrequency => sandBoxAltitudeFrequency ?? UnlockAltitudeFrequencys.GetMiddle();

	/// <summary>
	/// Node whose detail panel is showing; only HighlightNode sets and clears it.
	/// </summary>
	public SamsaraNode currentHighlightNode;
	/// <summary>
	/// At most one node is selected at a time; SelectNode returns early while this is set, so
	/// CancelNode must run before another node can be chosen.
	/// </summary>
	public SamsaraNode currentSelectNode;
	/// <summary>
	/// Set by EndNode for normal nodes; OnEnter clears it and skips the unlock/explore animation
	/// pass for that one entry.
	/// </summary>
	public bool isReturnFromLevel;

	/// <summary>
	/// Map extent in world units, computed by Create from the grid positions scaled by nodeSize;
	/// Load does not rebuild it.
	/// </summary>
	public BoundsInt boundsInt;
	public BoundsInt BoundsInt => boundsInt;

	void Awake()
	{
		// Kept across scene loads so the map state remains while levels run.
		DontDestroyOnLoad(gameObject);
		I = this;
	}

	void Update()
	{

		// Outside the map (IsSamsara false) neither hover tracking nor outline updates run.
		if (!IsSamsara)
		{
			return;
		}
		
		// Hover is tracked only in Idle; while a node is open the hover reference is dropped
		// without calling CancelHighlight.
		if (stage == Stage.Idle)
		{
			SamsaraNodeView hoverNode = GetHoverNode();
			// Highlight calls happen only when the hovered view changes, and the old one is
			// cancelled first.
			if (currentHover != hoverNode)
			{
				if (currentHover != null)
				{
					currentHover.CancelHighlight();
				}
				if (hoverNode != null)
				{
					hoverNode.Highlight();
				}
				currentHover = hoverNode;
			}
		}
		else
		{
			currentHover = null;
		}
		// One outline renderer per faith. For each, every node with a view and a nonzero stage
		// goes into one of two circle sets depending on whether its ShowPaganFaith is this faith,
		// and the matching nodes also go into a third set.
		foreach (var item in FaithOutlines)
		{
			item.Value.gameObject.SetActive(true);
            int circleCount = 0;
            int disCircleCount = 0;
            int secDisCircleCount = 0;
            // Arrays are fixed at 128 entries and passed in full each frame, while the count
            // values tell the shader how many entries are live, so each set holds at most 128
            // nodes.
            float[] radii = new float[128];
            float[] disradii = new float[128];
            float[] secdisradii = new float[128];
            Vector4[] circleCenters = new Vector4[128];
            Vector4[] disCircleCenters = new Vector4[128];
            Vector4[] secDisCircleCenters = new Vector4[128];
            foreach (var nodeEntry in samsaraNodes)
			{
                // Hidden nodes get no view in OnEnter and are skipped here.
                if (nodeEntry.Value.view == null)
                {
					continue;
                }
                bool isShowPaganCfg = nodeEntry.Value.config.ShowPaganFaith == item.Key;
                if (nodeEntry.Value.stage != 0)
				{
					if (isShowPaganCfg)
					{
                        Vector2 circleCenter = nodeEntry.Value.view.transform.position;
                        circleCenters[circleCount] = new Vector4(circleCenter.x, circleCenter.y, 0, 0);
                        // Radius pulses around the base width: with outlineWidth 4.5 and strength
                        // 0.4 it moves between 4.1 and 4.9 before scaling by outlineSize, with a
                        // period of 2π/0.75 ≈ 8.4 seconds, and config.offset.x shifts each node's
                        // phase.
                        radii[circleCount] = (outlineWidth + Mathf.Sin(Time.time * frequency + nodeEntry.Value.config.offset.x) * strength) * nodeEntry.Value.outlineSize;
                        circleCount++;
					}

                    if (!isShowPaganCfg)
					{
                        Vector2 circleCenter = nodeEntry.Value.view.transform.position;
                        disCircleCenters[disCircleCount] = new Vector4(circleCenter.x, circleCenter.y, 0, 0);
                        // Same pulse around disOutlineWidth, 2 ± 0.4, before scaling by
                        // outlineSize.
                        disradii[disCircleCount] = (disOutlineWidth + Mathf.Sin(Time.time * frequency + nodeEntry.Value.config.offset.x) * strength) * nodeEntry.Value.outlineSize;
                        disCircleCount++;
                    }

                    if (isShowPaganCfg)
                    {
                        Vector2 circleCenter = nodeEntry.Value.view.transform.position;
                        secDisCircleCenters[secDisCircleCount] = new Vector4(circleCenter.x, circleCenter.y, 0, 0);
                        secdisradii[secDisCircleCount] = disOutlineWidth + Mathf.Sin(Time.time * frequency + nodeEntry.Value.config.offset.x) * strength * nodeEntry.Value.exploreOutlineSize;
                        secDisCircleCount++;
                    }
                }
			}
            // Circle colour takes the faith's RGB with alpha fixed at 0.1.
            item.Value.material.SetColor("_CircleColor", new Color(item.Key.color.r, item.Key.color.g, item.Key.color.b, 0.1f));
            
            item.Value.material.SetInt("_CircleCount", circleCount);
			item.Value.material.SetVectorArray("_CircleCenters", circleCenters);
			item.Value.material.SetFloatArray("_Radius", radii);
			item.Value.material.SetInt("_DisCircleCount", disCircleCount);
            item.Value.material.SetVectorArray("_DisCircleCenters", disCircleCenters);
            item.Value.material.SetFloatArray("_DisRadius", disradii);
            item.Value.material.SetInt("_SecDisCircleCount", secDisCircleCount);
            item.Value.material.SetVectorArray("_SecDisCircleCenters", secDisCircleCenters);
            item.Value.material.SetFloatArray("_SecDisRadius", secdisradii);
        }
    }

    public void Create()
	{
        // A fresh run starts with new talents, then every born supply and born god, each entry
        // marked false.
        talentControl = new();
        supplies = ConfigTables.I.supplies.Where(a => a.isBornSupply).ToDictionary(a => a, _ => false);
        gods = ConfigTables.I.gods.Where(a => a.isBornGod).ToDictionary(a => a, _ => false);
        int count = 0;
        // Iterates a copy and picks greedily in table order while the cost fits; count rises only
        // on a pick, so the indices run 0, 1, 2. Example: 5 points and costs 3, 3, 2 pick the
        // first (index 0) and the third (index 1), skipping the second because 3 > 2.
        foreach (var item in supplies.ToArray())
        {
            if (item.Key.Cost <= RemainSupplyPoint)
            {
                SelectSupply(item.Key, count++);
            }
        }
        count = 0;
        // Iterates a copy because SelectGod writes into gods during the loop; it picks born gods
        // in order until RemainGodPoint reaches 0, so 2 points and 3 gods select the first two as
        // 0 and 1.
        foreach (var item in gods.ToArray())
        {
            if (RemainGodPoint > 0)
            {
				SelectGod(item.Key, count++);
            }
        }
        foreach (var config in ConfigTables.I.samsaraNodes)
        {
            SamsaraNode node = new(config);
            samsaraNodes.Add(config.position, node);
            // Only born-unlock nodes start unlocked; EndNode unlocks the rest as their neighbours
            // complete.
            if (node.config.isBornUnlock)
            {
                node.Unlock();
            }
        }
        // Bounds span the grid extremes scaled by nodeSize and rounded. Example: x from -2 to 3
        // with nodeSize 10 gives leftX -20 and width 50, with depth 0. Min and Max throw on an
        // empty sequence, so at least one node must be configured.
        int leftX = Mathf.RoundToInt(samsaraNodes.Min(a => a.Key.x) * Config_Samsara.I.nodeSize);
        int rightX = Mathf.RoundToInt(samsaraNodes.Max(a => a.Key.x) * Config_Samsara.I.nodeSize);
        int downY = Mathf.RoundToInt(samsaraNodes.Min(a => a.Key.y) * Config_Samsara.I.nodeSize);
        int upY = Mathf.RoundToInt(samsaraNodes.Max(a => a.Key.y) * Config_Samsara.I.nodeSize);
		boundsInt = new BoundsInt(leftX, downY, 0, rightX - leftX, upY - downY, 0);
    }

	public void RefreshNodePos()
	{
        // Each node repositions itself; nothing else here changes.
        foreach (var item in samsaraNodes)
        {
            item.Value.RefreshPos();
        }
    }

	/// <summary>
	/// Rebuilds every unlock list from the completed nodes. Temporary HashSets drop duplicates
	/// across nodes, then the results are copied into the public lists and sorted, and rogue
	/// options are filtered from Config_Samsara by what is unlocked. It ends by refreshing both
	/// mode panels, so UI_Samsara must already exist.
	/// </summary>
	public void RefreshNodeSettingUnlock()
	{
		RogueUnlockFaiths.Clear();
        UnlockDurations.Clear();
        
		SandBoxUnlockFaiths.Clear();
		UnlockMapSizes.Clear();
		UnlockTemperatures.Clear();
        UnlockTemperatureFrequencys.Clear();
        UnlockFertilitys.Clear();
        UnlockFertilityFrequencys.Clear();
        UnlockAltitudes.Clear();
		UnlockAltitudeFrequencys.Clear();
        RogueUnlockDuration.Clear();
        RogueUnlockPaganCounts.Clear();
        RogueUnlockInvadeIntensities.Clear();
        RogueUnlockEnvironments.Clear();
        UnlockPaganAbilities.Clear();
        UnlockPaganEvents.Clear();

        HashSet<Config_Faith> paganFaiths = new();
        HashSet<Config_NodeSetting_Duration> unlockDurations = new();

		HashSet<Config_Faith> _sandBoxUnlockFaiths = new();
        HashSet<Config_NodeSetting_MapSize> _unlockMapSize = new();
        HashSet<Config_NodeSetting_Amplitude_Temperature> _unlockTemperatures = new();
        HashSet<Config_NodeSetting_Frequency_Temperature> _unlockTemperatureFrequency = new();
        HashSet<Config_NodeSetting_Amplitude_Fertility> _unlockFertilitys = new();
        HashSet<Config_NodeSetting_Frequency_Fertility> _unlockFertilityFrequency = new();
        HashSet<Config_NodeSetting_Amplitude_Altitude> _unlockAltitudes = new();
        HashSet<Config_NodeSetting_Frequency_Altitude> _unlockAltitudeFrequency = new();
        HashSet<Config_PaganAbility> paganAbilities = new();
		HashSet<Config_PaganEvent> paganEvents = new();
        foreach (var item in samsaraNodes.Values)
		{
			// Only complete nodes contribute: their map size, terrain amplitudes and frequencies,
			// duration, pagan faiths, and the abilities and events of their invade data.
			if (item.IsComplete)
			{
				_unlockMapSize.Add(item.config.mapSize);
				_unlockTemperatures.Add(item.config.temperatureAmplitude);
				_unlockTemperatureFrequency.Add(item.config.temperatureFrequency);
				_unlockFertilitys.Add(item.config.fertilityAmplitude);
				_unlockFertilityFrequency.Add(item.config.fertilityFrequency);
				_unlockAltitudes.Add(item.config.altitudeAmplitude);
				_unlockAltitudeFrequency.Add(item.config.altitudeFrequency);
                // Boss nodes alone feed the rogue faith pool, while every completed node's faiths
                // go to the sandbox pool.
                if (item.config.isBoss)
				{
					paganFaiths.AddRange(item.config.paganFaiths);
				}
				unlockDurations.Add(item.config.duration);
				_sandBoxUnlockFaiths.AddRange(item.config.paganFaiths);
                foreach (var invadeData in item.config.paganInvadeDatas)
                {
					paganAbilities.AddRange(invadeData.abilities);
					foreach (var timedEvent in invadeData.events)
					{
                        paganEvents.Add(timedEvent.value);
                    }
				}
            }
		}

        // Sorting by Order makes FirstOrDefault the lowest-Order entry and gives GetMiddle an
        // ordered list.
        UnlockMapSizes.AddRange(_unlockMapSize);
        UnlockMapSizes.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockTemperatures.AddRange(_unlockTemperatures);
        UnlockTemperatures.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockTemperatureFrequencys.AddRange(_unlockTemperatureFrequency);
        UnlockTemperatureFrequencys.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockFertilitys.AddRange(_unlockFertilitys);
        UnlockFertilitys.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockFertilityFrequencys.AddRange(_unlockFertilityFrequency);
        UnlockFertilityFrequencys.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockAltitudes.AddRange(_unlockAltitudes);
        UnlockAltitudes.Sort((a, b) => a.Order.CompareTo(b.Order));
        UnlockAltitudeFrequencys.AddRange(_unlockAltitudeFrequency);
        UnlockAltitudeFrequencys.Sort((a, b) => a.Order.CompareTo(b.Order));
		
        // Rogue faiths and durations keep HashSet enumeration order and are not sorted.
        RogueUnlockFaiths.AddRange(paganFaiths);
        UnlockDurations.AddRange(unlockDurations);
        
		SandBoxUnlockFaiths.AddRange(_sandBoxUnlockFaiths);
		// Rogue durations must be unlocked; a pagan count needs at least paganCount boss faiths
		// and one of its map sizes unlocked. Example: with 2 boss faiths unlocked, counts 1 and 2
		// qualify but 3 does not.
		RogueUnlockDuration.AddRange(Config_Samsara.I.rogueDurations.Where(a => UnlockDurations.Contains(a)));
		RogueUnlockPaganCounts.AddRange(Config_Samsara.I.roguePaganCounts.Where(a => RogueUnlockFaiths.Count >= a.paganCount && a.mapSizes.Any(b => UnlockMapSizes.Contains(b))));
		// An invade intensity qualifies once any of its map sizes is unlocked.
		RogueUnlockInvadeIntensities.AddRange(Config_Samsara.I.rogueInvadeIntensities.Where(a => a.mapSizes.Any(b => UnlockMapSizes.Contains(b))));
		RogueUnlockEnvironments.AddRange(Config_Samsara.I.rogueEnvironments.Where(_environment => _environment.altitudes.Any(a => UnlockAltitudes.Contains(a)) && _environment.fertilities.Any(a => UnlockFertilitys.Contains(a) && _environment.temperatures.Any(b => UnlockTemperatures.Contains(b)))));
        UnlockPaganAbilities.AddRange(paganAbilities);
        // Abilities and events sort by their lowercase order field, not Order.
        UnlockPaganAbilities.Sort((a, b) => a.order.CompareTo(b.order));
        UnlockPaganEvents.AddRange(paganEvents);
        UnlockPaganEvents.Sort((a, b) => a.order.CompareTo(b.order));

        UIManager.Instance.GetView<UI_Samsara>().RefreshRogueUI();
		UIManager.Instance.GetView<UI_Samsara>().RefreshSandBoxUI();
	}

	public bool IsSamsara { get; set; }

	public Dictionary<Config_Faith, SpriteRenderer> FaithOutlines { get; } = new Dictionary<Config_Faith, SpriteRenderer>();
    public float outlineWidth = 4.5f;
    public float disOutlineWidth = 2f;
    private SamsaraNodeView currentHover;
    public float frequency = 0.75f;
    public float strength = 0.4f;
    private SamsaraNodeView GetHoverNode()
	{
		// No hover while another interactable UI sits above UI_Samsara on the stack.
		if (UIManager.Instance.StackTopInteractableUI is not UI_Samsara)
		{
			return null;
		}
        // Hit test at the mouse's world position; only the collider found there counts, and only
        // if it carries a SamsaraNodeView that allows highlighting.
        Collider2D collider2D = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        if (collider2D != null)
        {
            SamsaraNodeView node = collider2D.GetComponent<SamsaraNodeView>();
			if (node != null && node.CanHighlight())
			{
				return node;
			}
        }
		return null;
    }

    public void OnEnter()
	{
        IsSamsara = true;

        // A new parent object on each entry holds all node views created below.
        GameObject samsaraNodesParent = new("SamsaraNodes");
		SoundManager.Instance.SetGameSpeed(1);
        // Each entry to the map gets a fresh AbilityLinker.
        AbilityControl.AbilityLinker = new AbilityLinker();
        CheckShopUnlock();
        UIManager.Instance.StackView<UI_Samsara>(new UIRequest_Samsara());
        // Outlines are rebuilt with one instance of the outline prefab per distinct ShowPaganFaith
        // among visible nodes; Update iterates this dictionary.
        FaithOutlines.Clear();
		foreach (var node in samsaraNodes.Values)
		{
            if (node.config.isHide)
            {
                continue;
            }
            node.CreateViews(samsaraNodesParent);
            if (node.config.ShowPaganFaith != null && !FaithOutlines.ContainsKey(node.config.ShowPaganFaith))
            {
                FaithOutlines.Add(node.config.ShowPaganFaith, Instantiate(Config_Samsara.I.samsaraNodeOutline).GetComponent<SpriteRenderer>());
            }
        }
        // Camera snaps without a tween to the selected node, or to the first born-unlock node when
        // nothing is selected, at normal size.
        if (currentSelectNode == null)
		{
			SamsaraNode baseNode = samsaraNodes.Values.ToList().Find(a => a.config.isBornUnlock);
            LookAt(baseNode.view.transform.position, normalCameraSize, 0.5f, false);
        }
        else
		{
            LookAt(currentSelectNode.view.transform.position, normalCameraSize, 0.5f, false);
        }
		// The flag is read before EndNode below runs, so a value EndNode sets during this call is
		// consumed on the following entry.
		if (isReturnFromLevel)
		{
            isReturnFromLevel = false;
        }
        else
		{
            CheckUnSelectedPerform();
		}
        // A level result held over from before is applied once; EndNode clears it before its save
        // so it is not granted again.
        if (processNode != null)
        {
            EndNode(processNode, isSuccessNode, paganismStageIndex);
        }

        // Runs last so the unlock lists include any completion EndNode has just applied.
        RefreshNodeSettingUnlock();
    }

    public void CheckUnSelectedPerform()
    {
        StartCoroutine(UnSelectedPerform());
    }

	public void CheckShopUnlock()
	{
		// Opens the shop once: the first supply that has a next level and whose UpgradeCost fits
		// faithCoin sets both flags. Example: 50 coins against an UpgradeCost of 40 opens it. Once
		// unlockShop is true the loop is skipped.
		if (!unlockShop)
		{
            foreach (var supplyCfg in supplies.Keys)
            {
                if (supplyCfg.nextLevelSupply != null && faithCoin >= supplyCfg.UpgradeCost)
				{
					unlockShop = true;
					newShopTip = true;

					// The shop animation is enabled only when UI_Samsara is on the stack;
					// otherwise newShopTip alone records the unlock.
					if (UIManager.Instance.IsStackView<UI_Samsara>())
					{
						UIManager.Instance.GetView<UI_Samsara>().shopAnim.enabled = true;
					}
					break;
				}
            }
        }
    }
	private IEnumerator UnSelectedPerform()
    {
		// Input on the panel and on every node view stays blocked until the end of this pass.
		UIManager.Instance.GetView<UI_Samsara>().Interactable = false;
        foreach (var node in samsaraNodes.Values)
        {
            if (node.view != null)
            {
                node.view.Interactable = false;
            }
        }

		bool isCamereFadeDone = false;

		// Nodes flagged isNewUnlock that have a view play their unlock together; the wait ends
		// once every one has cleared the flag, which is done outside this method.
		List<SamsaraNode> newUnlockNodes = samsaraNodes.Values.ToList().FindAll(a => a.isNewUnlock && a.view != null);
		if (newUnlockNodes.Count > 0)
        {
			if (Config_Samsara.I.starShowSound != null)
            {
                SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.starShowSound);
            }
            foreach (var item in newUnlockNodes)
            {
                item.view.PlayUnlock();
            }
			yield return new WaitUntil(() => 
			{
				bool done = true;
				foreach (var item in newUnlockNodes)
				{
					if (item.isNewUnlock)
					{
						done = false;
						break;
					}
				}
                return done;
            });
        }

		// Camera position is remembered so the tour of explored nodes can return to it.
		Vector3 beforeCameraPos = Camera.main.transform.position;
		List<SamsaraNode> newExploreNodes = samsaraNodes.Values.ToList().FindAll(a => a.isNewExplore && a.view != null);
		if (newExploreNodes.Count > 0)
		{
            yield return new WaitForSeconds(0.5f);
            foreach (var node in newExploreNodes)
            {
				// The flag is reset before each LookAt because every callback writes the same
				// captured variable.
				isCamereFadeDone = false;
                LookAt(node.view.transform.position, normalCameraSize, 1.5f, true, () => isCamereFadeDone = true);
                yield return new WaitUntil(() => isCamereFadeDone);
                node.view.PlayExplore();
                if (Config_Samsara.I.unknownShowSound != null)
                {
                    SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.unknownShowSound);
                }

				// Waits for the node to drop isNewExplore, then pauses one second before moving
				// on.
				yield return new WaitUntil(() => !node.isNewExplore);
                yield return new WaitForSeconds(1);
            }
			isCamereFadeDone = false;
            LookAt(beforeCameraPos, normalCameraSize, 1.5f, true, () => isCamereFadeDone = true);
            yield return new WaitUntil(() => isCamereFadeDone);
        }

        UIManager.Instance.GetView<UI_Samsara>().Interactable = true;
        foreach (var node in samsaraNodes.Values)
        {
            if (node.view != null)
            {
                node.view.Interactable = true;
            }
        }
        // LastEndNode is cleared once the pass has finished.
        LastEndNode = null;
    }
    public void OnExit()
    { 
        IsSamsara = false;
        // Closes any selection without fading before the panel is unstacked, then saves.
        CancelNode(false);
		UIManager.Instance.UnstackView<UI_Samsara>();
        Save();
	}

    public void HighlightNode(SamsaraNode _node, bool _highlight = true, bool _isShow = true)
    {
        // Highlighting records the node and, when _isShow is set, opens the panel matching its
        // mode: rogue, sandbox or normal.
        if (_highlight)
        {
            currentHighlightNode = _node;
            currentHighlightNode.view.IsHighlight = true;
            if (_isShow)
			{
                if (_node.config.isRogue)
                {
                    UIManager.Instance.GetView<UI_Samsara>().SetRogueUIActive(true);
                }
                else if (_node.config.isSandBox)
                {
                    UIManager.Instance.GetView<UI_Samsara>().SetSandBoxUIActive(true);
                }
                else
                {
					UIManager.Instance.GetView<UI_Samsara>().SetNodeUIActive(true);
                }
            }
        }
        else if (currentHighlightNode == _node)
        {
            currentHighlightNode.view.IsHighlight = false;
            currentHighlightNode = null;
            if (currentSelectNode != _node)
            {
				if (_node.config.isRogue)
                {
                    UIManager.Instance.GetView<UI_Samsara>().SetRogueUIActive(false);
                }
                else if (_node.config.isSandBox)
                {
                    UIManager.Instance.GetView<UI_Samsara>().SetSandBoxUIActive(false);
                }
                else
				{
					UIManager.Instance.GetView<UI_Samsara>().SetNodeUIActive(false);
				}
            }
        }
    }
	/// <summary>
	/// True only while a tween that moves the camera position runs; zoom-only tweens leave it
	/// unchanged.
	/// </summary>
	public bool IsCameraFading { get; set; }
    Sequence m_lootAtTween;
	public void LookAt(Vector3? _pos, float _size, float _time, bool _isFade, Action _onEnd = null)
	{
		if (_isFade)
		{
			// A running tween is killed first; killing fires its OnKill, so an interrupted
			// caller's _onEnd still runs.
			m_lootAtTween?.Kill();
			m_lootAtTween = DOTween.Sequence();
			float value = 0;
			float startSize = Camera.main.orthographicSize;
			// Tweens a 0–1 value with OutQuart and lerps the size from wherever it started, so a
			// zoom begun mid-tween continues smoothly.
			m_lootAtTween.Append(DOTween.To(() => value, a => value = a, 1, _time).SetEase(Ease.OutQuart).OnUpdate(() =>
			{
				Camera.main.orthographicSize = Mathf.Lerp(startSize, _size, value);
			}));
			if (_pos != null)
            {
				IsCameraFading = true;
				// Depth is pinned at -10 whatever z the target had.
				m_lootAtTween.Join(Camera.main.transform.DOMove(new Vector3(_pos.Value.x, _pos.Value.y, -10), _time).SetEase(Ease.OutQuart));
			}
			// OnKill runs both when the sequence completes and auto-kills and when it is killed
			// early, so the callback and the IsCameraFading reset happen in either case.
			m_lootAtTween.OnKill(() =>
			{
                if (_pos != null)
                {
					IsCameraFading = false;
				}
				_onEnd?.Invoke();
			});
			m_lootAtTween.Play();
		}
		else
		{
			// The instant path applies size and position directly and calls _onEnd before
			// returning.
			Camera.main.orthographicSize = _size;
			if (_pos != null)
			{
                Camera.main.transform.position = new Vector3(_pos.Value.x, _pos.Value.y, -10);		
            }
            _onEnd?.Invoke();
		}
    }

    public void SelectNode(SamsaraNode _node, Action _onEnd = null, bool _isFade = true)
    {
        // Ignored while another node is selected.
        if (currentSelectNode != null)
        {
            return;
		}
        currentSelectNode = _node;
        currentSelectNode.view.IsSelected = true;
        // Selecting zooms to half the normal size, centred on the node.
        LookAt(currentSelectNode.view.transform.position, normalCameraSize / 2, 0.5f, _isFade, _onEnd);
        UIManager.Instance.GetView<UI_Samsara>().SetStarActive(true);
		// When a fresh completion has a first-clear or new-star animation to play, the panel stays
		// hidden and SelectNodePerform opens or closes it afterwards.
		bool isStarShow = currentSelectNode.isNewCompleted && (currentSelectNode.isFirstCompleted || _node.isNewStars.Any(a => a.value));
        HighlightNode(_node, true, !isStarShow);
		if (!isStarShow)
		{
            OpenNodeUI(_node);
		}
		// Toggles are set without notify, so their listeners do not fire here.
		UIManager.Instance.GetView<UI_Samsara>().toggle_CustomMode.SetIsOnWithoutNotify(currentSelectNode.config.isRogue);
		UIManager.Instance.GetView<UI_Samsara>().toggle_SandBoxMode.SetIsOnWithoutNotify(currentSelectNode.config.isSandBox);
		stage = Stage.NodeDetail;
        // Any earlier perform is stopped so only one runs at a time.
        if (selectNodePerformCoroutine != null)
		{
            StopCoroutine(selectNodePerformCoroutine);
        }
        selectNodePerformCoroutine = StartCoroutine(SelectNodePerform(_node));
	}

	public Coroutine selectNodePerformCoroutine;

    public SamsaraNode SelectNodePerformNode { get; set; }
    private IEnumerator SelectNodePerform(SamsaraNode _node)
    {
		SelectNodePerformNode = _node;
		// Animations wait for the camera move to finish.
		yield return new WaitUntil(() => !IsCameraFading);
		if (SelectNodePerformNode == null)
		{
			yield break;
		}
		// Steps run in a fixed order: first-completion animation, new stars, plant animation,
		// full-star effect, reward popup, then the panel decision.
		if (SelectNodePerformNode.isNewCompleted)
		{
			bool isFirstCompleted = false;
			bool isNewStar = false;
			if (SelectNodePerformNode.isFirstCompleted)
			{
				isFirstCompleted = true;
				SelectNodePerformNode.view.PlayCompleted();
				// The flag is cleared outside this method when the completion animation ends.
				yield return new WaitUntil(() => !SelectNodePerformNode.isFirstCompleted);
			}
			foreach (var newStar in SelectNodePerformNode.isNewStars)
			{
				if (newStar.value)
				{
					isNewStar = true;
                    // Each star's key picks its slot in nodeSelectedStars; its flag is cleared on
                    // animation frame 2, and stars start 0.5 seconds apart.
                    Anim_Frame star = UIManager.Instance.GetView<UI_Samsara>().nodeSelectedStars[newStar.key];
					star.gameObject.SetActive(true);
					star.PlayAnimation("Show", false, false, new List<FrameAnimEvent>()
					{
						new FrameAnimEvent(2, () => {
							newStar.value = false;
						}),
					});
					if (Config_Samsara.I.rateStarsSound != null)
					{
						SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.rateStarsSound);
                    }
					yield return new WaitForSeconds(0.5f);
                }
			}
			// Waits until every star flag has been cleared by its frame event.
			yield return new WaitUntil(() => 
			{
                bool isEnd = true;
                foreach (var newStar in SelectNodePerformNode.isNewStars)
                {
                    if (newStar.value)
                    {
                        isEnd = false;
                        break;
                    }
                }
                return isEnd;
            });
			
			if (SelectNodePerformNode.plantStage != 0)
			{
				if (Config_Samsara.I.ratePlantSound != null)
				{
					SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.ratePlantSound);
				}
				UIManager.Instance.GetView<UI_Samsara>().PlayPlantAnim();
                // Waits until plantStage is reset to 0 outside this method.
                yield return new WaitUntil(() => SelectNodePerformNode.plantStage == 0);
            }
			SelectNodePerformNode.isNewCompleted = false;
			// The full-star effect plays at three or more stars.
			if (SelectNodePerformNode.completeStar >= 3)
			{
				bool isFullStarDone = false;
				SelectNodePerformNode.view.PlayFullStar(() => { isFullStarDone = true; });
				yield return new WaitUntil(() => isFullStarDone);
			}
			if (SelectNodePerformNode.isFirstReceiveReward)
			{
				bool isCloseRewardPopup = false;
				if (Config_Samsara.I.rewardShowSound != null)
				{
					SoundManager.Instance.PlaySoundEffect(Config_Samsara.I.rewardShowSound);
				}
                UIManager.Instance.StackView<UI_RewardPopup>(new UIRequest_RewardPopup() 
				{ 
					GodIcon = SelectNodePerformNode.config.GodIcon,
					SupplyIcon = SelectNodePerformNode.config.SupplyIcon, 
					Title = SelectNodePerformNode.config.GetRewardDes().Text,
					OnConfirm = () =>
					{
						isCloseRewardPopup = true;
                        UIManager.Instance.UnstackView<UI_RewardPopup>();
					}
				});
                // The popup's confirm both unstacks it and releases this wait, so the reward flag
                // is cleared only after confirmation.
                yield return new WaitUntil(() => isCloseRewardPopup);
				SelectNodePerformNode.isFirstReceiveReward = false;
            }
			// A first completion closes the node, and CancelNode then starts the unlock pass; a
			// new star reopens the panel SelectNode kept hidden.
			if (isFirstCompleted)
			{
                CancelNode();
            }
			else if (isNewStar)
			{
				OpenNodeUI(_node);
            }
        }
		
		// Clearing this leaves SkipSelectNodePerform nothing to do.
		SelectNodePerformNode = null;
		I.CheckShopUnlock();
    }


	public void OpenNodeUI(SamsaraNode _node)
	{
		// Rogue and normal nodes also show the option panel, while sandbox nodes show the
		// save-data panel instead.
		if (_node.config.isRogue)
        {
			UIManager.Instance.GetView<UI_Samsara>().SetRogueUIActive(true);
			UIManager.Instance.GetView<UI_Samsara>().SetOptionUIActive(true);
		}
		else if (_node.config.isSandBox)
		{
			UIManager.Instance.GetView<UI_Samsara>().SetSandBoxUIActive(true);
            UIManager.Instance.GetView<UI_Samsara>().SetSandBoxSaveDataUIActive(true);
		}
		else
		{
			UIManager.Instance.GetView<UI_Samsara>().SetNodeUIActive(true);
			UIManager.Instance.GetView<UI_Samsara>().SetOptionUIActive(true);
        }
    }

	public void SkipSelectNodePerform()
	{
        // Does nothing unless a perform is active; otherwise it stops the coroutine and forces
        // every pending flag to its end state.
        if (SelectNodePerformNode != null)
        {
            StopCoroutine(selectNodePerformCoroutine);
            if (SelectNodePerformNode.isNewCompleted)
            {
				SelectNodePerformNode.isFirstCompleted = false;
				SelectNodePerformNode.isFirstReceiveReward = false;
                // Views are refreshed so the skipped animations' end state shows, and the result
                // is saved.
                SelectNodePerformNode.view.RefreshStageView();
                SelectNodePerformNode.view.RefreshFullStar();
                SelectNodePerformNode.plantStage = 0;
                SelectNodePerformNode.isNewCompleted = false;
                foreach (var item in SelectNodePerformNode.isNewStars)
                {
                    item.value = false;
                }
                Save();
            }
            SelectNodePerformNode = null;
            I.CheckShopUnlock();
        }
    }

    public void EnterSandBoxWorld()
    {
		// Without thumb data there is no saved world, so a new level is built through ProcessNode;
		// otherwise the stored world is loaded and processNode records the sandbox node.
		if (currentSandBoxWorld.LoadThumbData() == null)
        {
            ProcessNode();
		}
		else
        {
            Game.I.LoadWorld(currentSandBoxWorld);
            processNode = SandBoxNode.config;
        }
    }

    public void ProcessNode()
    {
        // Requires a selected node.
        ProcessNodeData processNodeData = new ProcessNodeData(currentSelectNode.config);
		// Gods are passed in selection-index order, supplies in dictionary key order.
		List<Config_God> gods = selectGods.OrderBy(a => a.Value).Select(a => a.Key).ToList();
		List<Config_Supply> supplies = selectSupplies.Keys.ToList();;

        if (processNodeData.isRogue)
        {
            // Refreshed first so the rogue settings and their fallbacks reflect the latest
            // completions.
            RefreshNodeSettingUnlock();
            processNodeData.duration = RogueDuration;
            processNodeData.paganCount = RoguePaganCount;
            processNodeData.invadeIntensity = RogueInvadeIntensity;
            processNodeData.environment = RogueEnvironment;

            // A shuffled copy of the boss faith pool, cut to the chosen pagan count.
            processNodeData.paganFaiths = RogueUnlockFaiths.GetNewShuffleList(random).Take(RoguePaganCount.paganCount).ToList();
            // The map size must be unlocked and allowed by the duration, the pagan count and the
            // intensity; one of these is then picked at random.
            processNodeData.mapSize = UnlockMapSizes.Where(a => RogueDuration.mapSizes.Contains(a)).
                Where(a => RoguePaganCount.mapSizes.Contains(a)).
                Where(a => RogueInvadeIntensity.mapSizes.Contains(a)).Random(random);
            // Amplitudes are limited to the environment's unlocked options; frequencies are drawn
            // from all unlocked ones.
            processNodeData.temperatureAmplitude = processNodeData.environment.temperatures.Where(a => UnlockTemperatures.Contains(a)).Random(random);
            processNodeData.temperatureFrequency = UnlockTemperatureFrequencys.Random(random);
            processNodeData.fertilityAmplitude = processNodeData.environment.fertilities.Where(a => UnlockFertilitys.Contains(a)).Random(random);
            processNodeData.fertilityFrequency = UnlockFertilityFrequencys.Random(random);
            processNodeData.altitudeAmplitude = processNodeData.environment.altitudes.Where(a => UnlockAltitudes.Contains(a)).Random(random);
            processNodeData.altitudeFrequency = UnlockAltitudeFrequencys.Random(random);
        }
        if (processNodeData.isSandBox)
        {
            RefreshNodeSettingUnlock();
            processNodeData.mapSize = SandBoxMapSize;
            processNodeData.temperatureAmplitude = SandBoxTemperature;
            processNodeData.temperatureFrequency = SandBoxTemperatureFrequency;
            processNodeData.fertilityAmplitude = SandBoxFertility;
            processNodeData.fertilityFrequency = SandBoxFertilityFrequency;
            processNodeData.altitudeAmplitude = SandBoxAltitude;
            processNodeData.altitudeFrequency = SandBoxAltitudeFrequency;
            // Sandbox levels start with no gods or supplies; these are local copies, so the saved
            // selections stay intact.
            gods.Clear();
            supplies.Clear();
        }
        Game.I.LoadLevel(currentSelectNode.config, processNodeData, gods, supplies);
    }

    public void CancelNode(bool _isFade = true, Action _onEnd = null)
    {
        if (currentSelectNode != null)
        {
            UIManager.Instance.GetView<UI_Samsara>().SetStarActive(false, _isFade);
            UIManager.Instance.GetView<UI_Samsara>().SetOptionUIActive(false, _isFade);
            UIManager.Instance.GetView<UI_Samsara>().SetSandBoxSaveDataUIActive(false, _isFade);
            
            currentSelectNode.view.IsSelected = false;
            // Zooms back to normal without moving the camera; when done it runs the caller's
            // callback, then the unlock pass.
            LookAt(null, normalCameraSize, 0.5f, _isFade, () => 
			{ 
				_onEnd?.Invoke();
                CheckUnSelectedPerform();
            });
            // The node is kept before currentSelectNode is nulled so HighlightNode can close its
            // panel.
            SamsaraNode _node = currentSelectNode;
            currentSelectNode = null;
            HighlightNode(_node, false);
            stage = Stage.Idle;
			
			if (_node.config.isRogue)
            {
				// These toggles are set with notify, unlike in SelectNode.
				UIManager.Instance.GetView<UI_Samsara>().toggle_CustomMode.isOn = false;
			}
            if (_node.config.isSandBox)
            {
                UIManager.Instance.GetView<UI_Samsara>().toggle_SandBoxMode.isOn = false;
			}
			// Any selection animation still pending is finished at once and saved.
			SkipSelectNodePerform();
        }
    }

	/// <summary>
	/// Set by EndNode for normal nodes and cleared at the end of UnSelectedPerform.
	/// </summary>
	public SamsaraNode LastEndNode { get; set; }
    public void EndNode(Config_SamsaraNode _node, bool _isSuccuss, int _paganismStageIndex)
	{
		runningLevelSaveDataName = null;
		// The node is looked up by grid position, so the config must match a node in samsaraNodes.
		SamsaraNode node = samsaraNodes.GetValueOrDefault(_node.position);

		if (node.config.isSandBox)
		{
			SelectNode(node, _isFade: false);
			UIManager.Instance.GetView<UI_Samsara>().toggle_SandBoxMode.isOn = true;
		}
		
		else if (node.config.isRogue)
        {
			SelectNode(node, _isFade: false);
			UIManager.Instance.GetView<UI_Samsara>().toggle_CustomMode.isOn = true;
			// Rogue runs earn the coin bonus whether won or lost.
			faithCoin += faithCoinAdditionReward;
			if (_isSuccuss)
			{
                winningStreaks.Modify(rogueConfig, 1);
            }
			else
			{
				// A loss resets only an existing entry and creates no zero entry.
				if (winningStreaks.ContainsKey(rogueConfig)) 
				{
					winningStreaks[rogueConfig] = 0;
				}
			}
			
			UIManager.Instance.GetView<UI_Samsara>().RefreshRogueResult();
		}
		else
		{
			isReturnFromLevel = true;
			LastEndNode = node;
			if (_isSuccuss)
			{
				// Stars are 3 minus the stage index: index 0 gives 3 and index 2 gives 1.
				node.Complete(3 - _paganismStageIndex);
				// Each of the four neighbour cells that holds a node is unlocked; empty cells are
				// skipped.
				FOUR_DIRS.ForEach(a =>
				{
					SamsaraNode neighborNode = samsaraNodes.GetValueOrDefault(node.config.position + a);
					if (neighborNode != null)
					{
						neighborNode.Unlock();
					}
				});
				foreach (var exploreNodeCfg in node.config.exploreNodes)
				{
					samsaraNodes.GetValueOrDefault(exploreNodeCfg.position).Explore();
				}
			}
			// The node is selected after the result is applied, so its selection perform runs on
			// the updated state.
			SelectNode(node, _isFade: false);
			faithCoin += faithCoinAdditionReward;
		}

		// The coin bonus and the level result are cleared once granted so loading a save cannot pay them twice.
		faithCoinAdditionReward = 0;
		processNode = null;
        Save();
    }

	public void SelectSupply(Config_Supply _supply, int _index)
	{
		// Dictionary.Add throws on a duplicate, so a supply can be selected only once; the index
		// is its slot.
		selectSupplies.Add(_supply, _index);
		currentSupplyPoint += _supply.Cost;
	}

	public void CancelSelectSupply(Config_Supply _supply)
	{
		selectSupplies.Remove(_supply);
        currentSupplyPoint -= _supply.Cost;
    }

    public void SelectGod(Config_God _god, int _index)
    {
        // Selecting marks the god's entry false and spends one point.
        gods[_god] = false;
        selectGods.Add(_god, _index);
		currentGodPoint++;
    }

    public void CancelSelectGod(Config_God _god)
    {
        selectGods.Remove(_god);
		currentGodPoint--;
	}

	/// <summary>
	/// Spends UpgradeCost and swaps the supply for its next level, marked true. A selected supply
	/// is deselected first, refunding its Cost, so the new level is unselected. nextLevelSupply
	/// must not already be a key, as Add throws on duplicates.
	/// </summary>
	public void UpgradeSupply(Config_Supply _supply)
	{
		faithCoin -= _supply.UpgradeCost;
		supplies.Remove(_supply);
		if (selectSupplies.ContainsKey(_supply))
		{
			CancelSelectSupply(_supply);
        }

        supplies.Add(_supply.nextLevelSupply, true);

		Save();
	}

	public int GetRogueFaithCoinReward(RogueConfig _rogueConfig)
	{
		// Sums the modifier of each setting present and applies the total to 0; missing settings
		// add nothing.
		ValueModifier valueModifier = new();
		if (_rogueConfig.duration != null)
		{
			valueModifier += _rogueConfig.duration.rogueFaithCoinValueModifier;

		}
		if (_rogueConfig.paganCount != null)
		{
			valueModifier += _rogueConfig.paganCount.faithCoinModifier;

		}
		if (_rogueConfig.invadeIntensity != null)
		{
			valueModifier += _rogueConfig.invadeIntensity.faithCoinModifier;

		}
		if (_rogueConfig.environment != null)
		{
			valueModifier += _rogueConfig.environment.faithCoinModifier;
		}
		return valueModifier.Modify(0);
	}

	/// <summary>
	/// Save format: configs become strings through Serialize, dictionaries become key-value lists
	/// that JsonUtility can write, and the current sandbox world becomes an index.
	/// </summary>
	[Serializable]
	public class Data
	{
		public List<SerializableKeyValue<Vector2Int, string>> samsaraNodes;
		public string currentHighlightNode;
		public string currentSelectNode;
		public int currentGodPoint;
        public List<SerializableKeyValue<string, bool>> gods;
        public List<SerializableKeyValue<string, int>> selectGods;
        public List<SerializableKeyValue<string, bool>> supplies;
        public List<SerializableKeyValue<string, int>> selectSupplies;
        public List<SerializableData<RogueConfig.Data, int>> winningStreaks;
		public List<SandBoxWorld> sandBoxSaveDatas;
		/// <summary>
		/// IndexOf gives -1 when no sandbox world is current.
		/// </summary>
		public int currentSandBoxWorld;
		public List<string> unlockArtifacts;
		public int faithCoin;
		public bool unlockShop;
		public bool newShopTip;
		public string runningLevelSaveDataName;
		public bool runningLevelIsSandBox;
		public string processNode;
		public bool isSuccessNode;
		public int paganismStageIndex;
		public int faithCoinAdditionReward;
		public RogueConfig.Data rogueConfig;
		public string rogueDuration;
        public string rogueInvadeIntensity;
        public string roguePaganCount;
        public string rogueEnvironment;
		public string sandBoxMapSize;
		public string sandBoxTemperature;
        public string sandBoxTemperatureFrequency;
        public string sandBoxFertility;
        public string sandBoxFertilityFrequency;
        public string sandBoxAltitude;
        public string sandBoxAltitudeFrequency;
    }
	/// <summary>
	/// Idle by default; SelectNode switches to NodeDetail and CancelNode back to Idle.
	/// </summary>
	public Stage stage = 0;

	public enum Stage
	{
		Idle,
		NodeDetail,
	}

    public void Save()
	{
        Data data = new()
        {
			samsaraNodes = samsaraNodes.Select(a => new SerializableKeyValue<Vector2Int, string>(a.Key, a.Value.Serialize())).ToList(),
			currentHighlightNode = currentHighlightNode?.config?.Serialize(),
            currentSelectNode = currentSelectNode?.config?.Serialize(),
			currentGodPoint = currentGodPoint,
			gods = gods.Select(a => new SerializableKeyValue<string, bool>(a.Key.Serialize(), a.Value)).ToList(),
			selectGods = selectGods.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList(),
			supplies = supplies.Select(a => new SerializableKeyValue<string, bool>(a.Key.Serialize(), a.Value)).ToList(),
			selectSupplies = selectSupplies.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList(),
			winningStreaks = winningStreaks.Select(a => new SerializableData<RogueConfig.Data, int>(a.Key.Serialize(), a.Value)).ToList(),
			sandBoxSaveDatas = sandBoxWorlds,
			currentSandBoxWorld = sandBoxWorlds.IndexOf(currentSandBoxWorld),
			unlockArtifacts = unlockArtifacts.Select(a => a.Serialize()).ToList(),
			faithCoin = faithCoin,
            unlockShop = unlockShop,
            newShopTip = newShopTip,
            runningLevelSaveDataName = runningLevelSaveDataName,
            runningLevelIsSandBox = runningLevelIsSandBox,
            processNode = processNode?.Serialize(),
            isSuccessNode = isSuccessNode,
			paganismStageIndex = paganismStageIndex,
			faithCoinAdditionReward = faithCoinAdditionReward,
            rogueConfig = rogueConfig.Serialize(),
			rogueDuration = rogueDuration.Serialize(),
            rogueInvadeIntensity = rogueInvadeIntensity.Serialize(),
            roguePaganCount = roguePaganCount.Serialize(),
            rogueEnvironment = rogueEnvironment.Serialize(),
			sandBoxMapSize = sandBoxMapSize.Serialize(),
            sandBoxTemperature = sandBoxTemperature.Serialize(),
			sandBoxTemperatureFrequency = sandBoxTemperatureFrequency.Serialize(),
			sandBoxFertility = sandBoxFertility.Serialize(),
			sandBoxFertilityFrequency = sandBoxFertilityFrequency.Serialize(),
			sandBoxAltitude = sandBoxAltitude.Serialize(),
			sandBoxAltitudeFrequency = sandBoxAltitudeFrequency.Serialize(),
		};

        // User data is refreshed before the file is written.
        Game.I.RefreshUserDate();
        // The file name matches the one Load reads.
        FileIO.Save(Game.I.GetSavePath("Samsara07"), JsonUtility.ToJson(data));
    }

	public void Load()
	{
        // Without a save file the state is left as is, but the unlock lists are still rebuilt
        // below.
        if (FileIO.CheckFileExists(Game.I.GetSavePath("Samsara07")))
        {
            Data data = JsonUtility.FromJson<Data>(FileIO.Load(Game.I.GetSavePath("Samsara07")));
            // Nodes are rebuilt from the current config table, so configured nodes missing from
            // the save are created, and saved entries without a config are ignored.
            samsaraNodes.Clear();
			Dictionary<Vector2Int, string> tmpNodeDatas = data.samsaraNodes.ToDictionary(a => a.key, a => a.value);
            foreach (var config in ConfigTables.I.samsaraNodes)
            {
				SamsaraNode node = new(config);
                samsaraNodes.Add(config.position, node);
                string nodeData = tmpNodeDatas.GetValueOrDefault(config.position);
                if (nodeData != null)
                {
                    node.Deserialize(nodeData);
                }
				else if (FOUR_DIRS.Any(a =>
				{
					SamsaraNode neighborNode = samsaraNodes.GetValueOrDefault(a + config.position);
                    return neighborNode != null && neighborNode.IsComplete;
				}) || node.config.isBornUnlock)
                {
                    node.Unlock();
                }
            }
			Config_SamsaraNode tmpHighlightNodeCfg = data.currentHighlightNode.Deserialize<Config_SamsaraNode>();
            if (tmpHighlightNodeCfg != null)
			{
				currentHighlightNode = samsaraNodes.GetValueOrDefault(tmpHighlightNodeCfg.position);
            }
			Config_SamsaraNode tmpCurrentSelectNodeCfg = data.currentSelectNode.Deserialize<Config_SamsaraNode>();
			currentGodPoint = data.currentGodPoint;
			gods = data.gods.ToDictionary(a => a.key.Deserialize<Config_God>(), a => a.value);
			// Selections are kept only for gods and supplies still owned.
			selectGods = data.selectGods.Where(a => gods.ContainsKey(a.key.Deserialize<Config_God>())).ToDictionary(a => a.key.Deserialize<Config_God>(), a => a.value);
			supplies = data.supplies.ToDictionary(a => a.key.Deserialize<Config_Supply>(), a => a.value);
			selectSupplies = data.selectSupplies.Where(a => supplies.ContainsKey(a.key.Deserialize<Config_Supply>())).ToDictionary(a => a.key.Deserialize<Config_Supply>(), a => a.value);
			winningStreaks = data.winningStreaks.ToDictionary(a => global::RogueConfig.Deserialize(a.value1), a => a.value2);
			sandBoxWorlds = data.sandBoxSaveDatas;
			// The index is range-checked; -1 or a stale index leaves currentSandBoxWorld
			// unchanged.
			if (data.currentSandBoxWorld >= 0 && data.currentSandBoxWorld < sandBoxWorlds.Count)
			{
				currentSandBoxWorld = sandBoxWorlds[data.currentSandBoxWorld];
			}
			unlockArtifacts = data.unlockArtifacts.Select(a => a.Deserialize<Config_Artifact>()).ToHashSet();
			// Supply points are rebuilt from costs, while god points come straight from the file.
			currentSupplyPoint = selectSupplies.Sum(a => a.Key.Cost);
            faithCoin = data.faithCoin;
            unlockShop = data.unlockShop;
            newShopTip = data.newShopTip;
            runningLevelSaveDataName = data.runningLevelSaveDataName;
            runningLevelIsSandBox = data.runningLevelIsSandBox;
            processNode = data.processNode.Deserialize<Config_SamsaraNode>();
            isSuccessNode = data.isSuccessNode;
			paganismStageIndex = data.paganismStageIndex;
			faithCoinAdditionReward = data.faithCoinAdditionReward;
            rogueConfig = global::RogueConfig.Deserialize(data.rogueConfig);
			rogueDuration = data.rogueDuration.Deserialize<Config_NodeSetting_Duration>();
            rogueInvadeIntensity = data.rogueInvadeIntensity.Deserialize<Config_NodeSetting_InvadeIntensity>();
            roguePaganCount = data.roguePaganCount.Deserialize<Config_NodeSetting_PaganCount>();
            rogueEnvironment = data.rogueEnvironment.Deserialize<Config_NodeSetting_Environment>();
			sandBoxMapSize = data.sandBoxMapSize.Deserialize<Config_NodeSetting_MapSize>();
            sandBoxTemperature = data.sandBoxTemperature.Deserialize<Config_NodeSetting_Amplitude_Temperature>();
			sandBoxTemperatureFrequency = data.sandBoxTemperatureFrequency.Deserialize<Config_NodeSetting_Frequency_Temperature>();
			sandBoxFertility = data.sandBoxFertility.Deserialize<Config_NodeSetting_Amplitude_Fertility>();
			sandBoxFertilityFrequency = data.sandBoxFertilityFrequency.Deserialize<Config_NodeSetting_Frequency_Fertility>();
			sandBoxAltitude = data.sandBoxAltitude.Deserialize<Config_NodeSetting_Amplitude_Altitude>();
			sandBoxAltitudeFrequency = data.sandBoxAltitudeFrequency.Deserialize<Config_NodeSetting_Frequency_Altitude>();
		}
		// Runs with or without a save so the unlock lists and mode panels match the loaded nodes.
		RefreshNodeSettingUnlock();
    }
}
