/*
 * Holds level-wide callbacks as settable Action properties, with null meaning nothing is attached.
 * A listener attaches with +=, which reads the property, combines the delegates and writes the
 * result back. Each delegate's type parameters give the arguments its invoker must pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelLinker
{
    public Action OnPassHour { get; set; }
    public Action OnPassDay { get; set; }

    public Action OnPaganEventTrigger { get; set; }
    public Action<Config_GodAbility, List<UnitBase>> OnGodAbilityUse { get; set; }
    public Action OnBuildingChange { get; set; }
    public Action<UnitBase> OnUnitChange { get; set; }
    public Action<Society> OnSocietyChange { get; set; }

    public Action OnCompleteOlympionFaithStage { get; set; }
    public Action OnCompletePaganismFaithStage { get; set; }
    public Action<List<UnitBase>> OnHoldGatheringComplete { get; set; }
    public Action OnGameOver { get; set; }
   
    /// <summary>
    /// These pass the affected unit first and then the config it came from. The god ability version
    /// also takes a string.
    /// </summary>
    public Action<UnitBase, Config_GodAbility> OnUnitSpawnByGodAbility { get; set; }
    public Action<UnitBase, Config_NaturalDisaster> OnUnitSpawnByNaturalDisaster { get; set; }
    public Action<UnitBase, Config_GodAbility, string> OnUnitEffectKeyByGodAbility { get; set; }
    public Action<UnitBase, Config_GodAbility> OnUnitEffectBeforeyGodAbility { get; set; }
}
