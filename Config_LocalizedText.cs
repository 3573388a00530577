using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "LocalizedText")]
public class Config_LocalizedText : ScriptableObject
{
    /// <summary>
    /// Shared cache behind I. It starts null and is set on the first successful load. Being static,
    /// it is shared by every caller for as long as the loaded object lives.
    /// </summary>
    static Config_LocalizedText m_i;

    /// <summary>
    /// Unity serializes each public field under its exact name, so the name is the key to the value
    /// stored in the asset. Renaming a field, even by one letter (for example uiBack to
    /// uiBackButton), leaves the new name with nothing stored and the old value unused, unless a
    /// serialization alias such as FormerlySerializedAs is added.
    /// </summary>
    public Config_Text projectName;

    /// <summary>
    /// The inspector lists these fields in declaration order, so moving a line only changes where
    /// the field appears there. The stored value follows the name, not the position.
    /// </summary>
    public Config_Text levelLoadingCanNotUseAbilityTip;
    public Config_Text levelLoadCompleteTip;
    public Config_Text wrongUnitTip;
    public Config_Text missingUnitTip;
    public Config_Text wrongWorldTip;
    public Config_Text unitNotEnough;
    public Config_Text cantReachWorld;
    public Config_Text cantFollowWorld;
    public Config_Text missingSocietyTip;
    public Config_Text upgradeAbility;
    public Config_Text downgradeAbility;
    public Config_Text activeAbility;
    public Config_Text unlockCountdownTip;
    public Config_Text unlockAllTip;
    public Config_Text waitReceiveTip;
    public Config_Text remainResetCountTip;
    public Config_Text currentTime;
    public Config_Text nextPaganTime;
    public Config_Text costTitle;
    public Config_Text unitDeadText;
    public Config_Text unitDyingText;
    public Config_Text unitLeaveText;
    public Config_Text unitAscendText;
    public Config_Text faithDevotionText;
    public Config_Text olympionStageTitle;
    public Config_Text olympionStageDesciption;
    public Config_Text paganismStageTitle;
    public Config_Text paganismStageDesciption;
    public Config_Text ageText;
    public Config_Text societyDeadText;
    public Config_Text resourceExistingQuantityText;
    public Config_Text resourcePriceText;
    public Config_Text resourceQuantityPredictChangeValueText;
    public Config_Text intimacyText;
    public Config_Text moodText;
    public Config_Text societyFaithText;
    public Config_Text societyAgeText;
    public Config_Text societyMarriageText;
    public Config_Text olympionStageCompleteTip;
    public Config_Text newResourceTip;
    public Config_Text reachTaskTip;
    public Config_Text newTaskTip;
    public Config_Text societyBreakTip;
    public Config_Text societyCreateTip;
    public Config_Text talentGroupTitleName;
    public Config_Text remainSupplyPointTip;
    public Config_Text remainGodPointTip;
    public Config_Text talentUnlockSupplyDescription;
    public Config_Text talentUnlockGodDescription;

    /// <summary>
    /// A newly added field has nothing stored for it in the existing asset until it is set in the
    /// inspector and the asset is saved. Code that reads it before then gets the unset value rather
    /// than text.
    /// </summary>
    public Config_Text diaryLocationContainer;
    public Config_Text diaryLocationBuildingNearby;
    public Config_Text diaryLocationBiome;
    public Config_Text diaryDayTime;

