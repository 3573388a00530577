/*
 * One row of the artifact mod editor, bound to an ArtifactModItem through Setup. Awake sets up the
 * controls: a file dialog for the icon path, and text fields and dropdowns that write into
 * Item.config, stamp updateTime and redraw. The save, delete and two edit buttons only call
 * callbacks set by the owner, so saving and deleting happen there. Refresh writes values back with
 * SetValueWithoutNotify so redrawing does not fire the dropdown handlers again. Item must be set
 * before any control is used, because every handler reads it.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFB;

public class UIPart_Mod_ArtifactItem : MonoBehaviour
{
    public TextMeshProUGUI index;

    public Image icon;
    public Button btnIcon;
    public TMP_InputField title;
    public TMP_InputField des;
    public TMP_Dropdown rarity;
    public TMP_Dropdown specifyGod;
    public TextMeshProUGUI date;
    public Button btnEditorRef;
    public Button btnEditorEffect;
    public Button btnSave;
    public Button btnDelete;

    /// <summary>
    /// Null until Setup runs.
    /// </summary>
    public ArtifactModItem Item { get; private set; }
    public Action<ArtifactModItem> OnDelete { get; set; }
    public Action<ArtifactModItem> OnSave { get; set; }
    public Action<ArtifactModItem> OnEditRefDetails { get; set; }
    public Action<ArtifactModItem> OnEditEffect { get; set; }
    void Awake()
    {
        btnIcon.onClick.AddListener(() =>
        {
            var extensions = new[] { new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "bmp", "tga"), new ExtensionFilter("All Files", "*"), };
            // Single selection; a cancelled dialog gives an empty array, which the check below
            // handles.
            string[] paths = StandaloneFileBrowser.OpenFilePanel("选择图片", "", extensions, false);
            // 检查用户是否选择了文件
            if (paths.Length > 0)
            {
                string selectedPath = paths[0];
                Debug.Log("选择的图片路径: " + selectedPath);
                // Stores the chosen file path as it is; Refresh loads the sprite from it through
                // ModManager.
                Item.iconPath = selectedPath;
                Refresh();
            }
            else
            {
                Debug.Log("未选择任何文件");
            }
        });

        // onEndEdit fires when editing finishes, not on each keystroke, so updateTime changes once
        // per edit.
        title.onEndEdit.AddListener(_value =>
        {
            Item.config.displayName = _value;
            Item.updateTime = DateTime.Now;
            Refresh();
        });

        des.onEndEdit.AddListener(_value =>
        {
            Item.config.description = _value;
            Item.updateTime = DateTime.Now;
            Refresh();
        });


        // Options are built once in Awake in table order, so a dropdown index is also an index
        // into ConfigTables.I.rarities.
        rarity.ClearOptions();
        List<TMP_Dropdown.OptionData> _dropdownOptions = new List<TMP_Dropdown.OptionData>();
        foreach (var _option in ConfigTables.I.rarities)
        {
            _dropdownOptions.Add(new TMP_Dropdown.OptionData(_option.displayName));
        }
        rarity.AddOptions(_dropdownOptions);
        rarity.onValueChanged.AddListener(_value =>
        {
            Item.config.raity = ConfigTables.I.rarities[_value];
            Item.updateTime = DateTime.Now;
            Refresh();
        });


        specifyGod.ClearOptions();
        List<TMP_Dropdown.OptionData> _dropdownOptions2 = new List<TMP_Dropdown.OptionData>();
        // An extra first option stands for no god, which shifts every god by one; index 3 maps to
        // gods[2].
        _dropdownOptions2.Add(new TMP_Dropdown.OptionData("无"));
        foreach (var _option in ConfigTables.I.gods)
        {
            _dropdownOptions2.Add(new TMP_Dropdown.OptionData(_option.displayName));
        }
        specifyGod.AddOptions(_dropdownOptions2);
        specifyGod.onValueChanged.AddListener(_value =>
        {
            Item.config.specifyGod = _value == 0 ? null : ConfigTables.I.gods[_value - 1];
            Item.updateTime = DateTime.Now;
            Refresh();
        });

        btnDelete.onClick.AddListener(() =>
        {
            OnDelete?.Invoke(Item);
        });
        btnSave.onClick.AddListener(() =>
        {
            OnSave?.Invoke(Item);
        });

        btnEditorRef.onClick.AddListener(() =>
        {
            OnEditRefDetails?.Invoke(Item);
        });
        // The detail getters are lambdas run later, so they read whatever Item is bound when the
        // tooltip is shown.
        btnEditorRef.GetComponent<UIPart_EventTrigger>().SetDetail(() =>
        {
            return Item.config.GetMainDetail();
        }, () =>
        {
            return Item.config.GetSecDetails();
        });

        btnEditorEffect.onClick.AddListener(() =>
        {
            OnEditEffect?.Invoke(Item);
        });
    }

    public void Setup(ArtifactModItem _item)
    {
        Item = _item;
        Refresh();
    }

    public void Refresh()
    {
        // Shows the id counted from one; id 0 shows "1".
        index.text = $"{Item.id + 1}";
        title.text = Item.config.displayName;
        des.text = Item.config.description;

        rarity.SetValueWithoutNotify(ConfigTables.I.rarities.IndexOf(Item.config.raity));
        // The reverse of the mapping in the handler: null gives 0, and gods[k] gives k + 1.
        specifyGod.SetValueWithoutNotify(Item.config.specifyGod == null ? 0 : ConfigTables.I.gods.IndexOf(Item.config.specifyGod) + 1);
        date.text = Item.updateTime.ToString("yyyy-MM-dd HH:mm:ss");
        icon.sprite = ModManager.Instance.LoadSprite(Item.iconPath);
    }
}
