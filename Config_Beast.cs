/*
 * Holds the stats, breeding, spawning and resource settings of one beast type as a menu-creatable
 * asset, and builds its localized description from the base text plus optional origin-biome and
 * produce lines. Each optional line is a template from Config_LocalizedText whose "0" slot
 * receives a delimiter-joined list of display names, and that line is then slotted into the outer
 * text. Spawn asks UnitControl for a new beast built from this config and places it in the main
 * world. Food is a serializable holder for a single UnitSelector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameModules.SoundModule;

[CreateAssetMenu(menuName = "Config/Beast")]
public class Config_Beast : Config_Detail
{
    public BodySizeType bodySizeType;
    public FoodHabitType foodHabitType;
    /// <summary>
    /// Footprint defaults to a single 1x1 cell.
    /// </summary>
    public Vector2Int blockSize = Vector2Int.one;

    public Config_SpriteSheetAnim spriteSheetAnim;
    public int health;
    public float armor = 1; 
    public float hourSpeed;
    public int attackPower;
    public AttackBehaviorData attackBehaviorData;
    public int lifetime;
    public float sexHour;
    public float pregnantHour;
    public float pregnancyProb;
    public Vector2Int birthCountRange;

    public int sameSpeciesIntimacy;
    public float trainProb = 0.1f;

    public EscapeData escapeData;
    public bool withSocialAttackTarget;
    public UnitSelector socialAttackTargetSelector;
    public bool withSocialDefenseTarget;
    public UnitSelector socialDefenseTargetSelector;

    public bool isHuntTarget;
    public bool isTrainTarget;


    public bool isRandomSpawn;
    [ConfigEnum]
    public List<Config_Biome> spawnBiomes;
    public int weight;
    public float spawnRatio = 0.01f;
    public int spawnCount = 1;

    public int maxLeadCount = 5;

    public Config_Resource resource;

    public Config_Recipe recipe;

    [ConfigEnum]
    public List<Config_Feature> spawnFeatures;
    [ConfigEnum]
    public Config_Hungry eatHungry;
    [ConfigEnum]
    public Config_Hungry eatHungryFoodHungry;

    /// <summary>
    /// Builds "{0}\n{1}\n{2}" step by step; i tracks the next free slot so optional lines never
    /// leave a gap.
    /// </summary>
    public override LocalizeText Description
    {
         get
        {
            LocalizeText t = new LocalizeText();
            int i = 0;
            // With i at 0 this appends "{0}", so the base description always fills the first slot.
            t.content += $"{{{i}}}";
            t.AddSubText(i.ToString(), base.Description);
            i++;

            //原产地
            if(spawnBiomes.Count > 0)
            {
                var tempText = new LocalizeText();
                tempText.content = "";
                // For three biomes A, B and C this yields "{0}<delim>{1}<delim>{2}", with subtexts
                // 0, 1 and 2 set to their display names.
                for (var x = 0; x < spawnBiomes.Count;x++) 
                {
                    tempText.content += $"{{{x}}}";
                    // Delimiter goes only between entries, never after the last.
                    if (x < spawnBiomes.Count - 1)
                    {
                        tempText.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    tempText.AddSubText(x.ToString(), spawnBiomes[x].DisplayName);
                }
                // The fetched template receives the joined biome list in its "0" slot.
                var desT = Config_LocalizedText.I.uiResourceNodeDes.Text;
                desT.AddSubText("0", tempText);

                // The newline goes before the slot, so the text never ends in a trailing newline.
                // With no biomes, i is still 1 here, so the produce line takes slot 1.
                t.content += $"\n{{{i}}}";
                t.AddSubText(i.ToString(), desT);

                i++;
            }

            // Reads recipe.results with no null check, so every beast needs a recipe assigned.
            if(recipe.results.Count > 0)
            {
                var desT = Config_LocalizedText.I.uiCanProduce.Text;
                var resultT = new LocalizeText();
                for (var x = 0; x < recipe.results.Count;x++)
                {
                    resultT.content += $"{{{x}}}";
                    if(x < recipe.results.Count-1)
                    {
                        resultT.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    // Each recipe result contributes the display name of its key, not a quantity.
                    resultT.AddSubText(x.ToString(), recipe.results[x].key.DisplayName);
                }
                desT.AddSubText("0", resultT);
                t.content += $"\n{{{i}}}";
                t.AddSubText(i.ToString(), desT);
                i++;
            }

            return t;
        }
    }


    /// <summary>
    /// Spawns at a random cell inside the map bounds, drawn from the level's own random source.
    /// </summary>
    void Spawn()
    {
        var bi = UnitControl.I.SpawnNewBeast(this);
        // The random point from the map bounds is cast to Vector2Int, dropping its z component.
        bi.unitLinker.SpawnInMainWorld((Vector2Int)RandomExtend.Range(Level.I.levelRandom, Map.I.BoundsInt.min, Map.I.BoundsInt.max));
    }
    protected override string I2GroupName => "Beast";

    public SoundEffectConfig sound;
}

/// <summary>
/// Serializable so it can appear as a nested field in assets edited in the inspector.
/// </summary>
[Serializable]
public class Food
{
    public UnitSelector unitSelector;
}