    public Config_Text faithCoin;
    public Config_Text duration;
    public Config_Text none;
    public Config_Text artifct;
    public Config_Text naturalDisaster;
    public Config_Text loading;
    public Config_Text uiStartGame;
    public Config_Text uiQuitGame;
    public Config_Text uiChinese;
    public Config_Text uiEnglish;
    public Config_Text uiEndSamsara;
    public Config_Text uiGodUnSelectTip;
    public Config_Text uiEnter;
    public Config_Text uiBack;
    public Config_Text uiSkip;
    public Config_Text uiSupplyTitle;
    public Config_Text uiGodTitle;
    public Config_Text uiUnActivedGodAbility;
    public Config_Text uiActivedGodAbility;
    public Config_Text uiDisactivedGodAbility;
    public Config_Text uiUnActivedArtifact;
    public Config_Text uiActivedArtifact;
    public Config_Text uiCurrentLevel;
    public Config_Text uiNextLevel;
    public Config_Text uiLastLevel;
    public Config_Text uiConfirm;
    public Config_Text uiCancel;
    public Config_Text uiReset;
    public Config_Text uiToBeDeveloped;
    public Config_Text uiUpgrade;
    public Config_Text uiRarity;
    public Config_Text uiSkillSource;
    public Config_Text uiCoolingTime;
    public Config_Text uiHour;
    public Config_Text uiSecond;
    public Config_Text uiDivinePowerConsumption;
    public Config_Text uiPassive;
    public Config_Text uiContinentalSize;
    public Config_Text uiFirstReward;
    public Config_Text uiReward;
    public Config_Text uiPassReward;
    public Config_Text uiPaganismAbility;
    public Config_Text uiGodHelp;
    public Config_Text uiGetNewGodHelp;
    public Config_Text uiPopulation;
    public Config_Text uiTaskReward;
    public Config_Text uiPower;
    public Config_Text uiDay;
    public Config_Text uiDayHour;
    public Config_Text uiRemainDayHour;
    public Config_Text uiReceiveTask;
    public Config_Text uiAltitude;
    public Config_Text uiTemperature;
    public Config_Text uiFertility;
    public Config_Text uiRoad;
    public Config_Text uiLog;
    public Config_Text uiGathering;
    public Config_Text uiPlant;
    public Config_Text uiAnimal;
    public Config_Text uiContainer;
    public Config_Text uiWork;
    public Config_Text uiBuilding;
    public Config_Text uiOccupation;
    public Config_Text uiBeforeDeathOccupation;
    public Config_Text uiResources;
    public Config_Text uiFoundation;
    public Config_Text uiFamily;
    public Config_Text uiRelationship;
    public Config_Text uiState;
    public Config_Text uiUnit;
    public Config_Text uiHuman;
    public Config_Text uiDerivant;
    public Config_Text uiCharacteristic;
    public Config_Text uiStrength;
    public Config_Text uiCharm;
    public Config_Text uiWisdom;
    public Config_Text uiHunger;
    public Config_Text uiMood;
    public Config_Text uiCountry;
    public Config_Text uiWorkshop;
    public Config_Text uiAttack;
    public Config_Text uiDefense;
    public Config_Text uiBehavior;
    public Config_Text uiOwner;
    public Config_Text uiOntology;
    public Config_Text uiLivability;
    public Config_Text uiBuildingProperty;
    public Config_Text uiDescription;
    public Config_Text uiMaintenanceNeeds;
    public Config_Text uiHousing;
    public Config_Text uiTotalPopulation;
    public Config_Text uiTotalBuildings;
    public Config_Text uiFoodTotal;
    public Config_Text uiFoodPerHuman;
    public Config_Text uiTotalCombatPower;
    public Config_Text uiPriceIndex;
    public Config_Text uiTotalWealth;
    public Config_Text uiWealthPerHuman;
    public Config_Text uiTechValue;
    public Config_Text uiBeliefStructure;
    public Config_Text uiAgeStructure;
    public Config_Text uiMarriageStructure;
    public Config_Text uiWealthStructure;
    public Config_Text uiHouseStructure;
    public Config_Text uiExchequer;
    public Config_Text uiSocietyRelationship;
    public Config_Text uiWorkList;
    public Config_Text uiEmployee;
    public Config_Text uiCraftProgress;
    public Config_Text uiDecompositionProgress;
    public Config_Text uiNoProgress;
    public Config_Text uiProduce;
    public Config_Text uiTaskDescription;
    public Config_Text uiTaskObjective;
    public Config_Text uiRemainingTime;
    public Config_Text uiProgress;
    public Config_Text uiAchieve;
    public Config_Text uiComplete;
    public Config_Text uiFail;
    public Config_Text uiWaitingToStart;
    public Config_Text uiRefresh;
    public Config_Text uiWaitForCompletion;
    public Config_Text uiCompleted;
    public Config_Text uiFailed;
    public Config_Text uiFaithStageReward;
    public Config_Text uiFamilyProperty;
    public Config_Text uiMoney;
    public Config_Text uiWealth;
    public Config_Text uiMerchants;
    public Config_Text uiAbilitySelectTip;
    public Config_Text uiAbilityUpgradeTip;
    public Config_Text uiArtifctTip;
    public Config_Text uiGodAbilityStrengthen;
    public Config_Text uiGodAbilityStrengthenUpgrade;

