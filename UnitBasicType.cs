/*
 * Unit kinds as bit flags, so one mask can cover several kinds.
 */
using System;

[Flags]
public enum UnitBasicType
{
    None = 0,
    Human = 1,
    Beast = 2,
    Building = 4,
    ResourceNode = 8,
    Derivant = 0x10,
    Ship = 0x20,
    Ritual = 0x40,
    Backup_Animal_0 = 0x80,
    Backup_Animal_1 = 0x100,
    Backup_Animal_2 = 0x200,
    /// <summary>
    /// ORs 1, 2, 0x80, 0x100 and 0x200, giving 0x383.
    /// </summary>
    Animal = Backup_Animal_2 | Backup_Animal_1 | Backup_Animal_0 | Beast | Human,
    /// <summary>
    /// All is -1, with every bit set.
    /// </summary>
    All = -1
}
