/*
 * Serializable settings for map generation. A process holds an index rule and an ordered list of
 * steps. Each step picks a StepType plus the parameters that type uses, such as biome configs,
 * repetition counts and target temperature, fertility and altitude.
 */
using System.Collections.Generic;

[System.Serializable]
public class MapGenerateProcess
{
    [System.Serializable]
    public class ProcessIndex
    {
        public ProcessType type;
        public int cellSize;
        public int cellCount;
    }
    public enum ProcessType
    {
        CellSize,
        MinCellCount
    }

    public ProcessIndex index;
    public List<MapGenerateStep> steps;
}
[System.Serializable]
public class MapGenerateStep
{
    public string description;
    public StepType stepType;
    public Config_Biome addFromTileConfig;
    public Config_Biome addTileConfig;
    /// <summary>
    /// These initializers give the values a newly created step starts with.
    /// </summary>
    public int squeezeUnit = 2;
    public float addRatio = 0.1f;
    public int mixTimes = 1;
    public int blurTimes = 1;

    public int threePerlinTimes = 1;
    public List<Config_Biome> perlinFromTileConfigs;

    public int calculateUnit = 1;
    public List<Config_Biome> calculateFromTileConfigs;

    public List<Config_Biome> calculateTileConfigs;

    public int outlineUnit = 1;
    public List<Config_Biome> outlineInnerTileConfigs;
    public List<Config_Biome> outlineOutterTileConfigs;

    public int temperature;
    public int fertility;
    public int altitude;
}