    public Config_Text uiArmy;
    public Config_Text uiCommander;
    public Config_Text uiTeam;

    public Config_Text uiCustomName;
    public Config_Text uiNow;
    public Config_Text uiSandBoxSaveData;
    public Config_Text uiNewWorldDefaultName;
    public Config_Text uiSaveDataVersionMismatch;
    public Config_Text uiSaveDataWaitInit;
    public Config_Text uiWorldThumbDescription;
    public Config_Text uiNewWorld;
    public Config_Text uiConfirmNewWorld;
    public Config_Text uiPort;
    public Config_Text uiTrip;
    public Config_Text uiTripReady;
    public Config_Text uiTripWaitting;
    public Config_Text uiResumeGame;
    public Config_Text uiAbandonGame;
    public Config_Text uiReturnSamsara;
    public Config_Text uiReturnMenu;
    public Config_Text uiExitApplication;

    public Config_Text uiReceived;
    public Config_Text uiWaitReach;
    public Config_Text uiReach;
    public Config_Text uiResourceWithLevel;
    public Config_Text uiStatistics;
    public Config_Text uiNewGetReward;
    public Config_Text uiGameTime;
    public Config_Text uiGameDay;
    public Config_Text uiMaxHumanCount;
    public Config_Text uiTaskCompletedCount;
    public Config_Text uiPaganSpawnTimes;
    public Config_Text uiMaxChildrenHuman;
    public Config_Text uiMaxCountryCount;
    public Config_Text uiNatureDeadCount;
    public Config_Text uiFightDeadCount;
    public Config_Text uiNaturalDisasterDeadCount;
    public Config_Text uiAbilityKillCount;
    public Config_Text uiHungryDeadCount;
    public Config_Text uiMaxAgeHuman;
    public Config_Text uiMaxKillHuman;
    public Config_Text uiSocietyMap;
    public Config_Text uiBeliefMap;
    public Config_Text uiBeliefMapTip;
    public Config_Text uiMapSize;
    public Config_Text uiFaithStageCount;
    public Config_Text uiEnvironment;
    public Config_Text uiInitialHuman;
    public Config_Text uiPaganDifficulty;
    public Config_Text uiPaganCount;
    public Config_Text uiWinningStreak;
    public Config_Text uiRogueMode;
    public Config_Text uiRogueDescription;
    public Config_Text uiRogueSetting;
    public Config_Text uiSandBox;
    public Config_Text uiSandBoxDescription;
    public Config_Text uiSocietyUnit;
    public Config_Text uiBeliefUnit;
    public Config_Text uiIntimacy;
    public Config_Text uiSpeciesIntimacy;
    public Config_Text uiSpecialRelationshipIntimacy;
    public Config_Text uiSocietyIntimacy;
    public Config_Text uiAbilityIntimacy;
    public Config_Text uiFaithIntimacy;
    public Config_Text uiCultivateIntimacy;
    public Config_Text uiSettleDownIntimacy;
    public Config_Text uiExpandIntimacy;
    public Config_Text uiMainAbility;
    public Config_Text buffDuraction;
    public Config_Text buffLayer;
    public Config_Text featureLevel;
    public Config_Text featureInherited;
    public Config_Text featureOnlyOne;
    public Config_Text uiMainVolume;
    public Config_Text uiMusicVolume;
    public Config_Text uiSoundVolume;
    public Config_Text uiLanguage;
    public Config_Text uiSettings;
    public Config_Text uiQuitConfirmTip;
    public Config_Text uiDeleteConfirmTip;
    public Config_Text uiWindowMode;
    public Config_Text uiFullScreen;
    public Config_Text uiMaxWindow;
    public Config_Text uiWindow;
    public Config_Text uiResolution;
    public Config_Text uiImageQuality;
    public Config_Text uiSuperHigh;
    public Config_Text uiHigh;
    public Config_Text uiMiddle;
    public Config_Text uiLow;
    public Config_Text uiSuperLow;
    public Config_Text uiVerticalSync;
    public Config_Text uiCraft;
    public Config_Text uiDecompose;
    public Config_Text uiShowBuffFeature;
    public Config_Text uiSelect;
    public Config_Text uiDelete;
    public Config_Text uiAddSave;
    public Config_Text uiNewSave;
    public Config_Text uiDefaultSaveName;
    public Config_Text uiPaganism;
    public Config_Text uiUncomplete;
    public Config_Text uiCompletedWithStar;
    public Config_Text uiEmpty;
    public Config_Text uiUpgradeSkill;
    public Config_Text uiTechTree;
    public Config_Text uiNoSociety;
    public Config_Text uiBuildingNeedResources;
    public Config_Text uiCanProvide;
    public Config_Text uiCanProduce;
    public Config_Text uiCanDecompose;
    public Config_Text uiCostTime;
    public Config_Text uiCostEffectiveness;

