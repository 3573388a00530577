using System;

/// <summary>
/// One rule of the tile mixing pass: a cell takes a neighbouring value that appears at least
/// count times among its 8 neighbours, when the roll is below prob.
/// </summary>
[Serializable]
public struct MapGenerateRule
{
    public byte count;
    public float prob;
}
