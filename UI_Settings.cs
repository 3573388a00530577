/*
 * Builds a settings view whose sliders, dropdowns and toggle write straight into fields on Game.I.
 * Each change is followed by Game.I.UpdateSettings, or by the onNameStyleChange callback for the
 * name style. OnInitInternal fills the fixed option lists once and attaches the listeners. Refresh
 * works the other way: it copies the current Game.I values back into the controls with the
 * WithoutNotify setters, so showing a value never fires a listener. Opening refreshes and sets the
 * side box by game stage, each frame redraws the volume numbers and checks the UIExit button, and
 * closing saves the game data before calling the request's OnClose.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置页
/// </summary>
public class UI_Settings : UI_Base<UIRequest_Settings>
{
    public GameObject boxSideObj;

    public Slider mainVolume;
    public Slider musicVolume;
    public Slider soundVolume;
    public Slider dubbingVolume;

    public TMP_Dropdown windowMode;
    public TMP_Dropdown resolution;
    public TMP_Dropdown imageQuality;
    public TMP_Dropdown language;
    public TMP_Dropdown nameStyle;
    public Toggle verticalSync;

    public TextMeshProUGUI mainVolumeText;
    public TextMeshProUGUI musicVolumeText;
    public TextMeshProUGUI soundVolumeText;
    public TextMeshProUGUI dubbingVolumeText;

    private Resolution[] resolutions;
    private List<Vector2Int> uniqueResolutions;
    /// <summary>
    /// Maps the window-mode dropdown index to a FullScreenMode. Refresh reads this map in reverse
    /// with First, so Game.I.screenModeType must hold one of these three values whenever the view
    /// refreshes.
    /// </summary>
    private Dictionary<int, FullScreenMode> fullScreenModes = new Dictionary<int, FullScreenMode>
    {
        { 0, FullScreenMode.ExclusiveFullScreen },
        { 1, FullScreenMode.FullScreenWindow },
        { 2, FullScreenMode.Windowed },
    };

    protected override void OnInitInternal()
    {
        language.ClearOptions();
        // The order of these options fixes the index mapping used by the switch below and by the
        // reverse switch in Refresh.
        language.AddOptions(new List<TMP_Dropdown.OptionData>
        {
            new TMP_Dropdown.OptionData("中文"),
            new TMP_Dropdown.OptionData("繁體中文"),
            new TMP_Dropdown.OptionData("English"),
        });
        language.onValueChanged.AddListener(value =>
        {
            switch (value)
            {
                case 0:
                    Game.I.languageCode = "zh";
                    break;
                case 1:
                    Game.I.languageCode = "zh-TW";
                    break;
                case 2:
                    Game.I.languageCode = "en";
                    break;
            }
            Game.I.UpdateSettings();
            // Refresh rebuilds the window-mode, quality and name-style options from
            // Config_LocalizedText, so their labels are read again after the language code
            // changes.
            Refresh();
        });

        // Each slider hands its raw value to Game.I. The number beside it is redrawn only in
        // OnUpdateInternal and Refresh.
        mainVolume.onValueChanged.AddListener(a =>
        {
            Game.I.mainVolume = a;
            Game.I.UpdateSettings();
        });
        musicVolume.onValueChanged.AddListener(a =>
        {
            Game.I.musicVolume = a;
            Game.I.UpdateSettings();
        });
        soundVolume.onValueChanged.AddListener(a =>
        {
            Game.I.soundVolume = a;
            Game.I.UpdateSettings();
        });
        dubbingVolume.onValueChanged.AddListener(a =>
        {
            Game.I.dubbingVolume = a;
            Game.I.UpdateSettings();
        });

        resolutions = Screen.resolutions;
        // Screen.resolutions can list one size several times, once per refresh rate. Distinct on
        // width and height keeps one entry for each size. The list is then sorted widest first
        // and, for equal widths, tallest first, for example 1920x1080, 1600x900, 1280x1024,
        // 1280x720. The dropdown index is the index into this list.
        uniqueResolutions = resolutions
            .Select(r => new Vector2Int(r.width, r.height))
            .Distinct()
            .OrderByDescending(r => r.x)
            .ThenByDescending(r => r.y)
            .ToList();
        resolution.ClearOptions();
        resolution.AddOptions(uniqueResolutions.Select((res, index) => res.x + " x " + res.y).ToList());
        resolution.onValueChanged.AddListener(value =>
        {
            Game.I.screenResolution = uniqueResolutions[value];
            Game.I.UpdateSettings();
            Refresh();
        });

        windowMode.ClearOptions();
        windowMode.AddOptions(new List<string>
        {
            Config_LocalizedText.I.uiFullScreen.Text.Text,
            Config_LocalizedText.I.uiMaxWindow.Text.Text,
            Config_LocalizedText.I.uiWindow.Text.Text,
        });
        windowMode.onValueChanged.AddListener(value =>
        {
            Game.I.screenModeType = fullScreenModes[value];
            Game.I.UpdateSettings();
            Refresh();
        });

        imageQuality.ClearOptions();
        // The listener below uses the dropdown position directly as an index into
        // Game.I.graphicsQualities, so option i stands for the i-th quality.
        imageQuality.AddOptions(Game.I.graphicsQualities.Select(a => a.DisplayName.Text).ToList());
        imageQuality.onValueChanged.AddListener(_value =>
        {
            Game.I.graphicsQuality = Game.I.graphicsQualities[_value];
            Game.I.UpdateSettings();
        });

        verticalSync.onValueChanged.AddListener(_value =>
        {
            Game.I.verticalSync = _value;
            Game.I.UpdateSettings();
        });

        // The name style goes through onNameStyleChange instead of UpdateSettings. Its options are
        // added only in Refresh, which OnOpenInternal runs on every open.
        nameStyle.onValueChanged.AddListener(value =>
        {
            Game.I.nameStyle = (NameStyle)nameStyle.value;
            Game.I.onNameStyleChange?.Invoke();
            Refresh();
        });
    }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        Refresh();
        // The side box is hidden in the main menu and shown during Samsara and Level. Any other
        // stage leaves it as it was.
        switch (Game.I.stage)
        {
            case Game.Stage.MainMenu:
                boxSideObj.SetActive(false);
                break;
            case Game.Stage.Samsara:
                boxSideObj.SetActive(true);
                break;
            case Game.Stage.Level:
                boxSideObj.SetActive(true);
                break;
        }
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // Shows each volume in tenths, rounded down: 0.75 becomes 7 and 0.999 becomes 9.
        mainVolumeText.text = Mathf.FloorToInt(Game.I.mainVolume * 10f).ToString();
        musicVolumeText.text = Mathf.FloorToInt(Game.I.musicVolume * 10f).ToString();
        soundVolumeText.text = Mathf.FloorToInt(Game.I.soundVolume * 10f).ToString();
        dubbingVolumeText.text = Mathf.FloorToInt(Game.I.dubbingVolume * 10f).ToString();

        if (UIManager.Instance.IsButtonDown("UIExit"))
            UIManager.Instance.UnstackView<UI_Settings>(true, null);
    }

    /// <summary>
    /// Copies Game.I into every control without firing its listeners, so the language, resolution,
    /// window-mode and name-style listeners can call it without looping.
    /// </summary>
    public void Refresh()
    {
        mainVolume.SetValueWithoutNotify(Game.I.mainVolume);
        musicVolume.SetValueWithoutNotify(Game.I.musicVolume);
        soundVolume.SetValueWithoutNotify(Game.I.soundVolume);
        dubbingVolume.SetValueWithoutNotify(Game.I.dubbingVolume);

        mainVolumeText.text = Mathf.FloorToInt(Game.I.mainVolume * 10f).ToString();
        musicVolumeText.text = Mathf.FloorToInt(Game.I.musicVolume * 10f).ToString();
        soundVolumeText.text = Mathf.FloorToInt(Game.I.soundVolume * 10f).ToString();
        dubbingVolumeText.text = Mathf.FloorToInt(Game.I.dubbingVolume * 10f).ToString();

        windowMode.ClearOptions();
        windowMode.AddOptions(new List<string>
        {
            Config_LocalizedText.I.uiFullScreen.Text.Text,
            Config_LocalizedText.I.uiMaxWindow.Text.Text,
            Config_LocalizedText.I.uiWindow.Text.Text,
        });
        // The window-mode labels are rebuilt here, then the stored mode is turned back into its
        // dropdown index.
        windowMode.SetValueWithoutNotify(fullScreenModes.First(a => a.Value == Game.I.screenModeType).Key);

        // IndexOf returns -1 when the stored resolution is not one of the listed sizes.
        resolution.SetValueWithoutNotify(uniqueResolutions.IndexOf(Game.I.screenResolution));

        imageQuality.ClearOptions();
        imageQuality.AddOptions(new List<string>
        {
            Config_LocalizedText.I.uiSuperHigh.Text.Text,
            Config_LocalizedText.I.uiHigh.Text.Text,
            Config_LocalizedText.I.uiMiddle.Text.Text,
            Config_LocalizedText.I.uiLow.Text.Text,
            Config_LocalizedText.I.uiSuperLow.Text.Text,
        });
        imageQuality.SetValueWithoutNotify(Game.I.graphicsQualities.IndexOf(Game.I.graphicsQuality));

        verticalSync.SetIsOnWithoutNotify(Game.I.verticalSync);

        // A language code other than these three leaves the dropdown on its previous choice.
        switch (Game.I.languageCode)
        {
            case "zh":
                language.SetValueWithoutNotify(0);
                break;
            case "zh-TW":
                language.SetValueWithoutNotify(1);
                break;
            case "en":
                language.SetValueWithoutNotify(2);
                break;
        }

        nameStyle.ClearOptions();
        nameStyle.AddOptions(new List<string>
        {
            Config_LocalizedText.I.uiGreece.Text.Text,
            Config_LocalizedText.I.uiChina.Text.Text,
        });
        nameStyle.SetValueWithoutNotify((int)Game.I.nameStyle);
    }

    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // Settings changed while the view was open are saved here, once per close rather than on
        // each change.
        Game.I.SaveGameData();
        Request.OnClose?.Invoke();
    }
}