    /// <summary>
    /// These are plain public instance fields, which Unity serializes without any attribute. Making
    /// one private, static, const or readonly would stop it being serialized and cut it off from
    /// its stored value.
    /// </summary>
    public Config_Text uiBeginnersGuide;

    public Config_Text uiFaith;
    public Config_Text uiAttackBase;
    public Config_Text uiDefentBase;
    public Config_Text uiBaseValue;
    public Config_Text uiChildAddition;
    public Config_Text uiStrengthAddition;
    public Config_Text uiAddition;
    public Config_Text uiPercentAddition;
    public Config_Text uiMultiplyAddition;
    public Config_Text uiUnitToTarget;
    public Config_Text uiTargetToUnit;
    public Config_Text uiInventory;
    public Config_Text uiDemand;
    public Config_Text uiRallyprogress;

    public Config_Text uiParent;
    public Config_Text uiChild;
    public Config_Text uiError;
    public Config_Text uiHe;
    public Config_Text uiThem;
    public Config_Text uiFamilyDes;
    public Config_Text uiAloneDes;
    public Config_Text uiFamilyMoney;
    public Config_Text uiAnd;
    public Config_Text uiGender;
    public Config_Text uiCombatPower;
    public Config_Text uiSelfCombatPower;
    public Config_Text uiMovementSpeed;
    public Config_Text uiOverContinue;
    public Config_Text uiOverBack;
    public Config_Text uiOverWin;
    public Config_Text uiOverLose;
    public Config_Text uiHome;
    public Config_Text uiNumber;
    public Config_Text uiTerritories;
    public Config_Text uiResourceNodeDes;
    public Config_Text uiPaganInvade;
    public Config_Text uiPaganSettle;
    public Config_Text uiOlympainAddition;
    public Config_Text uiOlympainMultiply;
    public Config_Text uiPaganAddition;
    public Config_Text uiPaganMultiply;
    public Config_Text uiArmyStatus;
    public Config_Text uiArmyTarget;
    public Config_Text uiArmyFightPower;
    public Config_Text uiMerchantsStatus;
    public Config_Text uiMerchantsTarget;
    public Config_Text uiUnlockInFormal;
    public Config_Text uiUnlockInWishlist;
    public Config_Text uiConfirmGiveUpWorld;
    public Config_Text uiConfirmLeaveWorld;
    public Config_Text uiSaveDataFail;
    public Config_Text uiLoadDataFail;
    public Config_Text uiLoadDataVersionFail;
    public Config_Text uiLoadDataIncompleteFail;
    public Config_Text uiResourceCraftDes;
    public Config_Text uiResourceDecomposeDes;
    public Config_Text uiResourceFoodDes;
    public Config_Text uiResourceTreatMedicantDes;
    public Config_Text uiResourceAidKitDes;
    public Config_Text uiResourcePotionDes;
    public Config_Text uiResourceEquipmentDes;
    public Config_Text uiResourceBuildDes;
    public Config_Text uiResourceOccupationDes;

