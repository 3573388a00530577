/*
 * Defines a craft or decompose recipe from lists of material and result resources and an hour
 * cost. Target is the first result when crafting or the first material otherwise, and it drives
 * the icon and display name. The description is a template with numbered tags, each filled by a
 * resource name. Value is measured two ways: by base prices without a society, and by market
 * prices per hour with one. Check logs when the materials top out at a lower maximum price
 * multiplier than the results.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Recipe")]
public class Config_Recipe : Config_Detail
{
    public bool isTechLock;
    public bool isInefficient;
    public bool isCraft;
    public bool ignoreShow;
    public List<SerializableKeyValue<Config_Resource, int>> materials;
    public List<SerializableKeyValue<Config_Resource, int>> results;

    public float hourCost = 1;

    public float BaseCostEffectiveness
    {
        get
        {
            // Result value minus material value at base prices, with null resources counted as 0;
            // results 2×5 and materials 3×2 give 10 − 6 = 4.
            return results.Sum(a => (a.key?.basePrice ?? 0) * a.value)
                   - materials.Sum(a => (a.key?.basePrice ?? 0) * a.value);
        }
    }

    public Sprite Icon => Target?.icon;

    public Config_Resource Target
    {
        get
        {
            // Null when the chosen list is empty.
            if (isCraft)
                return results.FirstOrDefault()?.key;
            else
                return materials.FirstOrDefault()?.key;
        }
    }

    public LocalizeText TargetName => Target?.DisplayName;

    public override LocalizeText DisplayName
    {
        get
        {
            // Picks the craft or decompose label, then fills its tag 0 with the target's name.
            var displayName = isCraft ? Config_LocalizedText.I.uiCraft.Text : Config_LocalizedText.I.uiDecompose.Text;
            displayName.AddSubText("0", TargetName);
            return displayName;
        }
    }

    public override LocalizeText Description
    {
         
        get
        {
            var description = new LocalizeText();
            description.content = "";

            // tagCount runs across both loops, so materials are numbered first, then results, then
            // the time line.
            int tagCount = 0;
            int index = 0;
            foreach (var material in materials)
            {
                // Example: materials A×2 and B×1 with result C×1 give "{0}x2+{1}x1={2}x1\n{3}",
                // with tags 0–2 filled by resource names and 3 by the time text.
                description.content += "{" + tagCount + "}" + $"x{material.value}";
                if (index < materials.Count - 1)
                {
                    description.content += "+";
                }
                description.AddSubText(tagCount.ToString(), material.key.DisplayName);
                tagCount++;
                index++;
            }
            // With no materials the equals sign is left out, so the text starts with the results.
            if (!string.IsNullOrEmpty(description.content))
            {
                description.content += "=";
            }

            index = 0;
            foreach (var result in results)
            {
                description.content += "{" + tagCount + "}" + $"x{result.value}";
                if (index < results.Count - 1)
                {
                    description.content += "+";
                }
                description.AddSubText(tagCount.ToString(), result.key.DisplayName);
                tagCount++;
                index++;
            }

            var costDescription = Config_LocalizedText.I.uiCostTime.Text;
            // The hour cost is inserted as its raw number text.
            costDescription.AddSubText("0", new LocalizeText{content = hourCost.ToString()});
            description.content += "\n{" + tagCount + "}";
            description.AddSubText(tagCount.ToString(), costDescription);

            return description;
        }
    }

    /// <summary>
    /// Lists every material and then every result resource, keeping duplicates.
    /// </summary>
    public override List<Config_Detail> RefDetails => new List<Config_Detail>().Concat(materials.Select(a => a.key))
                                                                                .Concat(results.Select(a => a.key))
                                                                                .ToList();

    public bool IsUnlock(Society _society)
    {
        return !isTechLock || (_society != null && _society.societyLinker.unlockRecipes.Contains(this));
    }

    public float GetCostEffectiveness(Society _society)
    {
        // Needs a non-null society, unlike IsUnlock. Materials are bought at GetBuyPrice(0) and
        // results sold at SellPrice, from markets indexed by each resource's index. The margin is
        // divided by hourCost: profit 30 minus cost 10 over 2 hours gives 10, and an hourCost of 0
        // gives infinity or NaN.
        float cost = 0;
        foreach (var material in materials)
        {
            var materialMarketData = _society.resourceMarkets[material.key.index];
            cost += materialMarketData.GetBuyPrice(0) * material.value;
        }

        float profit = 0;
        foreach (var result in results)
        {
            var resultMarketData = _society.resourceMarkets[result.key.index];
            profit += resultMarketData.SellPrice * result.value;
        }

        return (profit - cost) / hourCost;
    }

    protected override string I2GroupName => null;
    
    public void Check()
    {
        if (materials.Count > 0)
        {
            // Runs only when there are materials, and logs this recipe when the results can reach
            // a higher maxPriceMultiply than any material.
            if (materials.MaxOf(a => a.key.commodityType.maxPriceMultiply).Item2 <
                results.MaxOf(a => a.key.commodityType.maxPriceMultiply).Item2)
            {
                Debug.Log("更奢侈的物品不应该能合成更必须的物品", this);
            }
        }
    }
}
