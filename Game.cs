/*
 * Boots the game, holds the global settings and save slots, and moves play between the main menu,
 * Samsara and Level scenes. Awake spawns persistent managers, loads the settings JSON, fills in
 * defaults, applies them through UpdateSettings, registers object pools and starts the async
 * config load. Each scene change goes through SceneLoader.I.LoadScene, and stage is set in its
 * completion callback. Level loads and saves run as Progress sequences under
 * Progress.BalancedExecute, with Level.I.IsSaveDataSavingOrLoading set for their whole run so
 * other transitions wait. Settings are saved and loaded as JSON through the nested Data class, and
 * quit requests are held back until the user confirms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using Rewired;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    public const int PIXEL_SIZE = 16;

    /// <summary>
    /// File key for the global settings and slot list: Awake reads it through FileIO.Load and
    /// SaveGameData writes it.
    /// </summary>
    public const string SAVE_DATA_GAME = "User07";
    public const string SAVE_DATA_SAMSARA = "Samsara07";
    /// <summary>
    /// Joined with the slot folder by GetSavePath to name the save of a non-sandbox level in
    /// BackToMainMenu.
    /// </summary>
    public const string SAVE_DATA_LEVEL = "Level";
    public const string SAVE_DATA_LEVEL_SANDBOX = "Level_SandBox_";

    /// <summary>
    /// StartGame compares this with the version stored in a level's thumb data, and resumes that
    /// level only when they are equal.
    /// </summary>
    public const string SAVE_DATA_LEVEL_VERSION = "v1.0";

    /// <summary>
    /// Used both for the in-client store overlay and for the browser fallback in OnAddWishlist.
    /// </summary>
    private const uint STEAM_APP_ID = 0;

    /// <summary>
    /// Order matters: the save keeps an index into this list rather than the asset, and the first
    /// entry is the default whenever no valid index or quality is set.
    /// </summary>
    public List<Config_GraphicsQuality> graphicsQualities;

    public bool isWishlist;

    /// <summary>
    /// Set in Awake; Game.I is how the rest of the code reaches this instance.
    /// </summary>
    public static Game I { get; set; }

    public GameObject rewiredInputManagerPrefab;
    public GameObject uiManagerPrefab;
    public GameObject soundManagerPrefab;
    public GameObject samsaraPrefab;
    /// <summary>
    /// The managers are instantiated before Load and UpdateSettings, because UpdateSettings writes
    /// to SoundManager.Instance. With no saved file, Load returns at once and every field keeps its
    /// inspector value.
    /// </summary>
    private void Awake()
    {
        I = this;

        DontDestroyOnLoad(Instantiate(rewiredInputManagerPrefab));
        DontDestroyOnLoad(Instantiate(uiManagerPrefab));
        DontDestroyOnLoad(Instantiate(soundManagerPrefab));

        string data = FileIO.Load(SAVE_DATA_GAME, true, true);
        Load(data);

        //载入成功，且是第一次玩
        if (isFirstPlay && SteamManager.Initialized)
        {
            // Cleared before the language is mapped so the next SaveGameData stores false, and the
            // client language is only read on a first run.
            isFirstPlay = false;
            //更改语言
            string language = SteamApps.GetCurrentGameLanguage();
            Debug.Log(language);
            // Any other client language leaves languageCode at its loaded value.
            switch (language)
            {
                case "schinese":
                    languageCode = "zh";
                    break;
                case "tchinese":
                    languageCode = "zh-TW";
                    break;
                case "english":
                    languageCode = "en";
                    break;
            }
        }


        //存档状态检测
        if (!userDatas[0].isUsed)
        {
            //创建第一个存档
            curUserData = 0;
            // An unused slot 0 becomes the active slot, named with the localized default name and
            // stamped with the current time in Unix seconds (UTC).
            userDatas[0] = new UserData(Config_LocalizedText.I.uiDefaultSaveName.Text.Text, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            userDatas[0].isUsed = true;
        }

        //初始化分辨率和图像画质
        if (screenResolution == Vector2Int.zero)
        {
            // A zero resolution means none was ever saved, so the default is a borderless
            // full-screen window at the current desktop resolution.
            screenModeType = FullScreenMode.FullScreenWindow;
            screenResolution = new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
        }


        // FirstOrDefault gives null if graphicsQualities is empty.
        if (graphicsQuality == null)
        {
            graphicsQuality = graphicsQualities.FirstOrDefault();
        }
        UpdateSettings();

        // Each group gets a factory that instantiates a prefab and returns the named component.
        // The FX groups below use AddComponent instead, so their prefabs need not carry ManualFX
        // or NormalFX themselves.
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<SocietyView>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<BuildingView>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<RitualView>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<AnimalBody>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<ResourceNodeView>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<UniversalView>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<Anim>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<FaithPoint>());

        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).GetComponent<Transform>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).AddComponent<ManualFX>());
        ObjectPoolManager.Instance.CreateGroup(a => Instantiate(a).AddComponent<NormalFX>());

        // Each scene unload empties the pool and sound caches, so pooled objects and cached sounds
        // do not outlive their scene.
        SceneManager.sceneUnloaded += _ =>
        {
            ObjectPoolManager.Instance.ClearCache();
            SoundManager.Instance.ClearCache();
        };

        //载入配置信息
        StartCoroutine(LoadAssetAsync());

        // 当语言修改更新完毕后、当Localize组件更新完毕后触发
        LocalizationManager.OnLocalizeEvent += () =>
        {
            // These handlers can fire in the menu or Samsara, where no Level exists, hence the
            // null checks.
            if (Level.I != null)
            {
                Level.I.OnLanguageChange();
            }
        };
        onNameStyleChange += () =>
        {
            if (Level.I != null)
            {
                Level.I.OnNameStyleChange();
            }
        };
        onGraphicsQualityChange += () =>
        {
            if (Level.I != null)
            {
                Level.I.OnGraphicsQualityChange();
            }
        };
    }
    /// <summary>
    /// Four slots by default, but Load replaces the whole array, so its length follows the saved
    /// file.
    /// </summary>
    public UserData[] userDatas = new UserData[4];
    public float mainVolume = 1;
    public float musicVolume = 0.5f;
    public float soundVolume = 0.5f;
    public float dubbingVolume = 0.5f;
    public string languageCode = "zh";
    public bool isFirstPlay;
    public FullScreenMode screenModeType;
    public Vector2Int screenResolution;
    public bool verticalSync = true;
    public Config_GraphicsQuality graphicsQuality;
    public NameStyle nameStyle;
    /// <summary>
    /// A plain delegate field rather than an event, so outside code may invoke it or overwrite it.
    /// The handler added in Awake is lost on overwrite.
    /// </summary>
    public Action onNameStyleChange;
    public event Action onGraphicsQualityChange;
    /// <summary>
    /// Applies volume, language, resolution, vsync and render pipeline from the fields, then
    /// notifies listeners. Call it again after changing any of those fields.
    /// </summary>
    public void UpdateSettings()
    {
        //更新声音
        AudioListener.volume = mainVolume;
        SoundManager.Instance.MusicVolume = musicVolume;
        SoundManager.Instance.SoundVolume = soundVolume;
        SoundManager.Instance.DubbingVolume = dubbingVolume;

        //更新语言
        LocalizationManager.CurrentLanguageCode = languageCode;

        //更新分辨率和垂直同步
        Resolution[] resolutions = Screen.resolutions.Where(r => r.width == screenResolution.x && r.height == screenResolution.y).OrderByDescending(r => r.refreshRate).ToArray();
        Resolution resolution;
        // An exact size match takes its highest refresh rate. For a saved 1920x1080, with 60 Hz
        // and 144 Hz modes listed, 144 Hz is chosen.
        if (resolutions.Length > 0)
        {
            resolution = resolutions[0];
        }
        else
        {
            // With no exact match, the nearest mode by summed width and height distance wins, with
            // ties broken by refresh rate. For a saved 1900x1000, 1920x1080 scores 20+80=100 and
            // 1600x900 scores 300+100=400, so 1920x1080 is chosen.
            resolution = Screen.resolutions.OrderBy(r => Mathf.Abs(r.width - screenResolution.x) + Mathf.Abs(r.height - screenResolution.y)).ThenByDescending(r => r.refreshRate).FirstOrDefault();
            // An empty Screen.resolutions leaves a default Resolution of zero size, so the current
            // desktop mode is used instead.
            if (resolution.width == 0 || resolution.height == 0)
            {
                resolution = Screen.currentResolution;
            }
        }
        Screen.SetResolution(resolution.width, resolution.height, screenModeType, resolution.refreshRate);
        QualitySettings.vSyncCount = verticalSync ? 1 : 0;

        //更新画质
        GraphicsSettings.renderPipelineAsset = (RenderPipelineAsset)graphicsQuality.renderPipelineAsset;

        // Raised after the pipeline asset is set, so Level listeners see the new quality.
        onGraphicsQualityChange?.Invoke();
    }

    private void Update()
    {
        //全局
        //F9界面隐藏
        if (Input.GetKeyDown(KeyCode.F9))
        {
            // Flips the UI canvas group between hidden and shown. An in-between alpha is mirrored
            // instead, so 0.3 becomes 0.7.
            UIManager.Instance.GetComponent<CanvasGroup>().alpha = 1 - UIManager.Instance.GetComponent<CanvasGroup>().alpha;
        }
    }

    /// <summary>
    /// 已经异步完成的加载
    /// </summary>
    public bool isLoadAsyncDone;

    /// <summary>
    /// All five requests start before the first yield, so they load side by side. They are then
    /// awaited one by one, in order, and the ConfigTables singleton is assigned and refreshed
    /// before the others.
    /// </summary>
    private IEnumerator LoadAssetAsync()
    {
        ResourceRequest configTablesRequest = Resources.LoadAsync<ConfigTables>("ConfigTables");
        ResourceRequest samsaraRequest = Resources.LoadAsync<Config_Samsara>("Config_Samsara");
        ResourceRequest levelRequest = Resources.LoadAsync<Config_Level>("Config_Level");
        ResourceRequest achievementRequest = Resources.LoadAsync<Config_Achievement>("Config_Achievement");
        ResourceRequest uiRefsRequest = Resources.LoadAsync<Config_UIRefs>("UIRefs_Async");

        yield return configTablesRequest;
        ConfigTables.I = configTablesRequest.asset as ConfigTables;
        ConfigTables.I.Refresh();

        yield return samsaraRequest;
        Config_Samsara.I = samsaraRequest.asset as Config_Samsara;

        yield return levelRequest;
        Config_Level.I = levelRequest.asset as Config_Level;

        yield return achievementRequest;
        Config_Achievement.I = achievementRequest.asset as Config_Achievement;

        yield return uiRefsRequest;
        UIManager.Instance.LoadRefs(uiRefsRequest.asset as Config_UIRefs);

        // StartGame's load condition reads this flag, so the scene switch waits until every asset
        // above is assigned.
        isLoadAsyncDone = true;
    }

    #region 游戏流程 开始 运行 转移 结束
    public enum Stage
    {
        MainMenu,
        Samsara,
        Level,
    }

    /// <summary>
    /// True only inside a level whose administrator flag is set. The &amp;&amp; stops Level.I from
    /// being read in any other stage.
    /// </summary>
    public static bool IsProfile => Game.I.stage == Stage.Level && Level.I.administrator;
    /// <summary>
    /// Changed in the completion callbacks of scene loads, so it tracks the gameplay mode and not
    /// the instant a load begins.
    /// </summary>
    public Stage stage;

    /// <summary>
    /// Indexes userDatas and also names the slot folder in GetSavePath.
    /// </summary>
    public int curUserData;

    public GameObject samsaraObj;

    /// <summary>
    /// With curUserData 2 and "Level", this joins "User_2" and "Level" using the platform's path
    /// separator.
    /// </summary>
    public string GetSavePath(string _fileName) => Path.Combine("User_" + curUserData, _fileName);

    //主菜单->Samsara
    public void StartGame()
    {

        // Settings are written before any scene work. The condition keeps SceneLoader waiting
        // while the config assets are still loading.
        SaveGameData();

        Func<bool> condition = () => !isLoadAsyncDone;

        //切换场景
        SceneLoader.I.LoadScene(null, null, () =>
        {
            SceneLoader.I.CancelLoad();

            if (samsaraObj != null)
            {
                Destroy(samsaraObj);
            }
            // Any previous Samsara object is destroyed first, so only one exists. Create must run
            // before Load, which restores Samsara's state, including the name of the level that
            // was running.
            samsaraObj = Instantiate(samsaraPrefab);
            Samsara.I.Create();
            Samsara.I.Load();
            string saveLevelName = Samsara.I.runningLevelSaveDataName;
            // Thumb data is only read when Samsara recorded a running level.
            Level.ThumbData _info = saveLevelName == null ? null : Level.LoadThumbSaveData(saveLevelName);
            // Resumes the recorded level only when its thumb data exists and was saved under the
            // current save version.
            if (_info != null && _info.levelSaveDataVersion == SAVE_DATA_LEVEL_VERSION)
            {
                SceneLoader.I.LoadScene("3_Level", null,
                    () => 
                    {
                        UI_LevelHud levelHudView = UIManager.Instance.GetView<UI_LevelHud>();
                        // Set before the load coroutine so BackToSamsara and BackToMainMenu wait,
                        // through their load condition, until this load finishes or fails.
                        Level.I.IsSaveDataSavingOrLoading = true;
                        StartCoroutine(
                            Progress.BalancedExecute(
                                Level.I.Load(saveLevelName),
                                (p, _stepCount) =>
                                    {
                                        // Sandbox and regular levels report on different HUD
                                        // widgets. The sliders show 1 - progress, so they drain as
                                        // loading advances: progress 0.25 gives a fill of 0.75 and
                                        // "25.0%"-style text from the P1 format.
                                        if (Level.I.IsSandBox)
                                        {
                                            levelHudView.sandBoxLoadSlider.fillAmount = 1 - p.progress;
                                            levelHudView.sandBoxLoadText.text =
                                                p.description + " " + p.progress.ToString("P1");
                                        }
                                        else
                                        {
                                            levelHudView.faithSlider.fillAmount = levelHudView.painSlider.fillAmount =
                                                1 - p.progress;
                                            levelHudView.faithText.text = p.description;
                                            levelHudView.painText.text = p.progress.ToString("P1");
                                        }

                                        levelHudView.UpdateStageSigns();

                                        // _stepCount times Config_Level.I.RealTimeToLogic, divided
                                        // by the frame time. For example, 10 steps, 0.02 and a 0.1
                                        // s frame give 2.
                                        FPSDisplay.timeScale = _stepCount * Config_Level.I.RealTimeToLogic / Time.deltaTime;
                                    }, e =>
                                {
                                    // On a load error the flag is cleared and the broken save is
                                    // moved to the error folder, so the next StartGame finds no
                                    // directory to resume. Then the player returns to Samsara and
                                    // sees a popup.
                                    Level.I.IsSaveDataSavingOrLoading = false;
                                    MoveToErrorSaveData(saveLevelName);
                                    SceneLoader.I.CancelLoad();
                                    BackToSamsara(null, () =>
                                    {
                                        UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                                        {
                                            Content = Config_LocalizedText.I.uiLoadDataFail.Text.Text,
                                            OnConfirm = () =>
                                            {
                                                UIManager.Instance.UnstackView<UI_Popup>();
                                            },
                                        }, true);
                                    });
                                }, () =>
                                {
                                    Level.I.IsSaveDataSavingOrLoading = false;
                                }));
                        
                        // Set as soon as the load coroutine starts, not when it completes.
                        stage = Stage.Level;
                    },
                    null, false);
            }
            else
            {
                // Cases: a non-sandbox run always just enters Samsara. A sandbox save with thumb
                // data of another version is deleted. A sandbox directory with no thumb data
                // counts as incomplete and is deleted. Anything else enters Samsara.
                if (!Samsara.I.runningLevelIsSandBox)
                {
                    GotoSamsara(null);
                }
                else if (_info != null && _info.levelSaveDataVersion != SAVE_DATA_LEVEL_VERSION)
                {
                    GotoSamsara(() =>
                    {
                        // The deletion and the popup wait until Samsara has been entered.
                        FileIO.DeleteDirectory(saveLevelName);
                        UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                        {
                            Content = Config_LocalizedText.I.uiLoadDataVersionFail.Text.Text,
                            OnConfirm = () =>
                            {
                                UIManager.Instance.UnstackView<UI_Popup>();
                            },
                        }, true);
                    });
                }
                else if (FileIO.CheckDirectoryExists(saveLevelName))
                {
                    GotoSamsara(() =>
                    {
                        FileIO.DeleteDirectory(saveLevelName);
                        UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                        {
                            Content = Config_LocalizedText.I.uiLoadDataIncompleteFail.Text.Text,
                            OnConfirm = () =>
                            {
                                UIManager.Instance.UnstackView<UI_Popup>();
                            },
                        }, true);
                    });
                }
                else
                {
                    GotoSamsara(null);
                }
            }
        }, condition, false, false);
    }

    //上次存档失败导致的错误存档
    public void MoveToErrorSaveData(string _dir)
    {
        // The error folder holds one copy: the old copy is deleted before the failed directory is
        // moved in.
        if (FileIO.CheckDirectoryExists(_dir))
        {
            string errorDir = GetSavePath("Error_LastLevelSaveData");
            FileIO.DeleteDirectory(errorDir);
            FileIO.MoveDirectory(_dir, errorDir);
        }
    }

    //Samsara->指定地图
    public void LoadWorld(SandBoxWorld _world)
    {
        // Sandbox-only version of the resume path in StartGame: progress always goes to the
        // sandbox widgets. On failure the save is left where it is and not moved to the error
        // folder.
        string saveLevelName = _world.SavePath;
        SceneLoader.I.LoadScene("3_Level", 
            // 当场景加载完成（渐入完成），切换场景之前
            () =>
            {
                //提前退出上一个阶段
                Samsara.I.OnExit();
            }, () =>
            {
                UI_LevelHud levelHudView = UIManager.Instance.GetView<UI_LevelHud>();
                Level.I.IsSaveDataSavingOrLoading = true;
                StartCoroutine(
                    Progress.BalancedExecute(
                    Level.I.Load(saveLevelName), (p, _stepCount) =>
                    {
                        levelHudView.sandBoxLoadSlider.fillAmount = 1 - p.progress;
                        levelHudView.sandBoxLoadText.text = p.description + " " + p.progress.ToString("P1");

                        levelHudView.UpdateStageSigns();
                        FPSDisplay.timeScale = _stepCount * Config_Level.I.RealTimeToLogic / Time.deltaTime;
                    }, e =>
                    {
                        Level.I.IsSaveDataSavingOrLoading = false;
                        SceneLoader.I.CancelLoad();
                        BackToSamsara(null, () =>
                        {
                            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                            {
                                Content = Config_LocalizedText.I.uiLoadDataFail.Text.Text,
                                OnConfirm = () =>
                                {
                                    UIManager.Instance.UnstackView<UI_Popup>();
                                },
                            }, true);
                        });
                    }, () =>
                    {
                        Level.I.IsSaveDataSavingOrLoading = false;
                    }));
                //切换阶段
                stage = Stage.Level;
            },
            isComfirmChange: true);
    }

    //点击退出游戏按钮
    public void QuitGame()
    {
        //先存档
        SaveGameData();
        //再弹出回车提醒
        ShowExitPanel();
    }

    //非第一次游玩且没有沙盒存档时触发，开始新游戏
    //不符合顺序时需要设置为null
    //Samsara->Level
    public void LoadLevel(Config_SamsaraNode _node, ProcessNodeData _nodeData, List<Config_God> _gods, List<Config_Supply> _supplies)
    {
        //更新Samsara当前节点
        Samsara.I.processNode = _node;
        // Samsara is saved with the new node, marked not yet succeeded with its paganism stage
        // reset, before the scene changes, so that progress is on disk even if the level never
        // finishes loading.
        Samsara.I.isSuccessNode = false;
        Samsara.I.paganismStageIndex = 0;
        Samsara.I.Save();

        //切换场景
        SceneLoader.I.LoadScene("3_Level", 
            //当场景加载完成（渐入完成），切换场景之前
            () =>
            {
                //提前退出上一个阶段
                Samsara.I.OnExit();
            },
            //切换场景
            () =>
            {
                //更换Level暂存的数据
                Level.I.processNodeData = _nodeData; 
                Level.I.gods = _gods;
                Level.I.supplies = _supplies;

                // Each entry of every supply package is applied through supplyControl before
                // Level.I.Create and LevelGenerate run.
                foreach (Config_Supply supply in Level.I.supplies)
                {
                    foreach (var entry in supply.entryPackages.Entries)
                    {
                        Level.I.supplyControl.Effect(entry, 1);
                    }
                }

                //Level
                Level.I.Create();
                // Generation runs right after Create, and stage is set only once both have
                // finished in this callback.
                Level.I.LevelGenerate();

                //stage和场景是同步的，在所有内容完成后才转场，是游戏玩法的更换
                stage = Stage.Level;
            });
    }

    /// <summary>
    /// The last argument holds the transition while a level save or load is still running, so
    /// Level.OnExit and the Samsara scene do not cut into it.
    /// </summary>
    public void BackToSamsara(
        Action _onFadeOff = null,
        Action _onComplete = null)
    {
        SceneLoader.I.LoadScene("2_Samsara", () =>
        {
            Level.I.OnExit();
            _onFadeOff?.Invoke();
        }, () =>
        {
            Samsara.I.OnEnter();
            stage = Stage.Samsara;
            _onComplete?.Invoke();
        }, () => Level.I != null && Level.I.IsSaveDataSavingOrLoading);
    }

    /// <summary>
    /// Unlike BackToSamsara, this neither calls Level.OnExit nor waits on a save flag. StartGame
    /// uses it when no level has been entered yet.
    /// </summary>
    private void GotoSamsara(Action _callback)
    {
        SceneLoader.I.LoadScene("2_Samsara", null, () =>
        {
            Samsara.I.OnEnter();
            stage = Stage.Samsara;
            _callback?.Invoke();
        }, null, false);
    }

    /// <summary>
    /// On fade, leaves the current stage. In a level, the progress is saved to the sandbox world's
    /// path or to the slot's Level file. The load condition then waits for that save to finish.
    /// </summary>
    public void BackToMainMenu()
    {
        SceneLoader.I.LoadScene("1_MainMenu", () =>
        {
            switch (stage)
            {
                case Stage.MainMenu:
                    break;
                case Stage.Samsara:
                    Samsara.I.OnExit();
                    break;
                case Stage.Level:
                    Level.I.OnExit();

                    //先保存进度
                    string saveDataName = Level.I.IsSandBox ? Samsara.I.currentSandBoxWorld.SavePath : GetSavePath(SAVE_DATA_LEVEL);
                    // Only a successful save records the level name and sandbox flag in Samsara
                    // and saves Samsara, so StartGame can resume there. On failure only a popup is
                    // shown.
                    SaveLevelData(saveDataName, e =>
                    {
                        UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
                        {
                            Content = Config_LocalizedText.I.uiSaveDataFail.Text.Text,
                            OnConfirm = () =>
                            {
                                UIManager.Instance.UnstackView<UI_Popup>();
                            },
                        }, true);
                    },
                    () =>
                    {
                        Samsara.I.runningLevelSaveDataName = saveDataName;
                        Samsara.I.runningLevelIsSandBox = Level.I.IsSandBox;

                        Samsara.I.Save();
                    });
                    break;
            }
        }, () =>
        {
            stage = Stage.MainMenu;
        }, () => Level.I != null && Level.I.IsSaveDataSavingOrLoading);
    }

    /// <summary>
    /// Writes the JSON from Save() under SAVE_DATA_GAME. This includes slot dates changed by
    /// RefreshUserDate, which otherwise live only in memory.
    /// </summary>
    public void SaveGameData()
    {
        FileIO.Save(SAVE_DATA_GAME, Save());
    }

    /// <summary>
    /// 每次进行保存都会为存档文件刷新上次存档日期
    /// </summary>
    public void SaveLevelData(string _levelName, Action<Exception> _onException = null, Action _onComplete = null)
    {
        // The flag stays true from here until the exception or completion callback clears it.
        // BackToSamsara and BackToMainMenu wait on it.
        Level.I.IsSaveDataSavingOrLoading = true;
        StartCoroutine(Progress.BalancedExecute(
            SaveLevelDataCoroutine(_levelName),
            (p, _stepCount) =>
            {
                SceneLoader.I.loadText = p.description;
                SceneLoader.I.loadProgress = p.progress;

                FPSDisplay.timeScale = _stepCount * Config_Level.I.RealTimeToLogic / Time.deltaTime;
            },
            e =>
            {
                Level.I.IsSaveDataSavingOrLoading = false;
                _onException?.Invoke(e);
            },
            () =>
            {
                Level.I.IsSaveDataSavingOrLoading = false;
                _onComplete?.Invoke();
            }));
    }

    /// <summary>
    /// Stamps the slot date first, then streams the progress of FileIO.SaveDirectory. That call is
    /// given a callback which writes the level into the directory it supplies. The sequence ends
    /// with a final step at progress 1.
    /// </summary>
    public IEnumerable<Progress> SaveLevelDataCoroutine(string _levelName)
    {
        RefreshUserDate();
        foreach (Progress p in FileIO.SaveDirectory(_levelName, _tempDir => Level.I.Save(_tempDir)))
        {
            yield return p.MapTo(0, 1);
        }
        yield return new Progress(1, Config_LocalizedText.I.load_SerializationArchiveContent.Text.Text, true, 1);
        Debug.Log("存档完成");
    }

    /// <summary>
    /// 更新当前的存档日期
    /// </summary>
    public void RefreshUserDate()
    {
        userDatas[curUserData].date = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public void DeleteUserData(int _index)
    {
        // Removes only the slot's folder on disk. The matching userDatas entry is left unchanged.
        FileIO.DeleteDirectory("User_" + _index);
    }

    public void OnAddWishlist()
    {
        // The flag is set even when no store page can be opened. Without Steam the store page is
        // opened in the browser instead of the overlay.
        isWishlist = true;

        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlayToStore(new AppId_t(STEAM_APP_ID), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }
        else
        {
            Debug.Log("未检测到Steam");
            Application.OpenURL("https://store.steampowered.com/app/" + STEAM_APP_ID + "/_/");
        }
    }

    /// <summary>
    /// JsonUtility builds this through its initializers, so a field missing from older JSON keeps
    /// its default here. For example, isFirstPlay reads as true.
    /// </summary>
    [Serializable]
    public class Data
    {
        public int curUserData;
        public UserData[] userDatas;
        public float mainVolume = 1;
        public float musicVolume = 0.5f;
        public float soundVolume = 0.5f;
        public float dubbingVolume = 0.5f;
        public string languageCode;
        public FullScreenMode screenModeType;
        public Vector2Int screenResolution;
        public bool verticalSync;
        public int graphicsQualityIndex;
        public bool isWishlist;
        public bool isFirstPlay = true;
        public NameStyle nameStyle;
    }

    /// <summary>
    /// The quality is stored as its index in graphicsQualities. A quality not in that list is
    /// stored as -1, which Load maps back to the first entry.
    /// </summary>
    public string Save()
    {
        Data data = new Data
        {
            curUserData = curUserData,
            userDatas = userDatas,
            mainVolume = mainVolume,
            musicVolume = musicVolume,
            soundVolume = soundVolume,
            dubbingVolume = dubbingVolume,
            languageCode = languageCode,
            screenModeType = screenModeType,
            screenResolution = screenResolution,
            verticalSync = verticalSync,
            graphicsQualityIndex = graphicsQualities.IndexOf(graphicsQuality),
            isWishlist = isWishlist,
            isFirstPlay = isFirstPlay,
            nameStyle = nameStyle
        };
        return JsonUtility.ToJson(data);
    }

    /// <summary>
    /// Null or empty text returns early and changes nothing, so the current inspector values stay
    /// in place.
    /// </summary>
    public void Load(string _json)
    {
        if (String.IsNullOrEmpty(_json))
            return;

        Data data = JsonUtility.FromJson<Data>(_json);

        curUserData = data.curUserData;
        // The saved array replaces the field, so slot count and contents come straight from the
        // file.
        userDatas = data.userDatas;
        mainVolume = data.mainVolume;
        musicVolume = data.musicVolume;
        soundVolume = data.soundVolume;
        dubbingVolume = data.dubbingVolume;
        languageCode = data.languageCode;
        screenModeType = data.screenModeType;
        screenResolution = data.screenResolution;
        verticalSync = data.verticalSync;
        // An index outside graphicsQualities (-1 from IndexOf for a quality missing at save time,
        // or a list shortened since the save) falls back to the first entry. A reordered list
        // still changes which entry is picked.
        graphicsQuality = data.graphicsQualityIndex >= 0 && data.graphicsQualityIndex < graphicsQualities.Count
            ? graphicsQualities[data.graphicsQualityIndex]
            : graphicsQualities.FirstOrDefault();
        isWishlist = data.isWishlist;
        isFirstPlay = data.isFirstPlay;
        nameStyle = data.nameStyle;
    }
    #endregion

    /// <summary>
    /// Set only when quitting is confirmed, or when the popup cannot be shown, so that the next
    /// quit request passes OnWantsToQuit.
    /// </summary>
    public bool allowQuit;

    /// <summary>
    /// Static, so any code can let the next quit request through without confirmation.
    /// </summary>
    public static bool forceQuit;
    private void OnEnable()
    {
        Application.wantsToQuit += OnWantsToQuit;
    }

    private void OnDisable()
    {
        Application.wantsToQuit -= OnWantsToQuit;
    }

    /// <summary>
    /// Returning false cancels the quit request and shows the confirmation popup instead.
    /// Confirming sets allowQuit and calls Application.Quit again, and that call is allowed.
    /// </summary>
    private bool OnWantsToQuit()
    {
        if (forceQuit)
        {
            return true;
        }
        if (allowQuit)
        {
            return true;
        }
        else
        {
            ShowExitPanel();
            return false;
        }
    }
    public void ShowExitPanel()
    {
        // If showing the popup throws, for example before UIManager exists, the game quits at once
        // instead of blocking the request.
        try
        {
            UIManager.Instance.StackView<UI_Popup>(new UIRequest_Popup
            {
                Content = Config_LocalizedText.I.uiQuitConfirmTip.Text.Text,
                OnConfirm = () =>
                {
                    allowQuit = true;
                    Application.Quit();
                },
                OnCancel = () =>
                {
                    UIManager.Instance.UnstackView<UI_Popup>();
                },
            }, true);
        }
        catch (Exception)
        {
            allowQuit = true;

            Application.Quit();
        }
    }

}

/// <summary>
/// 为存档时记录的名称及日期
/// </summary>
[Serializable]
public class UserData
{
    /// <summary>
    /// Marks a slot as in use. Awake sets it for slot 0; the constructor leaves it false.
    /// </summary>
    public bool isUsed;
    public string name;
    /// <summary>
    /// Unix seconds (UTC), written when the slot is made and by RefreshUserDate.
    /// </summary>
    public long date;

    public UserData() { }
    public UserData(string _name, long _date)
    {
        name = _name;
        date = _date;
    }
}
