/*
 * Names the trigger a passive ability can use, pairing a source with the targets it applies to.
 * Setup triggers act at setup, GlobalTriggerTiming ones at a timing from a global timing list, and
 * UnitTriggerTiming ones when a unit picked by a UnitSelector meets a unit timing. The suffix
 * names what the trigger is aimed at: a unit or society collection, a society's members or grid
 * units, a cell picked in grids, or the triggering unit or its target. Every label ends with a
 * chance of type Prob. The Entries_ parameters are reference types that Parameter resolves through
 * refKey.
 */
using Sirenix.OdinInspector;

/// <summary>
/// Values follow the trigger switch in PassiveAbilityHandler; the mod editor lists them in
/// declaration order. Each label's [name (ValueType)] groups give the parameters in the order the
/// handler reads them.
/// </summary>
public enum PassiveTriggerType
{
    /// <summary>
    /// Values are numbered by position from 0, so inserting a trigger anywhere but the end
    /// renumbers the triggers after it.
    /// </summary>
    [LabelText("On setup [chance (Prob)]")]
    Setup,
    [LabelText("On setup, for [units (UnitCollection)] [chance (Prob)]")]
    Setup_UnitCollection,
    [LabelText("On setup, for [societies (SocietyCollection)] [chance (Prob)]")]
    Setup_SocietyCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)] [chance (Prob)]")]
    GlobalTriggerTiming,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], for [units (UnitCollection)] [chance (Prob)]")]
    GlobalTriggerTiming_UnitCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], for [societies (SocietyCollection)] [chance (Prob)]")]
    GlobalTriggerTiming_SocietyCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], for [societies (SocietyCollection)], their [members (UnitCollection)] [chance (Prob)]")]
    GlobalTriggerTiming_SocietyUnitCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], for [societies (SocietyCollection)], on their grids [units (UnitCollection)] [chance (Prob)]")]
    GlobalTriggerTiming_SocietyGridUnitCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], in [grids (GridCollection)] on a [cell (CellSelector)] [chance (Prob)]")]
    GlobalTriggerTiming_GridCellCollection,
    [LabelText("At [timing (Entries_GlobalTriggerTiming)], for its unit [chance (Prob)]")]
    GlobalTriggerTiming_TriggerUnitTarget,
    [LabelText("When [unit (UnitSelector)] [timing (Entries_UnitTriggerTiming)] [chance (Prob)]")]
    UnitTriggerTiming,
    [LabelText("When [unit (UnitSelector)] [timing (Entries_UnitTriggerTiming)], for [units (UnitCollection)] [chance (Prob)]")]
    UnitTriggerTiming_UnitCollection,
    [LabelText("When [unit (UnitSelector)] [timing (Entries_UnitTriggerTiming)], for [societies (SocietyCollection)] [chance (Prob)]")]
    UnitTriggerTiming_SocietyCollection,
    [LabelText("When [unit (UnitSelector)] [timing (Entries_UnitTriggerTiming)], for it if [condition (UnitCondition)] [chance (Prob)]")]
    UnitTriggerTiming_TriggerUnitSelf,
    [LabelText("When [unit (UnitSelector)] [timing (Entries_UnitTriggerTiming)], for its target if [checker (UnitChecker)] [chance (Prob)]")]
    UnitTriggerTiming_TriggerUnitTarget
}
