/*
 * Config asset for a supply that can form an upgrade chain: each advanced supply points to its
 * lower level through lastLevelSupply until a base supply is reached. Level, base supply, upgrade
 * cost and the lower-level check all walk that chain downward. Icon and order come from the first
 * active god ability entry if there is one, otherwise from the base supply. RefreshSupplyRef fills
 * the upward links.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Supply")]
public class Config_Supply : Config_Detail
{
    public bool isBornSupply;

    public bool isBaseSupply;

    //当有lastLevelSupply时，表示该资源是其他资源的进阶版
    public Config_Supply lastLevelSupply;

    /// <summary>
    /// Filled by RefreshSupplyRef rather than edited by hand.
    /// </summary>
    [ReadOnly] public Config_Supply nextLevelSupply;
    public Sprite icon;

    public int order;

    public EntriesPackage<SupplyEffectType> entryPackages;

    public List<Config_GodAbility> GodAbilities
    {
        // Collects the god ability from the first parameter of every ActiveGodAbility entry; a new
        // list is built on each access.
        get => entryPackages
            .Entries.Where(a => a.Type == SupplyEffectType.ActiveGodAbility)
            .Select(a => a.parameters[0].GodAbility).ToList();
    }

    public bool CustomOrder => isBaseSupply && GodAbilities.Count == 0;

    public bool CustomIcon => isBaseSupply && GodAbilities.Count == 0;

    /// <summary>
    /// Follows lastLevelSupply down to a base supply, so every non-base supply's chain must end at
    /// one.
    /// </summary>
    public Config_Supply BaseSupply
    {
        get
        {
            var supply = this;
            while (!supply.isBaseSupply)
            {
                supply = supply.lastLevelSupply;
            }

            return supply;
        }
    }

    public Sprite Icon
    {
        get
        {
            var godAbilities = GodAbilities;
            if (godAbilities.Count > 0) return godAbilities[0].Icon;
            else return BaseSupply.icon;
        }
    }

    public int Order
    {
        get
        {
            var godAbilities = GodAbilities;
            if (godAbilities.Count > 0) return godAbilities[0].Order;
            else return BaseSupply.order;
        }
    }

    public int Cost => 1;

    public int UpgradeCost
    {
        get
        {
            if (GodAbilities.Count == 0)
            {
                // The level is clamped to the last entry: with three costs, level 5 reads index 2.
                return Config_Samsara.I.supplyPassiveUpgradeCosts[
                    Mathf.Min(Config_Samsara.I.supplyPassiveUpgradeCosts.Count - 1, Level)];
            }
            else
            {
                return Config_Samsara.I.supplyAbilityUpgradeCosts[
                    Mathf.Min(Config_Samsara.I.supplyAbilityUpgradeCosts.Count - 1, Level)];
            }
        }
    }

    /// <summary>
    /// Counts the steps down to the base: with base A, B after A and C after B, C has level 2.
    /// </summary>
    public int Level
    {
            get
            {
                var level = 0;
                var supply = this;
                while (!supply.isBaseSupply)
                {
                    level++;
                    supply = supply.lastLevelSupply;
                }

                return level;
            }
    }

    /// <summary>
    /// True when _supply lies below this supply in its chain; a base supply, or this supply itself,
    /// gives false, and a missing link stops the walk.
    /// </summary>
    public bool IsLowerLevel(Config_Supply _supply)
    {
        var supply = this;
        while (!supply.isBaseSupply)
        {
            if (supply.lastLevelSupply == null) break;
            if (supply.lastLevelSupply == _supply)
            {
                return true;
            }

            supply = supply.lastLevelSupply;
        }

        return false;
    }

    [Button(ButtonSizes.Large)]
    [GUIColor(0, 0.9f, 0)]
    [PropertyOrder(-100)]
    public void AddSupply()
    {
        // Inspector button that adds this supply to Samsara's supplies and then saves.
        Samsara.I.supplies.Add(this, true);
        Samsara.I.Save();
    }

    public void RefreshSupplyRef()
    {
        // Recurses down first so every lower level in the chain refreshes its own upward link
        // before this one does.
        if (lastLevelSupply != null)
        {
            lastLevelSupply.RefreshSupplyRef();
        }

        nextLevelSupply = ConfigTables.I.supplies.Find(a => a.lastLevelSupply == this);
    }
}
