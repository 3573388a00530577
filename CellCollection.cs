/*
 * Pairs a Collection selection rule with a CellSelector describing which cells qualify.
 */
using System;




[Serializable]
public class CellCollection 
{
    public Collection collection;
    public CellSelector cellSelector;
}
