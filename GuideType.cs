/// <summary>
/// Values follow the guide order in Level and are saved in recordGuides, so new guides go after
/// ChooseInitialAbility.
/// </summary>
public enum GuideType
{
    Play = 0,
    CreateHuman = 1,
    GodInspire = 2,
    TurnFaithHuman = 3,
    CheckPaganAbility = 4,
    CheckPaganEvent = 5,
    AchieveBeliefStageOne = 6,
    CreateSociety = 7,
    CheckSociety = 8,
    ChooseNewAbility = 9,
    ReceiveTask = 10,
    CompleteTask = 11,
    ChooseArtifact = 12,
    WinGame = 13,
    ChooseTechNode = 14,
    ChangeSocietyFaith = 15,
    KillPaganism = 16,
    ChooseInitialAbility = 17
}