    public Config_Text uiDiary;
    public Config_Text uiRecord;
    public Config_Text uiPaganCantActionTip;
    public Config_Text uiNameStyle;

    public Config_Text uiGreece;
    public Config_Text uiChina;

    public Config_Text uiGodTaskPopupTitle;
    public Config_Text uiGodTaskPopupReceive;
    public Config_Text uiGodTaskPopupReject;

    public Config_Text uiWhatHour;
    public Config_Text uiNoTaskTip;
    public Config_Text uiLimitDay;

    public Config_Text uiNeedResources;
    public Config_Text uiNeedBuilding;
    public Config_Text uiNotReadyToSelect;
    public Config_Text uiTechNodeSelectPopup;

    public Config_Text uiPaganEvent;
    public Config_Text uiConfiguration;
    public Config_Text uiGainReward;

    public Config_Text uiTreeSelectTip;
    public Config_Text uiResearchResourcesNotEnough;
    public Config_Text uiResearchBuildingNotReady;
    /// <summary>
    /// The _1 and _2 suffixes make two separate fields with two separate stored values; filling one
    /// in the inspector does not fill the other.
    /// </summary>
    public Config_Text uiResearchWallNotReady_1;
    public Config_Text uiResearchWallNotReady_2;

    public Config_Text uiRewardGod;
    public Config_Text uiRewardSupply;
    public Config_Text uiRewardGodPoint;
    public Config_Text uiRewardSupplyPoint;
    public Config_Text uiNotCondition;
    public Config_Text uiChooseGodTitle;

    public Config_Text uiLife;
    public Config_Text uiHumansLife;
    public Config_Text uiHumansBattlePower;
    public Config_Text uiFaithPointShop;
    public Config_Text uiOlympionFaithPoint;
    public Config_Text uiUpgradeSupply;
    public Config_Text uiLevelDoneTechTreeTip;
    public Config_Text uiRitual;
    public Config_Text uiBuildingFailure;

    public Config_Text uiGenealogy;

    public Config_Text uiRelationSelf;
    public Config_Text uiRelationWife;
    public Config_Text uiRelationHusband;
    public Config_Text uiRelationLover;
    public Config_Text uiRelationSon;
    public Config_Text uiRelationDaughter;
    public Config_Text uiRelationGrandson0;
    public Config_Text uiRelationGranddaughter0;
    public Config_Text uiRelationGrandson1;
    public Config_Text uiRelationGranddaughter1;

    public Config_Text uiRelationFather;
    public Config_Text uiRelationMonther;
    public Config_Text uiRelationGrandfather;
    public Config_Text uiRelationGrandmonther;
    public Config_Text uiRelationMGrandfather;
    public Config_Text uiRelationMGrandmonther;

    public Config_Text uiRelationBrother;
    public Config_Text uiRelationSister;
    public Config_Text uiRelationUncle0;
    public Config_Text uiRelationAunt0;
    public Config_Text uiRelationUncle1;
    public Config_Text uiRelationAunt1;

    public Config_Text uiRelationDaughterInLaw;
    public Config_Text uiRelationSonInLaw;

    public Config_Text uiTaskFailTimeOut;
    public Config_Text uiTaskFailSocietyGone;

