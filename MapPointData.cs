/*
 * One map cell's temperature, fertility, altitude and road value, stored as bytes. The setters
 * round and clamp floats to 0–143. GetBiome looks up the cell's biome, and Near groups similar
 * cells during map mixing.
 */
using UnityEngine;
using ProtoBuf;

[System.Serializable]
[ProtoContract]
public struct MapPointData
{
    [ProtoMember(1)]
    public byte temperature;
    
    [ProtoMember(2)]
    public byte fertility;

    [ProtoMember(3)]
    public byte altitude;
    
    [ProtoMember(4)]
    public byte roadValue;

    /// <summary>
    /// 是否需要建造道路
    /// </summary>
    public bool NeedBuildRoad => roadValue != 143;

    /// <summary>
    /// 是否需要建造平原
    /// </summary>
    public bool NeedBuildPlain => altitude < 72;

    /// <summary>
    /// 150.4 becomes 143, and 12.6 becomes 13.
    /// </summary>
    public void SetTemperature(float _value) { temperature = (byte)Mathf.RoundToInt(Mathf.Clamp(_value, 0, 143)); }
    public void SetFertility(float _value) { fertility = (byte)Mathf.RoundToInt(Mathf.Clamp(_value, 0, 143)); }
    public void SetAltitude(float _value) { altitude = (byte)Mathf.RoundToInt(Mathf.Clamp(_value, 0, 143)); }
    public void SetRoadValue(float _value) { roadValue = (byte)Mathf.RoundToInt(Mathf.Clamp(_value, 0, 143)); }

    /// <summary>
    /// Each field divided by 8 picks a table index, so values 0–143 map to 0–17; altitude 100 gives
    /// 12.
    /// </summary>
    public Config_Biome GetBiome() => ConfigTables.I.biomeByATFRDict[altitude / 8, temperature / 8, fertility / 8, roadValue / 8];
    
    /// <summary>
    /// Sums the absolute differences of altitude, temperature and fertility and ignores roadValue.
    /// Differences of 10, 8 and 5 total 23 and count as near; a total of 24 would not.
    /// </summary>
    public bool Near(MapPointData _b) => Mathf.Abs(altitude - _b.altitude) + Mathf.Abs(temperature - _b.temperature) + Mathf.Abs(fertility - _b.fertility) < 24;
}
