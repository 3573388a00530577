/*
 * Config_Faith is a faith asset that adds flags, colour, icon, a faith factor, an index and
 * turbulence unit presets to the shared detail config. It also serves as an ability effector: both
 * its display name and its log name are its localized display name, its faith is itself and its
 * key is the asset name. Its localization keys fall under the "Faith" group.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Faith")]
public class Config_Faith : Config_Detail, IAbilityEffector
{
    public bool isEmpty;
    public bool isPaganism;
    public UnitFlag unitFlag;
    public UnitFlag_2 unitFlag_2;
    public Color color;
    public Sprite icon;
    public float faithFactor = 1f;
    public int index;
    /// <summary>
    /// Unit presets whose temples can fail under this faith's turbulence, besides the level's
    /// fieldTemple and plainTemple.
    /// </summary>
    public List<TurbulenceUnitData> constantlyTurbulenceUnitData;

    [System.Serializable]
    public class TurbulenceUnitData
    {
        public SerializableUnitType unitType;
        public int unitPresetId;
    }

    /// <summary>
    /// isEmpty takes priority, so an empty faith is neither pagan nor Olympian, and any other faith
    /// is exactly one of the two.
    /// </summary>
    public bool IsPaganism => !isEmpty && isPaganism;
    public bool IsOlympion => !isEmpty && !isPaganism;

    protected override string I2GroupName => "Faith";

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => DisplayName;
    LocalizeText IAbilityEffector.GetLogName() => DisplayName;

    Config_Faith IAbilityEffector.GetFaith() => this;
    string IAbilityEffector.GetKey() => name;
}
