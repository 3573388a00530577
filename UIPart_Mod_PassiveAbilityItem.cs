/*
 * Edits one PassiveAbility as a row of controls: two toggles for its trigger and state effects, a
 * trigger-type dropdown, and panels for the probability and unit-collection parameters that the
 * chosen type needs. Awake builds the dropdown options and attaches listeners once. Each listener
 * reads PassiveAbility at the moment it fires, writes the changed value into it, and usually calls
 * Refresh. Refresh copies the ability back into the controls without firing listeners. Which
 * panels show comes from GetEntryParameters, which reads the parameter list from the trigger
 * type's enum label; a parameter's position in that list is its index into Entry.parameters.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// Awake has to run before Setup, because Awake fills the dropdown options that Refresh selects by
/// index. Setup has to run before any control event, because every listener dereferences
/// PassiveAbility.
/// </summary>
public class UIPart_Mod_PassiveAbilityItem : MonoBehaviour
{
    #region UIPart_PassiveAbilityItem組み込み

    //=========================================================================
    // UIの参照

    public PassiveAbility PassiveAbility { get; set; }
    /// <summary>
    /// Toggle for PassiveAbility.triggerEffect; triggerEffectTrans is shown only while it is on,
    /// and stateEffectToggle and stateEffectTrans pair the same way.
    /// </summary>
    public Toggle triggerEffectToggle;
    public Transform triggerEffectTrans;
    public Toggle stateEffectToggle;
    public Transform stateEffectTrans;
    /// <summary>
    /// Only raises OnDelete; removing the ability and redrawing are left to whoever set the
    /// handler.
    /// </summary>
    public Button btnDelete;

    // 確率の値生成UIプレハブ
    // TMP_Dropdown＋値のインプット(IntかFloatか)＋逆引き参照のボタン最大3つ(条件が不要の場合は非表示に)
    public TMP_Dropdown triggerTypeDropdown;

    // 確率
    public GameObject probObj;              // 要素として必要ならオンにする
    /// <summary>
    /// The option index is used directly as the ProbType value, both when it changes and in
    /// Refresh.
    /// </summary>
    public TMP_Dropdown probType;
    public TMP_InputField probValueInputField;
    public TMP_Dropdown probBlackboardDropdown;

    // 単位フィルタ
    public GameObject unitCollectionObj;        // 要素として必要ならオンにする
    public TMP_Dropdown unitCollectionType;
    public TMP_InputField unitCollectionValueInputField;
    public TMP_Dropdown unitCollectionBlackboardDropdown;
    /// <summary>
    /// Each text shows the values currently chosen, joined by the localized delimiter in Refresh;
    /// the Editor button beside it opens a popup to change them.
    /// </summary>
    public TextMeshProUGUI unitCollection_BasicType;
    public Button unitCollection_BasicTypeEditor;
    public TextMeshProUGUI unitCollection_BodySizeType;
    public Button unitCollection_BodySizeTypeEditor;
    public TextMeshProUGUI unitCollection_FoodHabitType;
    public Button unitCollection_FoodHabitTypeEditor;
    public TextMeshProUGUI unitCollection_WorldType;
    public Button unitCollection_WorldTypeEditor;
    /// <summary>
    /// Switches unitSelector.isRequest; while it is off, unitCollection_IsRequestObj with the
    /// unit-flag, faith and feature filters is hidden and Refresh skips updating it.
    /// </summary>
    public Toggle unitCollection_IsRequestToggle;
    public GameObject unitCollection_IsRequestObj;
    public TextMeshProUGUI unitCollection_UnitFlag;
    public Button unitCollection_UnitFlagEditor;
    /// <summary>
    /// Option 0 is "Null" and option n is ConfigTables.I.faiths[n-1]; the not-faith dropdown uses
    /// the same layout.
    /// </summary>
    public TMP_Dropdown unitCollection_FaithDropdown;
    public TMP_Dropdown unitCollection_NotFaithDropdown;
    public TextMeshProUGUI unitCollection_Feature;
    public Button unitCollection_FeatureEditor;
    public TextMeshProUGUI unitCollection_NotFeature;
    public Button unitCollection_NotFeatureEditor;
    public TextMeshProUGUI unitCollection_Buff;
    public Button unitCollection_BuffEditor;
    public TextMeshProUGUI unitCollection_NotBuff;
    public Button unitCollection_NotBuffEditor;

    //=========================================================================
    // ポップアップの参照

    public UIPart_Mod_EnumFlag enumFlagPopup;
    /// <summary>
    /// Serves both the feature and not-feature editors.
    /// </summary>
    public UIPart_Mod_DetailOptionsPopup detailOptionPopup;


    //=========================================================================
    // イベント
    public Action<PassiveAbility> OnDelete { get; set; }


    //=========================================================================
    // UnityEvent

    private void Awake()
    {
        // Both effect panels start hidden until Refresh shows them from the ability's flags.
        this.triggerEffectTrans.gameObject.SetActive(false);
        triggerEffectToggle.SetIsOnWithoutNotify(false);
        // Stores the toggle state on the ability, then Refresh shows or hides the matching panel.
        triggerEffectToggle.onValueChanged.AddListener(a =>
        {
            PassiveAbility.triggerEffect = a;
            Refresh();
        });
        this.stateEffectTrans.gameObject.SetActive(false);
        stateEffectToggle.SetIsOnWithoutNotify(false);
        stateEffectToggle.onValueChanged.AddListener(a =>
        {
            PassiveAbility.stateEffect = a;
            Refresh();
        });

        btnDelete.onClick.AddListener(() =>
        {
            // With no handler set, the button does nothing.
            OnDelete?.Invoke(PassiveAbility);
        });

        // トリガータイプドロップダウンリストの作成
        triggerTypeDropdown.ClearOptions();
        var triggerTypeOptions = new List<TMP_Dropdown.OptionData>();
        // Options follow Enum.GetValues order, so an option index maps to a value through
        // EnumExtend.GetValueByIndex, and Refresh maps back through GetIndex.
        foreach (PassiveTriggerType triggerType in Enum.GetValues(typeof(PassiveTriggerType)))
        {
            triggerTypeOptions.Add(new TMP_Dropdown.OptionData(EnumLabelCache<PassiveTriggerType>.Get(triggerType)));
        }
        triggerTypeDropdown.AddOptions(triggerTypeOptions);
        triggerTypeDropdown.onValueChanged.AddListener(a =>
        {
            // CreateParameters rebuilds Entry.parameters for the new type before Refresh, so the
            // slots match the new label before Refresh indexes into them.
            PassiveAbility.passiveTriggerEntry.Entry.type = (int)EnumExtend.GetValueByIndex<PassiveTriggerType>(a);
            PassiveAbility.passiveTriggerEntry.Entry.CreateParameters();
            Refresh();
        });

        // 確率タイプドロップダウンリストの作成
        probType.ClearOptions();
        var probTypeOptions = new List<TMP_Dropdown.OptionData>();
        foreach (ProbType type in Enum.GetValues(typeof(ProbType)))
        {
            probTypeOptions.Add(new TMP_Dropdown.OptionData(EnumLabelCache<ProbType>.Get(type)));
        }
        probType.AddOptions(probTypeOptions);
        probType.onValueChanged.AddListener(a =>
        {
            // The probability slot is found by Prob's position in the label's parameter list,
            // which must line up with Entry.parameters; IndexOf finds only the first Prob. The
            // control is reachable only while Refresh shows probObj, which needs Prob in that
            // list.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.Prob);
            // Casts the option index straight to ProbType, mirroring (int)prob.type in Refresh.
            // Refresh then chooses between the value field and the blackboard dropdown.
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].prob.type = (ProbType)a;
            Refresh();
        });
        probValueInputField.onEndEdit.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.Prob);
            // Runs when editing ends, not on each keystroke. The invariant culture expects a dot
            // decimal point, such as "0.25", the same form Refresh writes. No Refresh follows, so
            // the field keeps the text as typed.
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].prob.prob = float.Parse(a, NumberStyles.Float, CultureInfo.InvariantCulture);
        });
        probBlackboardDropdown.ClearOptions();

        // 単位フィルタ関連
        // 選択ドロップボックス
        unitCollectionType.ClearOptions();
        var unitCollectionOptions = new List<TMP_Dropdown.OptionData>();
        foreach (CollectionType type in Enum.GetValues(typeof(CollectionType)))
        {
            unitCollectionOptions.Add(new TMP_Dropdown.OptionData(EnumLabelCache<CollectionType>.Get(type)));
        }
        unitCollectionType.AddOptions(unitCollectionOptions);
        unitCollectionType.onValueChanged.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            // Unlike probType, this maps the option index through GetValueByIndex, so it does not
            // depend on CollectionType's numeric values.
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.collection.collectionType = EnumExtend.GetValueByIndex<CollectionType>(a);
            Refresh();
        });
        unitCollectionValueInputField.onEndEdit.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var collection = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.collection;
            // The target field depends on the current collection type: RandomCount parses an
            // integer into randomCount, Ratio parses a float into ratio, and any other type leaves
            // the collection unchanged.
            switch (collection.collectionType)
            {
                case CollectionType.RandomCount:
                    collection.randomCount = int.Parse(a);
                    break;
                case CollectionType.Ratio:
                    collection.ratio = float.Parse(a, NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
            }
        });
        unitCollectionBlackboardDropdown.ClearOptions();

        unitCollection_BasicTypeEditor.onClick.AddListener(() =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            // The unitChecker is fetched at click time and captured by the callback. When the
            // popup confirms, the callback writes the popup's CurrentFlag back into it and redraws
            // the labels. The popup opens on the current flags.
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            enumFlagPopup.gameObject.SetActive(true);
            enumFlagPopup.Open(unitChecker.unitSelector.basicType,() =>
            {
                unitChecker.unitSelector.basicType = (UnitBasicType)this.enumFlagPopup.CurrentFlag;
                Refresh();
            });
        });
        unitCollection_BodySizeTypeEditor.onClick.AddListener(() =>
        {
            // Same pattern as the basic-type editor, for bodySizeType.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            enumFlagPopup.gameObject.SetActive(true);
            enumFlagPopup.Open(unitChecker.unitSelector.bodySizeType,() =>
            {
                unitChecker.unitSelector.bodySizeType = (BodySizeType)this.enumFlagPopup.CurrentFlag;
                Refresh();
            });
        });
        unitCollection_FoodHabitTypeEditor.onClick.AddListener(() =>
        {
            // Same pattern, for foodHabitType.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            enumFlagPopup.gameObject.SetActive(true);
            enumFlagPopup.Open(unitChecker.unitSelector.foodHabitType,() =>
            {
                unitChecker.unitSelector.foodHabitType = (FoodHabitType)this.enumFlagPopup.CurrentFlag;
                Refresh();
            });
        });
        unitCollection_WorldTypeEditor.onClick.AddListener(() =>
        {
            // Same pattern, for worldType.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            enumFlagPopup.gameObject.SetActive(true);
            enumFlagPopup.Open(unitChecker.unitSelector.worldType,() =>
            {
                unitChecker.unitSelector.worldType = (WorldType)this.enumFlagPopup.CurrentFlag;
                Refresh();
            });
        });
        unitCollection_IsRequestToggle.onValueChanged.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            // The Refresh after this shows or hides the panel holding the unit-flag, faith and
            // feature filters.
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker.unitSelector.isRequest = a;
            Refresh();
        });

        // UnitChecker
        unitCollection_UnitFlagEditor.onClick.AddListener(() =>
        {
            // Same flag-popup pattern, for unitSelector.unitFlag.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            enumFlagPopup.gameObject.SetActive(true);
            enumFlagPopup.Open(unitChecker.unitSelector.unitFlag, () =>
            {
                unitChecker.unitSelector.unitFlag = (UnitFlag)this.enumFlagPopup.CurrentFlag;
                Refresh();
            });
        });

        // UnitSelector
        unitCollection_FaithDropdown.ClearOptions();
        var faithOptions = new List<TMP_Dropdown.OptionData>();
        // The leading "Null" option shifts every faith by one. Option a therefore stores
        // faiths[a-1], and option 0 stores null; for example, option 2 stores faiths[1]. Refresh
        // reverses this with IndexOf + 1.
        faithOptions.Add(new TMP_Dropdown.OptionData("Null"));
        foreach (var faith in ConfigTables.I.faiths)
        {
            faithOptions.Add(new TMP_Dropdown.OptionData(faith.DisplayName.Text));
        }
        unitCollection_FaithDropdown.AddOptions(faithOptions);
        unitCollection_FaithDropdown.onValueChanged.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker.unitSelector.faith = a > 0 ? ConfigTables.I.faiths[a-1] : null;
            Refresh();
        });
        unitCollection_NotFaithDropdown.ClearOptions();
        // Same layout as the faith dropdown, but writes notFaith.
        var notFaithOptions = new List<TMP_Dropdown.OptionData>();
        notFaithOptions.Add(new TMP_Dropdown.OptionData("Null"));
        foreach (var faith in ConfigTables.I.faiths)
        {
            notFaithOptions.Add(new TMP_Dropdown.OptionData(faith.DisplayName.Text));
        }
        unitCollection_NotFaithDropdown.AddOptions(notFaithOptions);
        unitCollection_NotFaithDropdown.onValueChanged.AddListener(a =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker.unitSelector.notFaith = a > 0 ? ConfigTables.I.faiths[a-1] : null;
            Refresh();
        });
        unitCollection_FeatureEditor.onClick.AddListener(() =>
        {
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            detailOptionPopup.gameObject.SetActive(true);
            // The popup receives the current features and the full feature table. On confirm, the
            // list is cleared and refilled in place from Selects, so unitSelector keeps the same
            // list object.
            detailOptionPopup.Open(unitChecker.unitSelector.features, ConfigTables.I.features, () =>
            {
                unitChecker.unitSelector.features.Clear();
                unitChecker.unitSelector.features.AddRange(detailOptionPopup.Selects.Select(a=> a as Config_Feature).ToArray());
                Refresh();
            });
        });
        unitCollection_NotFeatureEditor.onClick.AddListener(() =>
        {
            // Same as the feature editor, for notFeatures.
            var parameters = GetEntryParameters(PassiveAbility.passiveTriggerEntry.Entry.Type);
            var index = parameters.IndexOf(ValueType.UnitCollection);
            var unitChecker = PassiveAbility.passiveTriggerEntry.Entry.parameters[index].unitCollection.unitChecker;
            detailOptionPopup.gameObject.SetActive(true);
            detailOptionPopup.Open(unitChecker.unitSelector.notFeatures, ConfigTables.I.features, () =>
            {
                unitChecker.unitSelector.notFeatures.Clear();
                unitChecker.unitSelector.notFeatures.AddRange(detailOptionPopup.Selects.Select(a => a as Config_Feature).ToArray());
                Refresh();
            });
        });
    }

    //UIの初期化
    public void Setup(PassiveAbility _ability)
    {
        // The popup reuses rows, so Setup can be called again with a different ability; the Awake
        // listeners read this property when they fire and follow the new one.
        this.PassiveAbility = _ability;
        // Refresh dereferences passiveTriggerEntry.Entry, so a missing package is created first,
        // with the parameters its first trigger type's label lists.
        if(this.PassiveAbility.passiveTriggerEntry == null)
        {
            this.PassiveAbility.passiveTriggerEntry = new EntryPackage<PassiveTriggerType>();
            this.PassiveAbility.passiveTriggerEntry.Entry.CreateParameters();
        }
        Refresh();
    }


    //UIの更新
    public void Refresh()
    {
        // The WithoutNotify setters keep Refresh from firing the control listeners, which would
        // write values back into the ability and call Refresh again.
        triggerEffectToggle.SetIsOnWithoutNotify(PassiveAbility.triggerEffect);
        stateEffectToggle.SetIsOnWithoutNotify(PassiveAbility.stateEffect);

        triggerEffectTrans.gameObject.SetActive(PassiveAbility.triggerEffect);
        stateEffectTrans.gameObject.SetActive(PassiveAbility.stateEffect);


        var triggerType = PassiveAbility.passiveTriggerEntry.Entry.Type;
        triggerTypeDropdown.SetValueWithoutNotify(EnumExtend.GetIndex<PassiveTriggerType>(triggerType));

        // トリガータイプのラベルから各値生成UIに必要なパラメータを読み取る
        var parameters = GetEntryParameters(triggerType);

        // プロブ生成UIのオンオフ
        probObj.SetActive(parameters.Contains(ValueType.Prob));
        // プロブ生成UIのインプットのデフォルト値設定
        if (probObj.activeSelf)
        {
            // A null Prob in the slot is replaced by a new one stored back on the entry, so the
            // controls below always have a value to show.
            var prob = PassiveAbility.passiveTriggerEntry.Entry.parameters[parameters.IndexOf(ValueType.Prob)].prob;
            if(prob == null)
            {
                prob = new Prob();
                PassiveAbility.passiveTriggerEntry.Entry.parameters[parameters.IndexOf(ValueType.Prob)].prob = prob;
            }

            probType.SetValueWithoutNotify((int)prob.type);
            // At most one of the value field and the blackboard dropdown is visible, chosen by
            // prob.type; any other ProbType hides both.
            probValueInputField.gameObject.SetActive(prob.type == ProbType.Default);
            probBlackboardDropdown.gameObject.SetActive(prob.type == ProbType.Blackboard);

            // 入力制限
            probValueInputField.GetComponent<UIPart_NumberInput>().Mode = UIPart_NumberInput.InputMode.ZeroToOneFloat;
            // Written with the invariant culture so the end-edit handler parses it back; for
            // example, 0.5 shows as "0.5".
            probValueInputField.text = prob.prob.ToString(CultureInfo.InvariantCulture);
        }

        // 単位フィルタ生成UIのオンオフ
        unitCollectionObj.SetActive(parameters.Contains(ValueType.UnitCollection));

        // 単位フィルタ生成UIのインプットのデフォルト値設定
        if (unitCollectionObj.activeSelf)
        {
            var collection = PassiveAbility.passiveTriggerEntry.Entry.parameters[parameters.IndexOf(ValueType.UnitCollection)].unitCollection;
            if (collection == null)
            {
                // A missing UnitCollection is created with its Collection and UnitChecker, because
                // the code below reads collection.collection and collection.unitChecker directly.
                collection = new UnitCollection();
                collection.collection = new Collection();
                collection.unitChecker = new UnitChecker();
                PassiveAbility.passiveTriggerEntry.Entry.parameters[parameters.IndexOf(ValueType.UnitCollection)].unitCollection = collection;
            }

            unitCollectionType.SetValueWithoutNotify(EnumExtend.GetIndex<CollectionType>(collection.collection.collectionType));
            // The number field shows for RandomCount and Ratio, the blackboard dropdown for
            // RandomBlackboard, and other types hide both.
            unitCollectionValueInputField.gameObject.SetActive(collection.collection.collectionType == CollectionType.RandomCount || collection.collection.collectionType == CollectionType.Ratio);
            unitCollectionBlackboardDropdown.gameObject.SetActive(collection.collection.collectionType == CollectionType.RandomBlackboard);
            switch (collection.collection.collectionType)
            {
                case CollectionType.RandomCount:
                    // The same field switches between integer input and 0–1 float input to match
                    // the value it edits.
                    unitCollectionValueInputField.GetComponent<UIPart_NumberInput>().Mode = UIPart_NumberInput.InputMode.Integer;
                    unitCollectionValueInputField.text = collection.collection.randomCount.ToString();
                    break;
                case CollectionType.Ratio:
                    unitCollectionValueInputField.GetComponent<UIPart_NumberInput>().Mode = UIPart_NumberInput.InputMode.ZeroToOneFloat;
                    unitCollectionValueInputField.text = collection.collection.ratio.ToString(CultureInfo.InvariantCulture);
                    break;
            }

            // unitsを作成
            {
                var units = "";
                // Lists every nonzero member whose bits are all set in basicType; zero is skipped
                // because HasFlag(0) is always true. Cutting one character removes a one-character
                // delimiter. Example with delimiter ",": members A=1 and B=2 with basicType 3 give
                // "A,B," and then "A,B", while basicType 0 gives an empty label.
                foreach (UnitBasicType type in Enum.GetValues(typeof(UnitBasicType)).Cast<UnitBasicType>().Where(v => Convert.ToInt32(v) != 0).ToArray())
                {
                    if (collection.unitChecker.unitSelector.basicType.HasFlag(type))
                    {
                        units += type.ToString() + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
                if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                unitCollection_BasicType.text = units;
            }
            {
                var units = "";
                // Same flag-to-text build, for bodySizeType.
                foreach (BodySizeType type in Enum.GetValues(typeof(BodySizeType)).Cast<BodySizeType>().Where(v => Convert.ToInt32(v) != 0).ToArray())
                {
                    if (collection.unitChecker.unitSelector.bodySizeType.HasFlag(type))
                    {
                        units += type.ToString() + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
                if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                unitCollection_BodySizeType.text = units;
            }
            {
                var units = "";
                // Same flag-to-text build, for foodHabitType.
                foreach (FoodHabitType type in Enum.GetValues(typeof(FoodHabitType)).Cast<FoodHabitType>().Where(v => Convert.ToInt32(v) != 0).ToArray())
                {
                    if (collection.unitChecker.unitSelector.foodHabitType.HasFlag(type))
                    {
                        units += type.ToString() + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
                if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                unitCollection_FoodHabitType.text = units;
            }
            {
                var units = "";
                // Same flag-to-text build, for worldType.
                foreach (WorldType type in Enum.GetValues(typeof(WorldType)).Cast<WorldType>().Where(v => Convert.ToInt32(v) != 0).ToArray())
                {
                    if (collection.unitChecker.unitSelector.worldType.HasFlag(type))
                    {
                        units += type.ToString() + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
                if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                unitCollection_WorldType.text = units;
            }

            // isRequest both sets the toggle and decides whether the dependent filters below are
            // shown and updated.
            unitCollection_IsRequestToggle.SetIsOnWithoutNotify(collection.unitChecker.unitSelector.isRequest);
            unitCollection_IsRequestObj.SetActive(collection.unitChecker.unitSelector.isRequest);

            if (unitCollection_IsRequestObj.activeSelf)
            {
                // UnitCheker
                {
                    var units = "";
                    // Same flag-to-text build, for unitFlag.
                    foreach (UnitFlag type in Enum.GetValues(typeof(UnitFlag)).Cast<UnitFlag>().Where(v => Convert.ToInt32(v) != 0).ToArray())
                    {
                        if (collection.unitChecker.unitSelector.unitFlag.HasFlag(type))
                        {
                            units += type.ToString() + Config_LocalizedText.I.uiDelimiter.Text.Text;
                        }
                    }
                    if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                    unitCollection_UnitFlag.text = units;
                }


                // UnitSelector
                unitCollection_FaithDropdown.SetValueWithoutNotify(ConfigTables.I.faiths.IndexOf(collection.unitChecker.unitSelector.faith) + 1);
                // IndexOf gives -1 for null or for a faith not in the table, so +1 selects the
                // "Null" option; otherwise the value is the faith's position plus one.
                unitCollection_NotFaithDropdown.SetValueWithoutNotify(ConfigTables.I.faiths.IndexOf(collection.unitChecker.unitSelector.notFaith) + 1);
                {
                    var units = "";
                    // A null list is replaced on the selector by an empty one, so both this label
                    // and the editor popup always get a list.
                    if(collection.unitChecker.unitSelector.features == null)
                    {
                        collection.unitChecker.unitSelector.features = new List<Config_Feature>();
                    }
                    for(int i= 0; i < collection.unitChecker.unitSelector.features.Count; i++)
                    {
                        // Display names appear in stored order, and the last delimiter is cut the
                        // same way as in the flag labels.
                        units += collection.unitChecker.unitSelector.features[i].DisplayName.Text + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                    unitCollection_Feature.text = units;
                }
                {
                    var units = "";
                    // Same null guard and label build, for notFeatures.
                    if (collection.unitChecker.unitSelector.notFeatures == null)
                    {
                        collection.unitChecker.unitSelector.notFeatures = new List<Config_Feature>();
                    }
                    for (int i = 0; i < collection.unitChecker.unitSelector.notFeatures.Count; i++)
                    {
                        units += collection.unitChecker.unitSelector.notFeatures[i].DisplayName.Text + Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    if (units.Length > 0) { units = units.Substring(0, units.Length - 1); }
                    unitCollection_NotFeature.text = units;
                }
            }
        }
    }

    /// <summary>
    /// Reads an enum value's parameter layout from its label. Each [..] segment becomes one entry,
    /// named by the word in parentheses inside it. Example: a label "X [rate(Prob)]
    /// [who(UnitCollection)]" yields [Prob, UnitCollection], so Entry.parameters[0] is the
    /// probability and [1] the unit collection. A segment with no word, or a word that names no
    /// ValueType, adds None, which keeps later positions aligned. A label with no brackets gives an
    /// empty list and hides every panel.
    /// </summary>
    public List<ValueType> GetEntryParameters<T>(T _type) where T : Enum
    {
        var a = new List<ValueType>();
        // Matches text between [ and ] that contains no bracket, so with nested brackets only the
        // innermost text counts.
        var matches = new Regex(@"(?<=\[)[^\[\]]+(?=\])").Matches(EnumLabelCache<T>.Get(_type));
        foreach (var match in matches)
        {
            // Takes the first \w+ word between ( and ); Value is empty when there is none.
            var valueTypeName = new Regex(@"(?<=\()\w+(?=\))").Match(match.ToString()).Value;
            var valueType = ValueType.None;

            // 変換できるか試す
            foreach (var valueTypeValue in Enum.GetValues(typeof(ValueType)))
            {
                if (Enum.GetName(typeof(ValueType), valueTypeValue) == valueTypeName)
                {
                    valueType = (ValueType)valueTypeValue;
                    break;
                }
            }
            a.Add(valueType);
        }
        return a;
    }
    #endregion
}
