/*
 * Holds one unit's intimacy toward a single target unit as the sum of six parts. GetIntimacy
 * recomputes the species, society, ability, special relationship and faith parts from live game
 * state, then stores them in fields. It does this at most once every superLongActionDuration level
 * hours, tracked by saveLevelHour; calls in between reuse the stored values. cultivateIntimacy is
 * changed only through ModifyCultivateIntimacy and is never recomputed. Title and Des turn the
 * total and its parts into UI text. The nested Data class and Serialize/Deserialize carry the
 * state through protobuf, with the target stored as a unit ID.
 */
using System.Collections.Generic;
using ProtoBuf;

public class Relationship
{
    public SocialBehaviorHandler owner;
    public UnitBase target;
    public float modifyLevelHour;
    /// <summary>
    /// Starting at float.MinValue makes the cache check in GetIntimacy pass on the first call, so
    /// the parts are computed before they are first used.
    /// </summary>
    public float saveLevelHour = float.MinValue;
    public int speciesIntimacy;
    public int specialRelationshipIntimacy;
    public int societyIntimacy;
    public int abilityIntimacy;
    public int faithIntimacy;
    public int cultivateIntimacy;
    public bool isParent;
    public bool isCouple;
    public bool isChild;

    /// <summary>
    /// When several flags are set, Parent takes priority over Couple, and Couple over Child.
    /// </summary>
    public SpecialRelationship SpecialRelationship
    {
        get
        {
            if (isParent) { return SpecialRelationship.Parent; }
            if (isCouple) { return SpecialRelationship.Couple; }
            if (isChild) { return SpecialRelationship.Child; }
            return SpecialRelationship.None;
        }
    }
    public LocalizeText SpecialDisplayName
    {
        get
        {
            // Returns null when there is no special relationship, so callers must handle a missing
            // label.
            if (SpecialRelationship == SpecialRelationship.None) { return null; }
            return target.Gender.GetSpecialDisplayName(SpecialRelationship);
        }
    }
    public Human Human { get { return target as Human; } }
    public Beast Beast { get { return target as Beast; } }
    public Building Building { get { return target as Building; } }
    public ResourceNode ResourceNode { get { return target as ResourceNode; } }
    public Config_Intimacy TargetIntimacy { get { return target.unitLinker.socialBehaviorHandler.GetIntimacyConfig(target); } }
    /// <summary>
    /// Reading Title calls GetIntimacy, which can trigger a recompute when the cache has expired.
    /// </summary>
    public string Title => $"{Config_LocalizedText.I.uiIntimacy.Text.Text}:{GetIntimacy()}";
    public string Des
    {
        get
        {
            // Lists each nonzero part as label(value). Positive values get an explicit plus sign
            // and negative values keep their own minus, so cultivate 5 and species -20 give
            // "…(+5)\n…(-20)\n". The faith line has no trailing newline.
            string result = "";
            if (cultivateIntimacy != 0) result += $"{Config_LocalizedText.I.uiCultivateIntimacy.Text.Text}({(cultivateIntimacy >= 0 ? "+" + cultivateIntimacy.ToString() : cultivateIntimacy)})\n";
            if (speciesIntimacy != 0) result += $"{Config_LocalizedText.I.uiSpeciesIntimacy.Text.Text}({(speciesIntimacy >= 0 ? "+" + speciesIntimacy.ToString() : speciesIntimacy)})\n";
            if (specialRelationshipIntimacy != 0) result += $"{Config_LocalizedText.I.uiSpecialRelationshipIntimacy.Text.Text}({(specialRelationshipIntimacy >= 0 ? "+" + specialRelationshipIntimacy.ToString() : specialRelationshipIntimacy)})\n";
            if (societyIntimacy != 0) result += $"{Config_LocalizedText.I.uiSocietyIntimacy.Text.Text}({(societyIntimacy >= 0 ? "+" + societyIntimacy.ToString() : societyIntimacy)})\n";
            if (abilityIntimacy != 0) result += $"{Config_LocalizedText.I.uiAbilityIntimacy.Text.Text}({(abilityIntimacy >= 0 ? "+" + abilityIntimacy.ToString() : abilityIntimacy)})\n";
            if (faithIntimacy != 0) result += $"{Config_LocalizedText.I.uiFaithIntimacy.Text.Text}({(faithIntimacy >= 0 ? "+" + faithIntimacy.ToString() : faithIntimacy)})";
            return result;
        }
    }