    public Config_Text uiMaxConveneCount;
    public Config_Text uiOlympionFaithHumanCount;

    /// <summary>
    /// No field here has an initializer. One added later would apply only while nothing is stored
    /// for that name, because loading the asset replaces it with the saved value.
    /// </summary>
    public Config_Text uiSignsOfCivilization;
    public Config_Text uiEmptyCivilization;
    public Config_Text uiComma;
    public Config_Text uiDelimiter;

    public Config_Text uiFaithReward;
    public Config_Text uiNodeReward;

    public Config_Text uiConfirmSandBoxLeaveWorld;
    public Config_Text uiSandBoxLeave;
    public Config_Text uiSandBoxSave;

    public Config_Text uiArtifactUnlockWay;

    public Config_Text uiDescending;
    public Config_Text uiAscending;
    public Config_Text uiRanking;

    public Config_Text uiShowGenealogyCount;
    public Config_Text uiShowLoverCount;
    public Config_Text uiDubbing;

    public Config_Text uiGodAbilityUpgradeTip;
    public Config_Text uiGatheringOrganizingExpenses;
    public Config_Text uiGatheringTargetSociety;
    public Config_Text uiGatheringHold;
    public Config_Text uiSkipLevelTip;
    #region 游戏日志


	/// <summary>
	/// The #region lines around this block only fold code in editors and are ignored by the
	/// compiler. The fields inside serialize and show in the inspector exactly like those above.
	/// </summary>
	public Config_Text logTo;
	public Config_Text logWith;
	public Config_Text logBe;
	public Config_Text logSearchFood;
	public Config_Text logSexTarget;
	public Config_Text logRestStatus;
	public Config_Text logBuild;
	public Config_Text logSearchHouse;
	public Config_Text logRest;
	public Config_Text logEntertainmentStatus;
	public Config_Text logSocialStatus;
	public Config_Text logWorkStatus;
	public Config_Text logMoveTo;
	public Config_Text logHangout;
	public Config_Text logWait;
	public Config_Text logMove;
	public Config_Text logWaitingCollection;
	public Config_Text logWarAttackStatus;
	public Config_Text logWarDefentStatus;
	public Config_Text logWarRestStatus;
	public Config_Text logHireSomeone;
	public Config_Text logFireSomeone;
	public Config_Text logEnter;
	public Config_Text logTakenBy;
	public Config_Text logEatManyFood;
	public Config_Text logCancelTaken;
	public Config_Text logBeBuild;
	public Config_Text logBuildCompleted;
	public Config_Text logDivorceWith;
	public Config_Text logBeDivorce;
	public Config_Text logSomeoneDead;
	public Config_Text logBuyGoods;
	public Config_Text logChildBorn;
	public Config_Text logPregnant;
	public Config_Text logSynthesis;
	public Config_Text logEatSomeone;
	public Config_Text hurt;
	public Config_Text hungryHurt;
	public Config_Text logSellGoods;
	public Config_Text dying;
	public Config_Text dead;
	public Config_Text missing;
	public Config_Text resurrection;
	public Config_Text split;
	public Config_Text logBuildNewHouse;
	public Config_Text logBuildNewHouseWithoutSociety;
	public Config_Text logChangeHouse;
	public Config_Text logBuyNewBuildingArea;
	public Config_Text logSellBuildingArea;
	public Config_Text logLeave;
	public Config_Text logJoin;
	public Config_Text logFound;
	public Config_Text logCreateFamily;
	public Config_Text logLeaveFamily;
	public Config_Text logJoinFamily;
	public Config_Text logDisband;
	public Config_Text logActiveTechNode;
	public Config_Text logAddPlanningArea;
	public Config_Text logAddCityWall;
	public Config_Text logRemoveCityWall;
	public Config_Text logInvade;
	public Config_Text logTradeWithSociety;
	public Config_Text logFaithChange;
	public Config_Text logGetFeature;
	public Config_Text logDivorceLeaveFamily;
	public Config_Text logGrowUpLeaveFamily;
	public Config_Text logNewChildJoinFamily;
	public Config_Text logMarry;
	public Config_Text logCombineToFamily;
	public Config_Text logCombineByFamily;
	public Config_Text logTryBreakthrough;
	public Config_Text logBreakthroughSuccuss;
	public Config_Text logBreakthroughFail;
	public Config_Text logUseElixir;
	public Config_Text logGiveUpOccupation;
	public Config_Text logLoseOccupation;
	public Config_Text logGetOccupation;
	public Config_Text logBuySth;
	public Config_Text logSocietyDeadHumanTitle;
	public Config_Text logSocietyDeadHumanNatural;
	public Config_Text logSocietyDeadHumanHungry;
	public Config_Text logSocietyDeadHumanFight;
	public Config_Text logSocietyDeadHumanOther;
	public Config_Text armyStatus_AttackBattle;
	public Config_Text armyStatus_DefenseBattle;
	public Config_Text armyStatus_Rest;
	public Config_Text tradeStatus_Ready;
	public Config_Text tradeStatus_Buy;
	public Config_Text tradeStatus_Go;
	public Config_Text tradeStatus_Sell;
	public Config_Text tradeStatus_RequestBack;
	public Config_Text tradeStatus_Back;

