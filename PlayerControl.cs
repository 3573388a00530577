/*
 * Holds the player's side of a level as one instance reached through I: camera focus and zoom, the
 * distance bands that choose which render layers show, power per god, the god abilities and
 * artifacts that are held or on offer, and the save form of all of it. Create has to run first,
 * because it sets I, the camera and the maximum zoom that the distance checks and camera setters
 * read. OnLevelGenerateStart then seeds power, the artifact pool and starting abilities for a
 * normal level, and OnLevelLoadCompleted rebuilds abilities for the sandbox. LogicUpdate prunes
 * collected items and, outside the sandbox, refills power and drives ability cycle updates. Offers
 * are rolled by rarity weight, kept in the curChoose lists until picked, and turned into instances
 * whose counter-issued ids let Serialize and Deserialize relink lists to dictionary entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameModules.SoundModule;
using ProtoBuf;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = System.Random;

/// <summary>
/// Plain class with no engine base type, so it gets no Unity callbacks; Create, the level hooks and
/// LogicUpdate are each called from outside.
/// </summary>
public class PlayerControl
{
    public static PlayerControl I { get; set; }
    public Camera mainCamera;
    public AudioListener audioListener;
    /// <summary>
    /// Raised after an ability or artifact is activated, removed, upgraded or downgraded, and once
    /// at the end of Deserialize.
    /// </summary>
    public event Action onAbilityChange;
    public Vector3 MouseWorldPos
    {
        // Casts the mouse ray onto the plane y = 0 and snaps each axis down to a 0.02 step: x =
        // 1.237 gives floor(61.85) = 61, so 1.22, and x = -1.237 gives floor(-61.85) = -62, so
        // -1.24. When the ray misses the plane the result is Vector3.zero, which reads the same as
        // a real hit at the origin.
        get
        {
            Ray ray = I.mainCamera.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            if (plane.Raycast(ray, out float r))
            {
                Vector3 point = ray.GetPoint(r);
                float interval = 0.02f;
                return new Vector3(Mathf.Floor(point.x / interval) * interval, Mathf.Floor(point.y / interval) * interval, Mathf.Floor(point.z / interval) * interval);
            }
            return Vector3.zero;
        }
    }
    public Vector2Int MouseCellPos
    {
        get
        {
            // Rounds to the nearest whole unit and maps world x and z to cell x and y, so a missed
            // ray gives cell (0, 0).
            Vector3Int v = Vector3Int.RoundToInt(MouseWorldPos);
            return new Vector2Int(v.x, v.z);
        }
    }
    public MapGrid MouseMapGrid
    {
        get
        {
            return Map.I.GetMapGridWithPos(MouseCellPos);
        }
    }
    
    public float CameraMinDistance
    {
        get
        {
            return Config_Level.I.cameraMinDistance;
        }
    }
    /// <summary>
    /// Set once in Create from the map size and camera lens; IsThumb and the first zoom read it.
    /// </summary>
    public float CameraMaxDistance { get; set; }
    public float CameraDistance
    {
        get
        {
            return cameraDistance;
        }
        // The setter moves the camera rig and then rebuilds shadow distance and layer masks,
        // applying no range limit itself; writing cameraDistance directly skips both refreshes.
        set
        {
            cameraDistance = value;
            RefreshCameraPos();
            I.RefreshDistanceView();
        }
    }
    public Vector3 CameraFocusPos
    {
        get
        {
            return cameraFocusPos;
        }
        set
        {
            // Flattens the focus to y = 0, then clamps x to the map's x range and z to the map's y
            // range, since the grid's y axis runs along world z as in MouseCellPos; with bounds
            // (0,0)..(64,48), a focus of (70, 5, -3) becomes (64, 0, 0).
            cameraFocusPos = new Vector3(value.x, 0, value.z);
            cameraFocusPos.x = Mathf.Clamp(cameraFocusPos.x, Map.I.BoundsInt.min.x, Map.I.BoundsInt.max.x);
            cameraFocusPos.z = Mathf.Clamp(cameraFocusPos.z, Map.I.BoundsInt.min.y, Map.I.BoundsInt.max.y);
            RefreshCameraPos();
        }
    }
    /// <summary>
    /// Places the camera's parent CameraDistance back along the camera's forward from the focus, so
    /// the camera's own tilt is untouched; focus (10,0,10), forward (0,-0.707,0.707) and distance
    /// 20 give (10, 14.14, -4.14).
    /// </summary>
    private void RefreshCameraPos()
    {
        I.mainCamera.transform.parent.position = CameraFocusPos - I.mainCamera.transform.forward * CameraDistance;
        if (I.audioListener != null)
        {
            // The listener sits on the same line at CameraDistance scaled by audioListenerRatio,
            // so a ratio of 0.5 puts it 10 back in the example above; the value is assigned as
            // localPosition, in its parent's space.
            float listenerDistance = CameraDistance * Config_Level.I.audioListenerRatio;
            I.audioListener.transform.localPosition = CameraFocusPos - I.mainCamera.transform.forward * listenerDistance;
        }
    }
    public CameraShake CameraShake { get; set; }
    /// <summary>
    /// CurrentReadableUnit casts this value and yields null when it is unset or not a UnitBase.
    /// </summary>
    public IReadable CurrentReadable { get; set; }
    public UnitBase CurrentReadableUnit
    {
        get
        {
            return CurrentReadable as UnitBase;
        }
    }

    /// <summary>
    /// Picks and rerolls left; the Choose methods spend the select counts, and a fresh offer roll
    /// resets the refresh counts.
    /// </summary>
    public int remainAbilitySelectTimes;
    public int remainArtifctSelectTimes;
    public int remainAbilityRefreshTimes;
    public int remainArtifctRefreshTimes;
    /// <summary>
    /// God whose abilities GetRandomGodAbilities draws from; while it is null, no offer is rolled.
    /// </summary>
    public Config_God curChooseAbilityGod;
    /// <summary>
    /// Readables gathered by the player; LogicUpdate removes any that stop being valid.
    /// </summary>
    public List<IReadable> collectReadables = new List<IReadable>();
    /// <summary>
    /// Current power per god; GodPowerModify ignores gods missing here, so only gods added to this
    /// map gain or spend power.
    /// </summary>
    public Dictionary<Config_God, float> godPowers = new Dictionary<Config_God, float>();
    /// <summary>
    /// Counters that only increase, handing out ability ids, artifact ids and artifact order; they
    /// are saved, so ids issued after a load continue past the loaded ones.
    /// </summary>
    public int orderCounter = 1;
    public int abilityIdCounter = 1;
    public int artifactIdCounter = 1;
    /// <summary>
    /// Pending ability offer; while it is non-empty, GetRandomGodAbilities keeps it unless asked to
    /// refresh.
    /// </summary>
    public List<Config_GodAbility> curChooseAbilities = new List<Config_GodAbility>();
    /// <summary>
    /// Every held GodAbility by id; currentGodAbilities holds the same objects in activation order,
    /// and the save links the two by id.
    /// </summary>
    public Dictionary<int, GodAbility> godAbilitiyDict = new Dictionary<int, GodAbility>();
    public Dictionary<int, Artifact> artifactDict = new Dictionary<int, Artifact>();
    public List<GodAbility> currentGodAbilities = new List<GodAbility>();
    public List<Artifact> currentArtifacts = new List<Artifact>();
    public List<Config_Artifact> curChooseArtifacts = new List<Config_Artifact>();
    /// <summary>
    /// Keyed by the base ability of each held active ability; each value pairs that main ability
    /// with the passives whose ExclusiveAbility is that key.
    /// </summary>
    public Dictionary<Config_GodAbility, GodAbilityFactions> abilityFactionsDict = new Dictionary<Config_GodAbility, GodAbilityFactions>();
    /// <summary>
    /// Artifacts not held yet; filled from the whole table at level start, shrunk on activation and
    /// refilled on release.
    /// </summary>
    public List<Config_Artifact> remainArtifacts = new List<Config_Artifact>();
    /// <summary>
    /// Given the live ability list each logic update and calls CycleUpdate on the abilities it
    /// selects for the current logic hour; saved whole in Data.
    /// </summary>
    public DynamicListTicker godAbilityUpdateTicker = new DynamicListTicker();
    /// <summary>
    /// Artifacts already shown in earlier rerolls of the current offer; a fresh roll clears it.
    /// </summary>
    public List<Config_Artifact> ignoreArtifacts = new List<Config_Artifact>();
    /// <summary>
    /// Whether the detail tilemaps are the shown layer, and the fade tween that switches between
    /// views; RefreshDistanceView uses both so it acts only when the state flips.
    /// </summary>
    public bool isShowNearView;
    public Tween showNearViewTween;
    /// <summary>
    /// Backing fields; writing them directly skips repositioning the camera and refreshing the
    /// view.
    /// </summary>
    public float cameraDistance;
    public Vector3 cameraFocusPos;
    // 是否处于超近镜头距离
    public bool IsDistance_0
    {
        get
        {
            // The threshold is scaled by graphics quality but never falls below cameraMinDistance,
            // so a camera at CameraMinDistance always counts as inside this band.
            return CameraDistance <= Mathf.Max(Config_Level.I.cameraDistance_1 * Game.I.graphicsQuality.levelCameraDistanceRatio, Config_Level.I.cameraMinDistance);
        }
    }
    // 是否处于近镜头距离
    public bool IsDistance_0_1
    {
        get
        {
            // Each band test holds at every distance below its own threshold, so they overlap, and
            // RefreshDistanceView tests them nearest first and takes the first match; with a ratio
            // of 1 and cameraDistance_2 = 30, a distance of 20 is true here and in every farther
            // band.
            return CameraDistance <= Config_Level.I.cameraDistance_2 * Game.I.graphicsQuality.levelCameraDistanceRatio;
        }
    }
    // 是否处于中镜头距离
    public bool IsDistance_0_2
    {
        get
        {
            return CameraDistance <= Config_Level.I.cameraDistance_3 * Game.I.graphicsQuality.levelCameraDistanceRatio;
        }
    }
    // 是否处于中镜头距离
    public bool IsDistance_0_3
    {
        get
        {
            return CameraDistance <= Config_Level.I.cameraDistance_4 * Game.I.graphicsQuality.levelCameraDistanceRatio;
        }
    }
    // 是否处于远镜头距离
    public bool IsDistance_0_4
    {
        get
        {
            return CameraDistance <= Config_Level.I.cameraDistance_5 * Game.I.graphicsQuality.levelCameraDistanceRatio;
        }
    }
    // 是否超出远镜头距离
    public bool IsDistance_5
    {
        get
        {
            // Exact complement of IsDistance_0_4, so the band chain in RefreshDistanceView always
            // hits one branch.
            return CameraDistance > Config_Level.I.cameraDistance_5 * Game.I.graphicsQuality.levelCameraDistanceRatio;
        }
    }
    // 是否处于缩略镜头距离
    public bool IsThumb
    {
        get
        {
            // Thumb view starts at cameraThumbDistance or at 90% of the max zoom, whichever is
            // smaller, so zooming out to CameraMaxDistance always turns it on; thumb 200 with max
            // 150 gives a threshold of 135.
            return CameraDistance >= Mathf.Min(Config_Level.I.cameraThumbDistance, CameraMaxDistance * 0.9f);
        }
    }
    public bool IsShowDetailTilemap
    {
        get
        {
            // Needs both the near band and the graphics option; when this flips,
            // RefreshDistanceView swaps the far view and the detail tilemaps.
            return IsDistance_0_1 && Game.I.graphicsQuality.withDetailTilemap;
        }
    }
    public bool AbilityNewTip { get; set; }
    public bool TaskNewTip
    {
        get
        {
            return SocietyControl.I.societies.Exists(t => t.isCanIssueTask);
        }
    }
    public bool TaskCompletedTip
    {
        get
        {
            return TaskControl.I.godTasks.Exists(t => t.stage == GodTaskStage.Reached);
        }
    }
    public List<Config_God> OrderGods
    {
        get
        {
            // Player gods first in table order, then the level's gods, or in the sandbox the gods
            // keyed in Samsara; position in this list is the display order used by GodAbilityGroup
            // and GetAbilityGods.
            return ConfigTables.I.gods.Where(a => a.isPlayerGod).AppendWith(
                Level.I.IsSandBox ? Samsara.I.gods.Keys.ToList() : Level.I.gods
                ).ToList();
        }
    }
    public List<KeyValuePair<Config_God, List<GodAbilityFactions>>> GodAbilityGroup
    {
        get
        {
            List<Config_God> gods = OrderGods;
            // Gods are ordered by their OrderGods index times 1000000, and the displayName hash
            // remainder, always within -9999..9999, only breaks ties; index 2 with remainder 437
            // gives 2000437, which always sorts after index 1, whose key is at most 1009999.
            // Factions within a god sort by their main ability's Order.
            return gods.Where(a => !a.isPlayerGod).OrderBy(a => gods.IndexOf(a) * 1000000 + a.displayName.GetHashCode() % 10000).Select(_ =>
            new KeyValuePair<Config_God, List<GodAbilityFactions>>(_,
                abilityFactionsDict.Where(_a => _a.Key.god == _).Select(a => a.Value).OrderBy(a => a.mainAbility.config.Order).ToList()
            )).ToList();
        }
    }
    public float OutlineWidthRatio
    {
        get
        {
            // Maps the distance to 0..1 between the outline distance limits, then lerps from the
            // max ratio up close to the min ratio far away; limits 10 and 50 with a distance of 30
            // give t = 0.5, halfway between the two ratios.
            float t = (CameraDistance - Config_Level.I.outlineMinDistance) / (Config_Level.I.outlineMaxDistance - Config_Level.I.outlineMinDistance);
            t = Mathf.Clamp01(t);
            float ratio = Mathf.Lerp(Config_Level.I.outlineMaxRatio, Config_Level.I.outlineMinRatio, t);
            return ratio;
        }
    }

    public void Create()
    {
        // Must come before anything that reads I, including the property setters called at the end
        // of this method.
        I = this;

        mainCamera = Camera.main;

        // Starting picks are the level config value plus the supply bonus; the tip refresh after
        // this reads that count.
        remainAbilitySelectTimes = Config_Level.I.initalAbilitySelectTimes + Level.I.supplyControl.levelInitalAbilitySelectTimes;
        RefreshNewAbilityTip();

        CameraShake = I.mainCamera.GetComponent<CameraShake>();

        // The larger of two fits becomes the max zoom. The vertical term divides the scaled map y
        // span by the ground spread between the top and bottom frustum edges at this tilt. The
        // horizontal term divides the scaled x span by twice the tangent of the horizontal half
        // angle, which Atan(Tan(half fov) * aspect) gives because fieldOfView is vertical.
        float mapSizeXCenterXRad = Level.I.processNodeData.mapSize.mapSize.x * 1.5f;
        float mapSizeYCenterY = Level.I.processNodeData.mapSize.mapSize.y * 1.5f;
        float fov = Camera.main.fieldOfView;
        float tilt = Camera.main.transform.localEulerAngles.x;
        float ratio = Camera.main.aspect;
        var fovRad = fov / 2 * Mathf.Deg2Rad;
        var tiltRad = tilt * Mathf.Deg2Rad;
        // With fov 60, aspect 16/9, tilt 45 and a 100 by 100 map: vertical 150 / (tan 75° - tan
        // 15°) = 150 / 3.464 ≈ 43.3, horizontal 150 / (2 × 1.026) ≈ 73.1, so the max is 73.1.
        CameraMaxDistance = Mathf.Max(mapSizeYCenterY / (Mathf.Tan(tiltRad + fovRad) - Mathf.Tan(tiltRad - fovRad)), mapSizeXCenterXRad / (2 * Mathf.Tan(Mathf.Atan(Mathf.Tan(fovRad) * ratio))));

        // The focus setter already places the camera using the old distance; setting the distance
        // next places it again and refreshes the layers with both values in place.
        CameraFocusPos = new Vector3(Level.I.processNodeData.mapSize.mapSize.x, 0, Level.I.processNodeData.mapSize.mapSize.y) / 2;
        CameraDistance = CameraMaxDistance;
    }
    /// <summary>
    /// Runs only for non-sandbox levels: power for every player god and level god, a fresh artifact
    /// pool, then the born and natural abilities of those gods.
    /// </summary>
    public void OnLevelGenerateStart()
    {
        if (!Level.I.IsSandBox)
        {
            foreach (Config_God god in ConfigTables.I.gods.Where(a => a.isPlayerGod))
            {
                // The entry starts at 0 because GodPowerModify ignores gods missing from the map;
                // the next call then raises it to the max through the clamp. Dictionary.Add throws
                // if a god is in both lists.
                godPowers.Add(god, 0);
                GodPowerModify(god, GetGodPowerMax(god));
            }
            foreach (Config_God god in Level.I.gods)
            {
                godPowers.Add(god, 0);
                GodPowerModify(god, GetGodPowerMax(god));
            }
            // A new list copied from the table, so removing held artifacts never changes
            // ConfigTables.
            remainArtifacts = ConfigTables.I.artifacts.ToList();
            // 出生神迹和自然神迹
            ConfigTables.I.godAbilities.Where(a => a.isBornAbility && (a.god.isPlayerGod || Level.I.gods.Contains(a.god))).ForEach(a => ActiveGodAbility(a));
            // Each activation may roll an immediate upgrade on rogueRandom, so the order of
            // activation here shifts later random results.
            ConfigTables.I.godAbilities.Where(a => a.isNaturalAbility && (a.god.isPlayerGod || Level.I.gods.Contains(a.god))).ForEach(a => ActiveGodAbility(a));
        }
    }
    /// <summary>
    /// Sandbox-only rebuild: drop the player gods' non-natural abilities, grant every ability from
    /// Samsara's supplies, then give each Samsara god that still has nothing active its non-natural
    /// abilities that have no next level.
    /// </summary>
    public void OnLevelLoadCompleted()
    {
        if (Level.I.IsSandBox)
        {
            // Loops over a copy because DisactiveGodAbility removes items from the list; this
            // local hides the field, hence the this. further down.
            var currentGodAbilities = this.currentGodAbilities.ToArray();
            foreach (var godAbility in currentGodAbilities)
            {
                if (godAbility.config.BaseAbility.god.isPlayerGod && !godAbility.config.BaseAbility.isNaturalAbility)
                {
                    DisactiveGodAbility(godAbility.config);
                }
            }
            Samsara.I.supplies.Keys.ForEach(a =>
            {
                foreach (var ab in a.GodAbilities)
                {
                    ActiveGodAbility(ab);
                }
            });
            Samsara.I.gods.Keys.ForEach(
                _god =>
                    {
                        // All returns true on an empty match, so a god gets these defaults only
                        // when none of its abilities were activated by the supply step.
                        if (this.currentGodAbilities.All(a => a.config.BaseAbility.god != _god))
                        {
                            foreach (var ab in ConfigTables.I.godAbilityDict[_god])
                            {
                                if (!ab.isNaturalAbility && ab.NextLevelAbility == null)
                                {
                                    ActiveGodAbility(ab);
                                }
                            }
                        }
                    }
                );
        }
    }

    public void LogicUpdate()
    {
        // Steps i back after RemoveAt so the item shifted into slot i is still checked; the HUD
        // panel refreshes once per removal.
        for(int i = 0; i < collectReadables.Count; i++)
        {
            if(!collectReadables[i].IsValid())
            {
                collectReadables.RemoveAt(i);
                i--;
                UIManager.Instance.GetView<UI_LevelHud>().RefreshCollectUnitPanel();
            }
        }
        // The sandbox stops here, with no power regeneration and no ability cycle updates.
        if (Level.I.IsSandBox)
        {
            return;
        }
        // The base heal-speed modifier plus one from each Olympion society, summed with
        // ValueModifier's + and then applied to the configured recover speed.
        ValueModifier recoverSpeed = AbilityControl.AbilityLinker.godPowerHealSpeed;
        // 神迹奥林匹斯加成
        foreach (Society society in SocietyControl.I.OlympionSocieties)
        {
            recoverSpeed += society.societyLinker.godPowerHealSpeed;
        }
        float ratio = recoverSpeed.Modify(Config_Level.I.godPowerRecoverSpeed);
        // 神迹每小时恢复（实时间隔的神迹力量恢复）
        AllGodPowerModify(Config_Level.I.RealTimeToLogic * ratio);

        // The ticker receives the live list, so abilities added or removed earlier in the same
        // update are already reflected in what it ticks.
        godAbilityUpdateTicker.Tick(currentGodAbilities, Level.LogicHour, Config_Level.I.abilityUpdateCycleHour, a =>
        {
            a.CycleUpdate();
        });
    }
    public void RefreshDistanceView()
    {
        if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
        {
            // Shadow distance follows zoom divided by 0.7 and clamped to the configured range, so
            // a distance of 14 gives 20 before clamping; this applies only when the active
            // pipeline is URP.
            urp.shadowDistance = Mathf.Clamp(CameraDistance / 0.7f, Config_Level.I.shadowDistanceRange.x, Config_Level.I.shadowDistanceRange.y);
        }
        // Strips every band, thumb and UI layer before adding back the current set; without this,
        // layers from the previous band would stay visible.
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_0"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_1"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_2"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_3"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_4"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_0-1"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_0-2"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_0-3"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_2-4"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_3-4"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Distance_0-4"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("Thumb"));
        I.mainCamera.cullingMask = I.mainCamera.cullingMask.Remove(LayerMask.NameToLayer("NotThumb"));
        UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Remove(LayerMask.NameToLayer("UIFar"));
        UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Remove(LayerMask.NameToLayer("UIThumb"));
        // First match wins, and each band adds its own layer plus each range layer that covers it;
        // band 2, for example, adds Distance_2 with 0-2, 0-3, 2-4 and 0-4, but not 0-1 or 3-4.
        if (IsDistance_0)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-1"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-2"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-3"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-4"));
        }
        else if (IsDistance_0_1)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_1"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-1"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-2"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-3"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-4"));
        }
        else if (IsDistance_0_2)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_2"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-2"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-3"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_2-4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-4"));
        }
        else if (IsDistance_0_3)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_3"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-3"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_2-4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_3-4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-4"));
            // Bands 3 and farther also show UIFar on the UI camera.
            UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Add(LayerMask.NameToLayer("UIFar"));
        }
        else if (IsDistance_0_4)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_2-4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_3-4"));
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Distance_0-4"));
            UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Add(LayerMask.NameToLayer("UIFar"));
        }
        else if (IsDistance_5)
        {
            // Past the last band the main camera gets no distance layers at all; only UIFar is
            // turned on.
            UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Add(LayerMask.NameToLayer("UIFar"));
        }

        // Thumb and NotThumb are mutually exclusive and set regardless of the band; Thumb also
        // turns on UIThumb.
        if (IsThumb)
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("Thumb"));
            UIManager.Instance.ViewCamera.cullingMask = UIManager.Instance.ViewCamera.cullingMask.Add(LayerMask.NameToLayer("UIThumb"));
        }
        else
        {
            I.mainCamera.cullingMask = I.mainCamera.cullingMask.Add(LayerMask.NameToLayer("NotThumb"));
        }
        // Layer masks update even before generation, but the tilemap swap needs the generator's
        // renderers, so it waits until the map is done.
        if (!Map.I.IsGenerateDone)
        {
            return;
        }
        // 显示切换
        if (!isShowNearView && IsShowDetailTilemap)
        {
            isShowNearView = true;
            if (showNearViewTween != null)
            {
                // Kill(true) completes the running fade, including its OnComplete, so the previous
                // switch is finished before this one starts.
                showNearViewTween.Kill(true);
            }
            // Detail renderers turn on at once, so they already sit under the far layer while it
            // fades; null entries are skipped.
            foreach (var a in Map.I.mapGenerator.detailTilemapRenderers)
            {
                if (a != null) a.enabled = true;
            }
            foreach (var a in Map.I.mapGenerator.detailBorderTilemapRenderers)
            {
                if (a != null) a.enabled = true;
            }

            float ratio = 0;
            // Tweens a local ratio from 0 to 1 over 0.2 seconds and writes 1 - ratio as each far
            // renderer's alpha, then hides the far parent once it is fully clear.
            showNearViewTween = DOTween.To(() => ratio, a =>
            {
                ratio = a;
                foreach (var pair in Map.I.mapGenerator.farRenderers.Values)
                {
                    pair.Item2.color = new Color(1, 1, 1, 1 - ratio);
                    pair.Item2.RefreshRenderer();
                }
            }, 1, 0.2f).OnComplete(() =>
            {
                Map.I.mapGenerator.farMaterialHelperParent.gameObject.SetActive(false);
            });
        }
        else if (isShowNearView && !IsShowDetailTilemap)
        {
            isShowNearView = false;
            if (showNearViewTween != null)
            {
                showNearViewTween.Kill(true);
            }
            // Reverse switch: the far parent shows at once at alpha 0 and fades up, and the detail
            // renderers are turned off only in OnComplete, so the detail stays underneath until
            // the far layer is opaque.
            Map.I.mapGenerator.farMaterialHelperParent.gameObject.SetActive(true);

            float ratio = 0;
            showNearViewTween = DOTween.To(() => ratio, a =>
            {
                ratio = a;
                foreach (var pair in Map.I.mapGenerator.farRenderers.Values)
                {
                    pair.Item2.color = new Color(1, 1, 1, ratio);
                    pair.Item2.RefreshRenderer();
                }
            }, 1, 0.2f).OnComplete(() =>
            {
                foreach (var a in Map.I.mapGenerator.detailTilemapRenderers)
                {
                    if (a != null) a.enabled = false;
                }
                foreach (var a in Map.I.mapGenerator.detailBorderTilemapRenderers)
                {
                    if (a != null) a.enabled = false;
                }
            });
        }
    }

    public bool IsInCamera(Vector3 _pos)
    {
        Vector3 viewPos = mainCamera.WorldToViewportPoint(_pos);
        // Viewport x and y run 0..1 across the screen with edges counting as inside; z > 0 keeps
        // points behind the camera out.
        return (viewPos.z > 0 && viewPos.x >= 0 && viewPos.x <= 1 && viewPos.y >= 0 && viewPos.y <= 1);
    }

    /// <summary>
    /// Needs the ability held, its CanUse true and the god's power at least PowerCost; a cost of 30
    /// passes at 30 power and fails at 29.9.
    /// </summary>
    public bool CanUseAbility(Config_GodAbility _ability)
    {
        // 是否存在
        GodAbility ability = GetActiveGodAbility(_ability);
        if (ability != null)
        {
            // 是否冷却中
            if (ability.CanUse)
            {
                // 神力是否足够
                if (godPowers.GetValueOrCreate(_ability.god) >= _ability.PowerCost)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool ExistsGodAbility(Config_GodAbility _godAbility)
    {
        return currentGodAbilities.Exists(a => a.config == _godAbility);
    }
    public List<Config_GodAbility> GetRemainGodAbilities()
    {
        // Scans the whole ability table with nested list searches on every call;
        // RefreshNewAbilityTip, GetAbilityGods and GetRandomGodAbilities all rely on it.
        List<Config_GodAbility> remainGodAbilities = new List<Config_GodAbility>();
        foreach (Config_GodAbility ability in ConfigTables.I.godAbilities)
        {
            //当前正在游戏的神
            if (Level.I.gods.Contains(ability.god))
            {
                //没有激活
                if (!ExistsGodAbility(ability))
                {
                    //激活的主能力或者当前已经存在了主能力，那么可选择该能力
                    if (ability.IsActive || currentGodAbilities.Exists(a => a.config == ability.ExclusiveAbility))
                    {
                        //没有上一级能力，或者已拥有上一级能力
                        if (ability.lastLevelAbility == null || currentGodAbilities.Exists(a => a.config == ability.lastLevelAbility))
                        {
                            // 不存在低等能力
                            bool isExistsLowerLevel = false;
                            // Asks each held ability's config IsLowerLevel against the candidate;
                            // one match is enough to drop the candidate, hence the break.
                            foreach (GodAbility currentAbility in currentGodAbilities)
                            {
                                if (currentAbility.config.IsLowerLevel(ability))
                                {
                                    isExistsLowerLevel = true;
                                    break;
                                }
                            }
                            if (!isExistsLowerLevel)
                            {
                                remainGodAbilities.Add(ability);
                            }
                        }
                    }
                }
            }
        }
        return remainGodAbilities;
    }
    public GodAbility GetActiveGodAbility(Config_GodAbility _godAbility)
    {
        return currentGodAbilities.Find(a => a.config == _godAbility);
    }
    public void ActiveEffectAbility(GodAbility _ability, Vector2Int _cellPos, Vector3 _pos, List<UnitBase> _units, List<MapPoint> _cells, Society _society, float _effectRange, float _prob)
    {
        //沙盒不触发冷却时间，也不消耗神力
        if (!Level.I.IsSandBox)
        {
            // Cooldown is set and power spent at cast time, before the delayed effect runs; the
            // clamp in GodPowerModify keeps power from going below zero.
            _ability.isCoolDown = false;
            GodPowerModify(_ability.config.god, -_ability.config.PowerCost);
        }
        // The closure below captures this variable itself, so reassigning it after the one-shot
        // sound still reaches the FX end callback.
        ObjectState<SoundSource> soundSource = null;
        if (_ability.config.activeSound != null)
        {
            soundSource = SoundManager.Instance.PlaySoundEffect(_ability.config.activeSound, true).OnEnable(a => { a.transform.position = _pos; });
        }
        if (_ability.config.activeSoundOnce != null)
        {
            // When both sounds are set, the looping sound stays in soundSource, so that one is
            // released when the effect ends.
            ObjectState<SoundSource> onceSource = SoundManager.Instance.PlaySoundEffect(_ability.config.activeSoundOnce, false).OnEnable(a => { a.transform.position = _pos; });
            if (soundSource == null)
            {
                soundSource = onceSource;
            }
        }
        if (_ability.config.activeFx != null)
        {
            // The area FX is scaled to the effect range, and its end callback releases the
            // captured sound and nulls it, so a repeated callback does nothing.
            ObjectPoolManager.Instance.Get<ManualFX>(_ability.config.activeFx).OnEnable(a =>
            {
                a.transform.position = _pos;
                a.SetSize(_effectRange);
                a.OnDuractionEnd = () =>
                {
                    if (soundSource != null)
                    {
                        soundSource.Release();
                        soundSource = null;
                    }
                };
            });
        }
        // units stays null when no list is passed, and the delayed action then gets null rather
        // than an empty list; otherwise each unit is kept with probability _prob, so 0.5 keeps
        // about half.
        List<UnitBase> units = null;
        if (_units != null)
        {
            units = new List<UnitBase>();
            foreach (UnitBase unit in _units)
            {
                if (Level.I.rogueRandom.Random(_prob))
                {
                    units.Add(unit);
                    if (unit.unitLinker.moveBehaviorHandler != null)
                    {
                        // Each cast adds one to the unit's busy count and schedules an unlock
                        // after triggerDelay, so overlapping casts each hold their own count.
                        ++unit.unitLinker.moveBehaviorHandler.busyCounter;
                        InvokeActionControl.I.Invoke(_ability.config.triggerDelay, InvokeAction.CreateUnlockBusyKeyAction(unit));
                    }
                    unit.unitLinker.unitViewHandler.TriggerAnimEvent(_ability.config.activeUnitAnimEvent);
                    if (_ability.config.actveUnitFxPrefab != null)
                    {
                        // The unit FX follows the unit through a position function, which is
                        // cleared on disable so a pooled instance does not keep tracking this
                        // unit.
                        ObjectPoolManager.Instance.Get<ManualFX>(_ability.config.actveUnitFxPrefab).OnEnable(a =>
                        {
                            a.transform.position = unit.ViewPos;
                            System.Func<Vector3> func = () => { return unit.ViewPos; };
                            a.SetFollowFunc(func);
                        })
                            .OnDisable(a =>
                            {
                                a.SetFollowFunc(null);
                            });
                    }
                    // The unit's trigger anim and FX are scheduled with the same delay as the
                    // ability action below, so both land together.
                    InvokeActionControl.I.Invoke(_ability.config.triggerDelay, InvokeAction.CreateViewAction(() =>
                    {
                        unit.unitLinker.unitViewHandler.TriggerAnimEvent(_ability.config.triggerUnitAnimEvent);
                        if (_ability.config.triggerUnitFxPrefab != null)
                        {
                            ObjectPoolManager.Instance.Get<ManualFX>(_ability.config.triggerUnitFxPrefab).OnEnable(a =>
                                {
                                    a.transform.position = unit.ViewPos;
                                });
                        }
                    }));
                }
            }
        }
        // The gameplay effect runs after triggerDelay with the filtered units, cells, society and
        // range.
        InvokeActionControl.I.Invoke(_ability.config.triggerDelay, InvokeAction.CreateAbilityAction(_ability, _cellPos, units, _cells, _society, _effectRange));
    }

    public void SelectTaskTarget(GodTask _godTask, List<UnitBase> _units, List<Society> _societies)
    {
        _godTask.SelectTaskTarget(_units, _societies);
    }
    public Artifact IdToArtifact(int _id)
    {
        return artifactDict.GetValueOrDefault(_id);
    }

    public float GetGodPowerMax(Config_God _god)
    {
        // Adds the god's own max modifier to the global one and applies the sum to the configured
        // base; it is recomputed on each call, so modifier changes take effect at the next clamp.
        return (AbilityControl.AbilityLinker.godPowerMaxDict.GetValueOrCreate(_god) + AbilityControl.AbilityLinker.godPowerMax).Modify(Config_Level.I.godPowerMaxValue);
    }
    public void AllGodPowerModify(float _value)
    {
        // Copies the keys first, because writing through the indexer while enumerating the map can
        // invalidate the enumeration.
        List<Config_God> godList = godPowers.Keys.ToList();
        foreach (Config_God god in godList)
        {
            GodPowerModify(god, _value);
        }
    }
    public void AllGodPowerRatioModify(float _value)
    {
        List<Config_God> godList = godPowers.Keys.ToList();
        foreach (Config_God god in godList)
        {
            // Scales by each god's own max: a value of 0.25 adds 50 for a max of 200 and 20 for a
            // max of 80.
            GodPowerModify(god, GetGodPowerMax(god) * _value);
        }
    }
    public void GodPowerModify(Config_God _god, float _value)
    {
        if (godPowers.ContainsKey(_god))
        {
            // Clamps to 0..max: 90 + 30 with a max of 100 gives 100, and 10 - 30 gives 0.
            godPowers[_god] = Mathf.Clamp(godPowers[_god] + _value, 0, GetGodPowerMax(_god));
        }
    }
    public List<Config_God> GetAbilityGods()
    {
        //还有可选神迹的神
        List<Config_God> orderGods = OrderGods;
        // Gods that still have an ability to offer, ordered by their OrderGods position; the
        // grouping only removes duplicate gods.
        return GetRemainGodAbilities().GroupBy(a => a.god).ToDictionary(a => a.Key, a => a.ToList()).Keys.OrderBy(a => orderGods.IndexOf(a)).ToList();
    }
    public void ChooseAbilityGod(Config_God _god)
    {
        curChooseAbilityGod = _god;
    }
    public void GetRandomGodAbilities(bool _isRefresh = false)
    {
        // Keeps the current offer unless it is empty or a refresh is asked for, so reopening the
        // picker shows the same choices.
        if (curChooseAbilities.Count == 0 || _isRefresh)
        {
            curChooseAbilities.Clear();
            // With no god chosen, the offer stays empty.
            if (!curChooseAbilityGod)
            {
                return;
            }
            //每回合神迹选项
            Dictionary<Config_God, List<Config_GodAbility>> abilityGroupDict = GetRemainGodAbilities().GroupBy(a => a.god).ToDictionary(a => a.Key, a => a.ToList());
            //用稀有度分类
            Dictionary<Config_Rarity, List<Config_GodAbility>> abilityRarityGroupDict = abilityGroupDict[curChooseAbilityGod].GroupBy(a => a.Rarity).ToDictionary(a => a.Key, a => a.ToList());
            // Option count is the config value plus the supply bonus, capped by the god's pool, so
            // 3 + 1 with only 2 left gives 2 rounds.
            float optionCount = (Level.I.supplyControl.abilitySelectExtraOptionCount + Config_Level.I.abilitySelectOptionCount);
            //小于的话，有多少选多少
            optionCount = Mathf.Min(optionCount, abilityGroupDict[curChooseAbilityGod].Count);
            for (int i = 0; i < optionCount; i++)
            {
                // Ends the roll once no rarity group is left.
                if (abilityRarityGroupDict.Count <= 0)
                {
                    return;
                }
                //依据稀有度的权重，去分类
                KeyValuePair<Config_Rarity, List<Config_GodAbility>> kv = abilityRarityGroupDict.Choose(a =>
                {
                    //这是稀有度的权重
                    float weight = a.Key.weight;
                    if (a.Key.score > 0)
                    {
                        weight = Level.I.supplyControl.rarityAbilityRatio.Modify(weight);
                    }
                    return weight;
                }, Level.I.rogueRandom);

                //都是同一个稀有度的，随机抽取
                Config_GodAbility ability = kv.Value.Random(Level.I.levelRandom);
                //从稀有度分类里删掉该能力
                abilityRarityGroupDict.RemoveItem(kv.Key, ability);
                //有下一级能力时，按概率直接提供下一级
                if (ability.NextLevelAbility != null && Level.I.levelRandom.Random(AbilityControl.AbilityLinker.abilityFirstUpgradeProb))
                {
                    curChooseAbilities.Add(ability.NextLevelAbility);
                }
                else
                {
                    curChooseAbilities.Add(ability);
                }
            }

            // One sort key is the sum of the exclusive ability's Order, the rarity score and the
            // base order, so 5 + 2 + 1 = 8 sorts before 4 + 3 + 3 = 10.
            curChooseAbilities = curChooseAbilities.OrderBy(a => a.BaseAbility.ExclusiveAbility.Order + a.BaseAbility.Rarity.score + a.BaseAbility.order).ToList();
            UIManager.Instance.GetView<UI_GodAbility>().isRefreshGodScriptLine = true;
            // 非刷新时重置刷新次数
            if (!_isRefresh)
            {
                // A reroll keeps the remaining count, so refreshing never refills its own budget.
                remainAbilityRefreshTimes = Config_Level.I.abilityResetCount + Level.I.supplyControl.abilitySelectRefreshCount;
            }
        }
    }
    public void ChooseGodAbility(Config_GodAbility _config)
    {
        // Spends one pick and clears both the offer and the chosen god, so the next roll starts
        // fresh; the tip refreshes here with the lower count and again inside ActiveGodAbility.
        remainAbilitySelectTimes--;
        RefreshNewAbilityTip();

        curChooseAbilityGod = null;
        curChooseAbilities.Clear();

        // 激活神迹
        ActiveGodAbility(_config);
        // 完成某一个教学指引
        Level.I.CompleteGuide(GuideType.ChooseInitialAbility);
        // ChooseNewAbility completes only from Olympion stage index 1 onward, while
        // ChooseInitialAbility is completed on every pick.
        if (Level.I.olympionStageIndex >= 1)
        {
            Level.I.CompleteGuide(GuideType.ChooseNewAbility);
        }
    }

    public void RefreshNewAbilityTip()
    {
        AbilityNewTip = remainAbilitySelectTimes > 0 && !Level.I.IsSandBox && GetRemainGodAbilities().Count > 0;
    }
    public void ActiveGodAbility(Config_GodAbility _config)
    {
        //已存在上一级能力时先移除
        if (_config.lastLevelAbility != null && currentGodAbilities.Exists(a => a.config == _config.lastLevelAbility))
        {
            DisactiveGodAbility(_config.lastLevelAbility);
        }
        GodAbility ability = new GodAbility();
        ability.Init(_config);
        // Each activation gets a fresh id, so activating the same config twice gives two separate
        // entries.
        ability.id = abilityIdCounter++;
        godAbilitiyDict.Add(ability.id, ability);
        if (ability.config.IsActive)
        {
            // Add throws if a main ability with this base is already held, which is why the lower
            // level is removed first.
            abilityFactionsDict.Add(ability.config.BaseAbility, new GodAbilityFactions());
            abilityFactionsDict[ability.config.BaseAbility].mainAbility = ability;
        }
        foreach (Config_GodAbility key in abilityFactionsDict.Keys)
        {
            // Joins the faction keyed by this ability's ExclusiveAbility, unless it shares that
            // key's base, so an ability is never listed as a passive of its own base.
            if (ability.config.ExclusiveAbility == key && ability.config.BaseAbility != key.BaseAbility)
            {
                abilityFactionsDict[key.BaseAbility].passiveAbilities.Add(ability);
            }
        }

        //添加到当前能力
        currentGodAbilities.Add(ability);
        // 级数没满，并且随机到升级
        if (!ability.IsMaxLevel && Level.I.rogueRandom.Random(AbilityControl.AbilityLinker.abilityAcitveUpgradeProb))
        {
            // The roll uses rogueRandom with abilityAcitveUpgradeProb; an upgrade raises
            // onAbilityChange too, so listeners get two events.
            UpgradeGodAbility(ability, true);
        }
        RefreshNewAbilityTip();
        onAbilityChange?.Invoke();
    }
    public void DisactiveGodAbility(Config_GodAbility _config)
    {
        // Acts on the first held instance of the config and does nothing if none is held.
        GodAbility ability = currentGodAbilities.Find(a => a.config == _config);
        if (ability == null)
        {
            return;
        }

        // Release runs first; then the ability leaves the id map, its own faction if it is a main
        // ability, and any faction that lists it as a passive.
        ability.Release();
        godAbilitiyDict.Remove(ability.id);
        if (ability.config.IsActive)
        {
            // Removing a main ability drops its whole faction entry, yet its passives stay in
            // currentGodAbilities.
            abilityFactionsDict.Remove(ability.config.BaseAbility);
        }
        foreach (Config_GodAbility key in abilityFactionsDict.Keys)
        {
            if (_config.ExclusiveAbility == key && _config.BaseAbility != key.BaseAbility)
            {
                abilityFactionsDict[key.BaseAbility].passiveAbilities.Remove(ability);
            }
        }

        currentGodAbilities.Remove(ability);
        RefreshNewAbilityTip();
        onAbilityChange?.Invoke();
    }

    public void UpgradeGodAbility(GodAbility _godAbility, bool _needCost = true)
    {
        // The level change happens in GodAbility; this method adds only the change event.
        _godAbility.Upgrade();
        onAbilityChange?.Invoke();
    }
    public void DowngradeGodAbility(GodAbility _godAbility)
    {
        _godAbility.Downgrade();
        onAbilityChange?.Invoke();
    }

    public List<Config_Artifact> GetRandomArtifacts(bool _isRefresh = false)
    {
        if (curChooseArtifacts.Count == 0 || _isRefresh)
        {
            // A fresh roll forgets past offers; a refresh adds the artifacts on screen to
            // ignoreArtifacts so the next draw avoids them when enough others exist.
            if (!_isRefresh)
            {
                ignoreArtifacts.Clear();
            }
            else
            {
                foreach (Config_Artifact artifact in curChooseArtifacts)
                {
                    if (!ignoreArtifacts.Contains(artifact))
                    {
                        ignoreArtifacts.Add(artifact);
                    }
                }
            }
            curChooseArtifacts.Clear();
            // The cap counts the whole remaining pool; when the god filter leaves fewer, the Count
            // check in the loop skips the extra rounds.
            float optionCount = Level.I.supplyControl.artifactSelectExtraOptionCount + Config_Level.I.artifactSelectOptionCount;
            //小于的话，有多少选多少
            optionCount = Mathf.Min(optionCount, remainArtifacts.Count);
            //和角色绑定的
            List<Config_Artifact> characterRemainArtifact = remainArtifacts.Where(a => a.specifyGod == null || Level.I.gods.Contains(a.specifyGod)).ToList();
            //满足条件的
            List<Config_Artifact> satisfyRemainArtifact = characterRemainArtifact.Where(a => !ignoreArtifacts.Contains(a)).ToList();
            // Falls back to the unfiltered pool only when the pool without ignored artifacts is
            // smaller than the option count; needing 3 with 2 fresh artifacts draws from all of
            // them, including the last offer's.
            Dictionary<Config_Rarity, List<Config_Artifact>> abilityRarityGroupDict = (satisfyRemainArtifact.Count >= optionCount ? satisfyRemainArtifact : characterRemainArtifact).GroupBy(a => a.raity).ToDictionary(a => a.Key, a => a.ToList());
            for (int i = 0; i < optionCount; i++)
            {
                if (abilityRarityGroupDict.Count > 0)
                {
                    //依据稀有度的权重，去分类
                    KeyValuePair<Config_Rarity, List<Config_Artifact>> kv = abilityRarityGroupDict.Choose(a =>
                    {
                        //这是稀有度的权重
                        float weight = a.Key.weight;
                        if (a.Key.score > 0)
                        {
                            weight = Level.I.supplyControl.rarityArtifactRatio.Modify(weight);
                        }
                        return weight;
                    }, Level.I.levelRandom);
                    //都是同一个稀有度的，随机抽取
                    Config_Artifact artifact = kv.Value.Random(Level.I.levelRandom);
                    //从稀有度分类里删掉该能力
                    abilityRarityGroupDict.RemoveItem(kv.Key, artifact);
                    curChooseArtifacts.Add(artifact);
                }
            }
            if (!_isRefresh)
            {
                // A fresh roll resets rerolls from the supply value alone; a refresh keeps the
                // current count.
                remainArtifctRefreshTimes = Level.I.supplyControl.artifactSelectRefreshCount;
            }
        }
        // Returns the live list, so ChooseArtifact clearing it also empties any reference a caller
        // kept.
        return curChooseArtifacts;
    }

    public void ChooseArtifact(Config_Artifact _config)
    {
        // Spends one pick and clears the offer so the next call rolls fresh; the reroll count is
        // left as is.
        remainArtifctSelectTimes--;
        curChooseArtifacts.Clear();

        ActiveArtifact(_config);
        Level.I.CompleteGuide(GuideType.ChooseArtifact);
    }
    public Artifact ActiveArtifact(Config_Artifact _config)
    {
        Artifact artifact = new Artifact();
        artifact.Init(_config);
        // The id keys artifactDict and the save, while order is a separate running counter shared
        // with nothing else here.
        artifact.id = artifactIdCounter++;
        artifact.order = orderCounter++;
        artifactDict.Add(artifact.id, artifact);
        // Leaving remainArtifacts keeps it out of future offers; Remove drops only the first match
        // and does nothing if it is absent.
        remainArtifacts.Remove(_config);
        currentArtifacts.Add(artifact);
        // Active runs after the artifact is registered, so IdToArtifact and currentArtifacts
        // already return it at that point.
        artifact.Active();
        
        onAbilityChange?.Invoke();
        UIManager.Instance.GetView<UI_LevelHud>().RefreshArtifacts();
        return artifact;
    }

    public void DisActiveArtifact(Config_Artifact _config)
    {
        Artifact artifact = currentArtifacts.Find(a => a.config == _config);
        if (artifact == null)
        {
            return;
        }

        artifact.Release();
        artifactDict.Remove(artifact.id);
        // The config returns to the offer pool, at the end of the list.
        remainArtifacts.Add(_config);
        currentArtifacts.Remove(artifact);

        onAbilityChange?.Invoke();
        UIManager.Instance.GetView<UI_LevelHud>().RefreshArtifacts();
    }
    /// <summary>
    /// Save form in which configs are stored as their serialized strings and live objects as data
    /// keyed by id; the ProtoMember numbers are the wire tags, so changing or reusing one stops
    /// older saves from reading that field back.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public List<IReadable.Data> collectReadables = new List<IReadable.Data>();
        [ProtoMember(2)]
        public List<SerializableKeyValue<string, float>> godPowers = new List<SerializableKeyValue<string, float>>();
        [ProtoMember(3)]
        public int orderCounter;
        [ProtoMember(4)]
        public int abilityIdCounter;
        [ProtoMember(5)]
        public int artifactIdCounter;
        [ProtoMember(6)]
        public string curChooseAbilityGod;
        [ProtoMember(7)]
        public List<string> curChooseAbilities = new List<string>();
        [ProtoMember(8)]
        public int remainAbilitySelectTimes;
        [ProtoMember(9)]
        public int remainArtifctSelectTimes;
        [ProtoMember(10)]
        public int remainAbilityRefreshTimes;
        [ProtoMember(11)]
        public int remainArtifctRefreshTimes;
        /// <summary>
        /// Ability and artifact objects are stored once, in these entries; the current lists keep
        /// only their ids.
        /// </summary>
        [ProtoMember(12)]
        public List<SerializableKeyValue<int, GodAbility.Data>> godAbilitiyDict = new List<SerializableKeyValue<int, GodAbility.Data>>();
        [ProtoMember(13)]
        public List<SerializableKeyValue<int, Artifact.Data>> artifactDict = new List<SerializableKeyValue<int, Artifact.Data>>();
        [ProtoMember(14)]
        public List<int> currentGodAbilities = new List<int>();
        [ProtoMember(15)]
        public List<int> currentArtifacts = new List<int>();
        [ProtoMember(16)]
        public List<string> curChooseArtifacts = new List<string>();
        [ProtoMember(17)]
        public List<SerializableKeyValue<string, GodAbilityFactions.Data>> abilityFactionsDict = new List<SerializableKeyValue<string, GodAbilityFactions.Data>>();
        [ProtoMember(18)]
        public List<string> remainGodAbilities = new List<string>();
        [ProtoMember(19)]
        public List<string> remainArtifacts = new List<string>();
        /// <summary>
        /// Stored as the ticker object itself, so the ticker type must also be a protobuf contract.
        /// </summary>
        [ProtoMember(20)]
        public DynamicListTicker godAbilityUpdateTicker;
        [ProtoMember(21)] public List<string> ignoreArtifacts = new List<string>();
    }
    /// <summary>
    /// Skips readables that are no longer valid, turns configs into their string keys, and writes
    /// the held lists as ids that point into the dictionary entries.
    /// </summary>
    public Data Serialize()
    {
        return new Data
        {
            collectReadables = collectReadables.Where(a => a.IsValid()).Select(a => IReadable.Serialize(a)).ToList(),
            godPowers = godPowers.Select(a => new SerializableKeyValue<string, float>(a.Key.Serialize(), a.Value)).ToList(),
            orderCounter = orderCounter,
            abilityIdCounter = abilityIdCounter,
            artifactIdCounter = artifactIdCounter,
            remainAbilitySelectTimes = remainAbilitySelectTimes,
            remainArtifctSelectTimes = remainArtifctSelectTimes,
            remainAbilityRefreshTimes = remainAbilityRefreshTimes,
            remainArtifctRefreshTimes = remainArtifctRefreshTimes,
            godAbilitiyDict = godAbilitiyDict.Select(a => new SerializableKeyValue<int, GodAbility.Data>(a.Key, a.Value.Serialize())).ToList(),
            artifactDict = artifactDict.Select(a => new SerializableKeyValue<int, Artifact.Data>(a.Key, a.Value.Serialize())).ToList(),
            curChooseAbilityGod = curChooseAbilityGod.Serialize(),
            curChooseAbilities = curChooseAbilities.Select(a => a.Serialize()).ToList(),
            currentGodAbilities = currentGodAbilities.Select(a => a.id).ToList(),
            currentArtifacts = currentArtifacts.Select(a => a.id).ToList(),
            curChooseArtifacts = curChooseArtifacts.Select(a => a.Serialize()).ToList(),
            abilityFactionsDict = abilityFactionsDict.Select(a => new SerializableKeyValue<string, GodAbilityFactions.Data>(a.Key.Serialize(), a.Value.Serialize())).ToList(),
            remainArtifacts = remainArtifacts.Select(a => a.Serialize()).ToList(),
            ignoreArtifacts = ignoreArtifacts.Select(a => a.Serialize()).ToList(),

            godAbilityUpdateTicker = godAbilityUpdateTicker,
        };
    }
    public void Deserialize(Data data)
    {
        // Calls Release on every live ability and artifact before the lists are replaced by the
        // loaded ones.
        foreach (GodAbility ability in currentGodAbilities)
        {
            ability.Release();
        }
        foreach (Artifact artifact in currentArtifacts)
        {
            artifact.Release();
        }

        // Syncs the HUD's target zoom to the current distance, which loading itself leaves
        // unchanged.
        UIManager.Instance.GetView<UI_LevelHud>().cameraTargetDistance = CameraDistance;
        collectReadables = data.collectReadables.Select(a => IReadable.Deserialize(a)).ToList();
        godPowers = data.godPowers.ToDictionary(a => a.key.Deserialize<Config_God>(), a => a.value);
        orderCounter = data.orderCounter;
        abilityIdCounter = data.abilityIdCounter;
        artifactIdCounter = data.artifactIdCounter;
        remainAbilitySelectTimes = data.remainAbilitySelectTimes;
        remainArtifctSelectTimes = data.remainArtifctSelectTimes;
        remainAbilityRefreshTimes = data.remainAbilityRefreshTimes;
        remainArtifctRefreshTimes = data.remainArtifctRefreshTimes;
        // Builds new instances from the saved data; the held lists below are then resolved against
        // these maps.
        godAbilitiyDict = data.godAbilitiyDict.ToDictionary(a => a.key, a =>
        {
            GodAbility ability = new GodAbility();
            ability.Deserialize(a.value);
            return ability;
        });
        artifactDict = data.artifactDict.ToDictionary(a => a.key, a =>
        {
            Artifact artifact = new Artifact();
            artifact.Deserialize(a.value);
            return artifact;
        });
        curChooseAbilityGod = data.curChooseAbilityGod.Deserialize<Config_God>();
        curChooseAbilities = data.curChooseAbilities.Select(a => a.Deserialize<Config_GodAbility>()).ToList();
        // Has to follow the rebuild of godAbilitiyDict, since it maps ids to those new objects; an
        // id missing from the map becomes null.
        currentGodAbilities = data.currentGodAbilities.Select(a => godAbilitiyDict.GetValueOrDefault(a)).ToList();
        currentArtifacts = data.currentArtifacts.Select(a => artifactDict.GetValueOrDefault(a)).ToList();
        curChooseArtifacts = data.curChooseArtifacts.Select(a => a.Deserialize<Config_Artifact>()).ToList();
        abilityFactionsDict = data.abilityFactionsDict.ToDictionary(a => a.key.Deserialize<Config_GodAbility>(), a =>
        {
            GodAbilityFactions factions = new GodAbilityFactions();
            factions.Deserialize(a.value);
            return factions;
        });
        remainArtifacts = data.remainArtifacts.Select(a => a.Deserialize<Config_Artifact>()).ToList();
        // Takes the saved ticker object as it is.
        godAbilityUpdateTicker = data.godAbilityUpdateTicker;
        ignoreArtifacts = data.ignoreArtifacts.Select(a => a.Deserialize<Config_Artifact>()).ToList();

        // Refreshes the tip from the restored counts and abilities, then raises a single change
        // event for the whole load.
        RefreshNewAbilityTip();
        onAbilityChange?.Invoke();
    }
}