    public void ModifyCultivateIntimacy(int _value)
    {
        cultivateIntimacy += _value;
        // Records the level hour of the last manual change. The cached parts are not touched here,
        // so the new value shows at once in the sum.
        modifyLevelHour = Level.I.hourTime;
    }
    public int GetIntimacy()
    {
        UnitBase ownerUnit = owner.holder;
        float hour = Level.I.hourTime;
        Config_Level properties = Config_Level.I;
        // Example: with a duration of 24 and a save at hour 10, calls up to hour 33 reuse the
        // stored parts, and the first call at hour 34 or later recomputes them.
        if (saveLevelHour + properties.superLongActionDuration <= hour)
        {
            saveLevelHour = hour;
            speciesIntimacy = 0;
            List<SpeciesIntimacyData> speciesIntimacyDatas = owner.speciesIntimacyDatas;
            // Only the first entry whose selector matches the target counts, so the order of
            // speciesIntimacyDatas decides which value wins.
            for (int i = 0; i < speciesIntimacyDatas.Count; i++)
            {
                SpeciesIntimacyData speciesIntimacyData = speciesIntimacyDatas[i];
                if (target.SelectUnit(speciesIntimacyData.targetUnit)) { speciesIntimacy = speciesIntimacyData.intimacy; break; }
            }
            // The owner's concrete type picks the bonuses. Beasts with the same config gain
            // sameSpeciesIntimacy. A matching social attack selector adds -100 and a matching
            // defense selector adds +100, and both can apply together. A Human owner gains
            // humanSameSpeciesIntimacy only toward Human targets.
            switch (ownerUnit)
            {
                case Beast castOwner_Beast:
                    Beast targetBeast = target as Beast;
                    if (targetBeast != null && castOwner_Beast.config == targetBeast.config) { speciesIntimacy += castOwner_Beast.config.sameSpeciesIntimacy; }
                    if (castOwner_Beast.config.withSocialAttackTarget && target.SelectUnit(castOwner_Beast.config.socialAttackTargetSelector)) { speciesIntimacy += -100; }
                    if (castOwner_Beast.config.withSocialDefenseTarget && target.SelectUnit(castOwner_Beast.config.socialDefenseTargetSelector)) { speciesIntimacy += 100; }
                    break;
                case Human _:
                    if (target is Human) { speciesIntimacy += properties.humanSameSpeciesIntimacy; }
                    break;
                case Derivant castOwner_Derivant:
                    if (castOwner_Derivant.config.withSocialAttackTarget && target.SelectUnit(castOwner_Derivant.config.socialAttackTargetSelector)) { speciesIntimacy += -100; }
                    break;
            }
            societyIntimacy = 0;
            Society ownerSociety = ownerUnit.unitLinker.GetSociety();
            Society targetSociety = target.unitLinker.GetSociety();
            // Applies only when both units belong to a society; the value comes from the owner
            // society's intimacy config toward the target's society.
            if (ownerSociety != null && targetSociety != null) { societyIntimacy += ownerSociety.GetIntimacyConfigToSociety(targetSociety).intimacyEffectToUnit; }
            abilityIntimacy = 0;
            // Range effects count only when the two units are within the owner's social max
            // distance, measured with CrossDistance.
            if ((ownerUnit.PivotPos - target.PivotPos).CrossDistance() <= ownerUnit.unitLinker.GetSocialMaxDistance())
            {
                // Adds the owner's outgoing range entries whose key selects the target, then the
                // target's incoming entries whose key selects the owner.
                foreach (var abilityIntimacyPair in ownerUnit.unitLinker.rangeIntimacyDict) { if (target.SelectUnit(abilityIntimacyPair.Key)) { abilityIntimacy += abilityIntimacyPair.Value; } }
                foreach (var beAbilityIntimacyPair in target.unitLinker.beRangeIntimacyDict) { if (ownerUnit.SelectUnit(beAbilityIntimacyPair.Key)) { abilityIntimacy += beAbilityIntimacyPair.Value; } }
            }
            // Every special relationship type gets the same flat addition from Config_Level.
            specialRelationshipIntimacy = SpecialRelationship != SpecialRelationship.None ? properties.specialRelationshipIntimacyAddition : 0;
            // Faith is compared only when both units have a faith; matching and differing faiths
            // each have their own configured addition.
            if (ownerUnit.AttributeHandler.IsEmptyFaith == false && target.AttributeHandler.IsEmptyFaith == false)
            {
                if (ownerUnit.AttributeHandler.currentFaith != target.AttributeHandler.currentFaith) { faithIntimacy = properties.differentFaithIntimacyAddition; }
                else { faithIntimacy = properties.sameFaithIntimacyAddition; }
            }
        }
        // The cached parts and the live cultivateIntimacy are summed on every call, including when
        // no recompute happened.
        return speciesIntimacy + specialRelationshipIntimacy + societyIntimacy + abilityIntimacy + faithIntimacy + cultivateIntimacy;
    }

    /// <summary>
    /// Protobuf member numbers fix the save format, so changing or reusing them breaks existing
    /// saves. owner is not stored here.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int target;
        [ProtoMember(2)] public float modifyLevelHour;
        [ProtoMember(3)] public float saveLevelHour;
        [ProtoMember(4)] public int speciesIntimacy;
        [ProtoMember(5)] public int specialRelationshipIntimacy;
        [ProtoMember(6)] public int societyIntimacy;
        [ProtoMember(7)] public int abilityIntimacy;
        [ProtoMember(8)] public int faithIntimacy;
        [ProtoMember(9)] public int cultivateIntimacy;
        [ProtoMember(10)] public bool isParent;
        [ProtoMember(11)] public bool isCouple;
        [ProtoMember(12)] public bool isChild;
    }
    public Data Serialize()
    {
        // A null target is written as ID 0.
        return new Data { target = target?.ID ?? 0, modifyLevelHour = modifyLevelHour, saveLevelHour = saveLevelHour, speciesIntimacy = speciesIntimacy, specialRelationshipIntimacy = specialRelationshipIntimacy, societyIntimacy = societyIntimacy, abilityIntimacy = abilityIntimacy, faithIntimacy = faithIntimacy, cultivateIntimacy = cultivateIntimacy, isParent = isParent, isCouple = isCouple, isChild = isChild };
    }
    public void Deserialize(Data data)
    {
        // The target is resolved back to a live unit through UnitControl by ID, so units must
        // already exist when this runs.
        target = UnitControl.I.IdToUnit(data.target);
        modifyLevelHour = data.modifyLevelHour;
        saveLevelHour = data.saveLevelHour;
        speciesIntimacy = data.speciesIntimacy;
        specialRelationshipIntimacy = data.specialRelationshipIntimacy;
        societyIntimacy = data.societyIntimacy;
        abilityIntimacy = data.abilityIntimacy;
        faithIntimacy = data.faithIntimacy;
        cultivateIntimacy = data.cultivateIntimacy;
        isParent = data.isParent;
        isCouple = data.isCouple;
        isChild = data.isChild;
    }
}