	#endregion

	#region 祭祀信息

	public Config_Text ritualPrayInfo;
	public Config_Text ritualPrayHumanCount;
	public Config_Text ritualPrayValue;
	#endregion

	#region 加载
	/// <summary>
	/// Like every other field, these load_ entries are only data here; which of them is shown, and
	/// when, is decided by the code that reads them through I.
	/// </summary>
	public Config_Text load_SpawnNaturalResource;
	public Config_Text load_SpawnNaturalBuilding;
	public Config_Text load_InitMapPortal_WaterHard;
	public Config_Text load_InitMapPortal_NatureAndWithoutPassage;
	public Config_Text load_InitMapPortal_GroundHard;
	public Config_Text load_InitMapPath_WaterHard;
	public Config_Text load_InitMapPath_NatureAndWithoutPassage;
	public Config_Text load_InitMapPath_GroundHard;
	public Config_Text load_UpdateCellDetails;
	public Config_Text load_Perlin;
	public Config_Text load_SpawnBeast;
	public Config_Text load_DeserializedShip;
	public Config_Text load_NewShip;
	public Config_Text load_DeserializedRitual;
	public Config_Text load_NewRitual;
	public Config_Text load_DeserializedResourceNode;
	public Config_Text load_NewResourceNode;
	public Config_Text load_DeserializedHuman;
	public Config_Text load_NewHuman;
	public Config_Text load_DeserializedDerivant;
	public Config_Text load_NewDerivant;
	public Config_Text load_DeserializedBuilding;
	public Config_Text load_NewBuilding;
	public Config_Text load_DeserializedBeast;
	public Config_Text load_NewBeast;
	public Config_Text load_MixTileProcess;
	public Config_Text load_AddMapGridData;
	public Config_Text load_SpawnPlant;
	public Config_Text load_AddMapCellData;
	public Config_Text load_UpdateMapCellData;
	public Config_Text load_AddTile;
	public Config_Text load_StatisticalCellDetails;
	public Config_Text load_MixTileWrite;
	public Config_Text load_VagueTileWrite;
	public Config_Text load_UpdateCell;
	public Config_Text load_Init;
	public Config_Text load_Zoom;
	public Config_Text load_VagueTileProcess;
	public Config_Text load_BeastSpawnDone;
	public Config_Text load_StepDone;
	public Config_Text load_BuildLandConnect_CheckResultDone;
	public Config_Text load_SerializationArchiveContent;
	public Config_Text load_DeserializedShipDone;
	public Config_Text load_DeserializedRitualDone;
	public Config_Text load_WorldSimulationCompleted;
	public Config_Text load_NewShipDone;
	public Config_Text load_NewRitualDone;
	public Config_Text load_LoadSaveDone;
	public Config_Text load_UpdateCellDetailDone;
	public Config_Text load_UpdateCellSegmentation;
	public Config_Text load_UpdateCellDone;
	public Config_Text load_UpdateMapGridDataDone;
	public Config_Text load_SerializationDone;
	public Config_Text load_MapGeneralDone;
	public Config_Text load_LevelSaveDone;
	public Config_Text load_SerializationResourceNode;
	public Config_Text load_SerializationOther;
	public Config_Text load_SerializationUnit;
	public Config_Text load_DeserializedUnit;
	public Config_Text load_GodManSpawnDone;
	public Config_Text load_BuildHouse;
	public Config_Text load_SerializationHuman;
	public Config_Text load_SpawnNaturalResourceDone;
	public Config_Text load_SpawnNaturalBuildingDone;
	public Config_Text load_SerializationBuilding;
	public Config_Text load_SpawnPlantDone;
	public Config_Text load_AddMapGridDataDone;
	public Config_Text load_SerializationBeast;
	public Config_Text load_AddMapCellDataDone;
	public Config_Text load_NewDerivantDone;
	public Config_Text load_DeserializedMap;
	public Config_Text load_NewResourceNodeDone;
	public Config_Text load_StatisticalCellDetailsDone;
	public Config_Text load_DeserializedDerivantDone;
	public Config_Text load_NewBuildingDone;
	public Config_Text load_DeserializedUnitID;
	public Config_Text load_RemoveBorderPoint;
	public Config_Text load_DeserializedResourceNodeDone;
	public Config_Text load_DeserializedMapID;
	public Config_Text load_DeserializedBuildingDone;
	public Config_Text load_NewBeastDone;
	public Config_Text load_BuildLandConnect_BuildPathDone;
	public Config_Text load_DeserializedBeastDone;
	public Config_Text load_CreateHuman;
	public Config_Text load_DeserializedGod;
	public Config_Text load_DeserializedHumanDone;
	public Config_Text load_NewHumanDone;
	public Config_Text load_ReadJson;
	public Config_Text load_SerializationMap;
	public Config_Text load_BuildLandConnect_CheckResult;
	public Config_Text load_BuildLandConnect_BuildPathFinder;
	public Config_Text load_GetOutAreaBorder;
	public Config_Text load_GetInAreaBorder;
	public Config_Text load_MultiLandPathLoad;
	#endregion
	#region 场景说明
	public Config_Text screenTip_ahpuch;
	public Config_Text screenTip_valkyrie;
	public Config_Text screenTip_taoist_nascentSoul;
	public Config_Text screenTip_taoist_deification;
	#endregion

	#region 开发者名单信息
	public Config_Text staff_development;
	public Config_Text staff_development_betaCat;
	public Config_Text staff_development_woodpecker;
	public Config_Text staff_development_beliver;
	public Config_Text staff_localization;
	public Config_Text staff_publish;
	public Config_Text staff_misc;
	public Config_Text staff_misc_forMisario;
	public Config_Text staff_misc_speicalThank;
	#endregion

	/// <summary>
	/// Lazy accessor for the single loaded asset: it returns m_i if that still refers to a live
	/// object, and otherwise loads and caches the asset first. Resources.Load is a Unity API, so
	/// the first read, and any reload, must come from the main thread.
	/// </summary>
	public static Config_LocalizedText I
    {
        get
        {
            // The path is relative to a Resources folder and has no extension, so the asset must
            // be named Config_LocalizedText and sit directly in some Resources folder. The generic
            // load also requires the asset to be of this type. When nothing matches,
            // Resources.Load returns null, m_i stays null, and the load is tried again on the next
            // read. Unity's overloaded == also treats a destroyed cached object as null, which
            // triggers a fresh load.
            if (m_i == null) m_i = Resources.Load<Config_LocalizedText>("Config_LocalizedText");
            return m_i;
        }
    }
}
