/*
 * Configures a tradeable resource as a ScriptableObject asset, holding its market pricing and its
 * food, medicine, potion, equipment and elixir properties. Description builds a localized summary
 * by scanning the global recipe, building and occupation tables for entries that use this asset.
 * Each matching section appends a "{n}" placeholder and binds its sub-text under the same key. The
 * pricing helpers scale normalPriceStock by population, and GetPriceRatio and GetStockColor both
 * compare market stock against that scaled value. index selects this resource's entry in a
 * society's resourceMarkets, and CheckIndex logs an error when two resources share it.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "Config/Resource")]
public class Config_Resource : Config_Detail
{
    public Sprite icon;
    /// <summary>
    /// Used as the subscript into Society.resourceMarkets in GetSocietyResourceDes, so it must be
    /// unique across ConfigTables.I.resources.
    /// </summary>
    public int index;
    public int basePrice = 10;
    /// <summary>
    /// Stock for a population of 500; GetNormalPriceStock scales it linearly, so 1000 becomes 500
    /// at 250 humans.
    /// </summary>
    public int normalPriceStock = 1000;
    [ConfigEnum]
    public Config_CommodityType commodityType;

    public int TechLevel
    {
        get
        {
            // Key of the first level group whose list contains this asset; when no group contains
            // it, FirstOrDefault yields a default pair and the result is 0.
            return ConfigTables.I.resourceWithLevelGroup.FirstOrDefault(a => a.Value.Contains(this)).Key;
        }
    }

    public bool isFood;
    public int foodNutrition;
    public int foodComfortLevel;
    public FoodType foodType;
    public bool isTreatMedicant;
    public int medicantHealHealth;
    public int medicantHealDebuffLayer;
    public bool isAidKit;
    public int aidKitHealHealth;
    public int aidKitHealDebuffLayer;
    public bool isPotion;
    public int potionAddDevotion;

    public bool isEquipment;
    public Config_Buff equipmentBuff;

    public bool isElixir;
    public Config_Feature taoistStateRequest;
    public int cultivationHourDuration;
    public int erysipelasLayer;

    public override LocalizeText Description
    {
        get
        {
            // Every section appends "{index}" to content and registers its sub-text under
            // index.ToString(), so the placeholder text and the registered key must stay in step.
            var des = new LocalizeText();
            des.content = "";
            int index = 0;

            var uiCraftRecipes = new List<Config_Recipe>();
            foreach (var recipe in ConfigTables.I.recipes)
            {
                // Only the first craft recipe for each Target is kept, so two recipes that make
                // the same item show that item once.
                if (recipe.isCraft && !recipe.ignoreShow &&
                    recipe.materials.Exists(a => a.key == this) &&
                    !(uiCraftRecipes.Exists(a => a.Target == recipe.Target)))
                {
                    uiCraftRecipes.Add(recipe);
                }
            }
            if (uiCraftRecipes.Count > 0)
            {
                LocalizeText resultsText = new LocalizeText();
                resultsText.content = "";
                for (int i = 0; i < uiCraftRecipes.Count; i++)
                {
                    // The delimiter goes between names but not after the last one, so three
                    // targets give "{0}" delim "{1}" delim "{2}".
                    resultsText.content += "{" + i + "}";
                    if (i < uiCraftRecipes.Count - 1)
                    {
                        resultsText.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    resultsText.AddSubText(i.ToString(), uiCraftRecipes[i].TargetName);
                }
                var craft = Config_LocalizedText.I.uiResourceCraftDes.Text;
                craft.AddSubText("0", resultsText);
                // This is the first possible section, so it needs no leading comma.
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), craft);
                index++;
            }

            var uiDecomposeRecipes = new List<Config_Recipe>();
            foreach (var recipe in ConfigTables.I.recipes)
            {
                // Decompose recipes are not deduplicated, and every result of each recipe is
                // listed.
                if (!recipe.isCraft && !recipe.ignoreShow && recipe.materials.Exists(a => a.key == this))
                {
                    uiDecomposeRecipes.Add(recipe);
                }
            }
            if (uiDecomposeRecipes.Count > 0)
            {
                var objectsText = new LocalizeText();
                objectsText.content = "";
                int objectIndex = 0;
                for (int i = 0; i < uiDecomposeRecipes.Count; i++)
                {
                    for (int j = 0; j < uiDecomposeRecipes[i].results.Count; j++)
                    {
                        objectsText.content += "{" + objectIndex + "}";
                        // objectIndex runs across all recipes, so recipes with 2 and 1 results
                        // give keys 0, 1 and 2, and only the very last result gets no delimiter.
                        if (i < uiDecomposeRecipes.Count - 1 || j < uiDecomposeRecipes[i].results.Count - 1)
                        {
                            objectsText.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                        }
                        objectsText.AddSubText(objectIndex.ToString(),
                            uiDecomposeRecipes[i].results[j].key.DisplayName);
                        objectIndex++;
                    }
                }
                // A comma is added only when an earlier section already wrote content.
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var decompose = Config_LocalizedText.I.uiResourceDecomposeDes.Text;
                decompose.AddSubText("0", objectsText);
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), decompose);
                index++;
            }

            if (isFood)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var foodText = Config_LocalizedText.I.uiResourceFoodDes.Text;
                // Non-negative values get a "+" prefix and negative ones keep their own minus
                // sign: 5 becomes "+5", 0 becomes "+0", -3 stays "-3".
                foodText.AddSubText("0",
                        new LocalizeText() { content = (foodNutrition >= 0 ? "+" : "") + foodNutrition.ToString() });
                foodText.AddSubText("1",
                        new LocalizeText() { content = (foodComfortLevel >= 0 ? "+" : "") + foodComfortLevel.ToString() });
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), foodText);
                index++;
            }

            if (isTreatMedicant)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var medicantText = Config_LocalizedText.I.uiResourceTreatMedicantDes.Text;
                medicantText.AddSubText("0",
                    new LocalizeText()
                    {
                        content = (medicantHealHealth >= 0 ? "+" : "") + medicantHealHealth.ToString()
                    });
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), medicantText);
                index++;
            }

            if (isAidKit)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var aidkitText = Config_LocalizedText.I.uiResourceAidKitDes.Text;
                aidkitText.AddSubText("0",
                    new LocalizeText()
                    {
                        content = (aidKitHealHealth >= 0 ? "+" : "") + aidKitHealHealth.ToString()
                    });
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), aidkitText);
                index++;
            }

            if (isPotion)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var potionText = Config_LocalizedText.I.uiResourcePotionDes.Text;
                potionText.AddSubText("0",
                        new LocalizeText()
                        {
                            content = (potionAddDevotion >= 0 ? "+" : "") + potionAddDevotion.ToString()
                        });
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), potionText);
                index++;
            }

            if (isEquipment)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                var equipmentText = Config_LocalizedText.I.uiResourceEquipmentDes.Text;
                // The buff name is wrapped in literal quotes through a nested text whose content
                // is "{0}" between quote marks.
                equipmentText.AddSubText("0",
                        new LocalizeText()
                        {
                            content = "\"{" + 0 + "}\"",
                            localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>()
                            {
                            new SerializableKeyValue<string, LocalizeText>("0", equipmentBuff.DisplayName)
                            }
                        });
                des.content += "{" + index + "}";
                des.AddSubText(index.ToString(), equipmentText);
                index++;
            }

            var uiBuildings = new List<Config_Building>();
            foreach (var building in ConfigTables.I.buildings)
            {
                if (building.buildResources.Exists(a => a.key == this))
                {
                    uiBuildings.Add(building);
                }
            }
            if (uiBuildings.Count > 0)
            {
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                des.content += "{" + index + "}";
                // Shows one fixed text when any building lists this resource among its build
                // resources, without naming the buildings.
                des.AddSubText(index.ToString(), Config_LocalizedText.I.uiResourceBuildDes.Text);
                index++;
            }

            var uiOccusations = new List<Config_Occupation>();
            foreach (var occu in ConfigTables.I.occupations)
            {
                if (occu.resourceCosts.Exists(a => a.key == this))
                {
                    uiOccusations.Add(occu);
                }
            }
            if (uiOccusations.Count > 0)
            {
                var occusationText = new LocalizeText();
                occusationText.content = "";
                for (int i = 0; i < uiOccusations.Count; i++)
                {
                    occusationText.content += "{" + i + "}";
                    if (i < uiOccusations.Count - 1)
                    {
                        occusationText.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    occusationText.AddSubText(i.ToString(), uiOccusations[i].DisplayName);
                }
                var occusation = Config_LocalizedText.I.uiResourceOccupationDes.Text;
                occusation.AddSubText("0", occusationText);
                if (!string.IsNullOrEmpty(des.content))
                {
                    des.content += Config_LocalizedText.I.uiComma.Text.Text;
                }
                des.content += "{" + index + "}";
                // This is the last section, so index is not advanced.
                des.AddSubText(index.ToString(), occusation);
            }

            return des;
        }
    }

    public string GetSocietyResourceDes(Society _society)
    {
        // Produces "label(quantity) label(price)" followed by a newline and the formatted
        // production and cost prediction values.
        ResourceMarketData data = _society.resourceMarkets[index];
        return string.Format("{0}({1})", Config_LocalizedText.I.resourceExistingQuantityText.Text.Text,
                        data.existingQuantity) +
            " " + string.Format("{0}({1})\n{2}", Config_LocalizedText.I.resourcePriceText.Text.Text, data.GetBuyPrice(0f),
                            string.Format(Config_LocalizedText.I.resourceQuantityPredictChangeValueText.Text.Text,
                            data.productionQuantityPredictValue.ToString(),
                            data.costQuantityPredictValue.ToString()));
    }

    public int GetNormalPriceStock(int _humanCount)
    {
        // Float scaling followed by truncation: a stock of 1000 with 120 humans gives 240, and a
        // stock of 300 with 1 human gives 0.6, which becomes 0.
        return (int)((normalPriceStock / 500.0f) * _humanCount);
    }

    public float GetPriceRatio(int _humanCount, int _quantity)
    {
        // Both operands are ints, so the division truncates before the clamp: a normal stock of
        // 240 with 100 in stock gives 2, not 2.4. A quantity of 0 is treated as 1.
        return Mathf.Clamp((GetNormalPriceStock(_humanCount) / Mathf.Max(1, _quantity)), commodityType.minPriceMultiply,
                        commodityType.maxPriceMultiply);
    }

    public static string GetStockColor(Config_Resource _resource, ResourceMarketData _data, int _humanCount)
    {
        string color = "#FFFFFF";
        var normalStock = _resource.GetNormalPriceStock(_humanCount);
        // Bands: a ratio of 0.2 or less is red, above 0.2 and below 0.5 stays white, 0.5 through
        // 1.0 is green, and above 1.0 is orange. For example, 120 in stock against a normal of 240
        // gives 0.5, which is green.
        var radio = (float)(_data.existingQuantity) / normalStock;
        if (radio <= 0.2f)
        {
            color = "#FF4C4C";
        }
        else if (radio > 1.0f)
        {
            color = "#FFA500";
        }
        else if (radio >= 0.5f)
        {
            color = "#4CAF50";
        }
        // Returns a rich-text color tag around "existing/normal".
        return string.Format("<color={0}>{1}/{2}</color>", color, _data.existingQuantity, normalStock);
    }

    public float FoodCostEffectiveness_1000
    {
        get
        {
            // The three properties evaluate the same formula at budgets of 1000, 10000 and 100000,
            // each at basePrice.
            return GetFoodCostEffectiveness(1000, basePrice);
        }
    }

    public float FoodCostEffectiveness_10000
    {
        get
        {
            return GetFoodCostEffectiveness(10000, basePrice);
        }
    }

    public float FoodCostEffectiveness_100000
    {
        get
        {
            return GetFoodCostEffectiveness(100000, basePrice);
        }
    }

    public float GetFoodCostEffectiveness(int _money, int _price)
    {
        float money = _money;
        float price = _price;
        // humanRatio is how many units the budget buys, and the eatComfortRatio curve maps it to
        // the weight given to comfort. For example, a budget of 1000 at price 10 buys 100 units;
        // with nutrition 4, comfort 2 and a curve value of 0.5, addValue is 5 and the result is
        // 0.5.
        float humanRatio = money / price;
        float comfortRatio = Config_Level.I.eatComfortRatio.Evaluate(humanRatio);
        float addValue = foodNutrition + foodComfortLevel * comfortRatio;
        // Negative values are scaled up by the square root of the price, so -2 at price 10 gives
        // about -6.32, and dearer bad food ranks lower.
        return addValue >= 0 ? (addValue / price) : addValue * Mathf.Sqrt(price);
    }

    protected override string I2GroupName
    {
        get
        {
            return "Resource";
        }
    }

    public void Upgrade()
    {
    }

    public void CheckIndex()
    {
        // The query includes this asset itself, so a count above 1 means another resource shares
        // its index; the log passes this asset as context.
        var conflicts = ConfigTables.I.resources.Where(a => a.index == index);
        if (conflicts.Count() > 1)
        {
            Debug.LogError("重复下标" + DisplayName.Text, this);
        }
    }
}
