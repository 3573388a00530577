/// <summary>
/// Three war behavior stages, AttackBattle as the zero default and Rest last.
/// </summary>
public enum WarBehaviorStage
{
    AttackBattle,
    DefenseBattle,
    Rest
}
