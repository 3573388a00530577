/*
 * Drives a building's recipe and ship crafting in game hours and saves that progress. Craft and
 * CraftShip each add elapsed hours, scaled by CraftSpeedModifier, to their own counter. For each
 * full cost period they spend the owning society's materials BuildingCraftCount times, pick the
 * next recipe or ship, and carry leftover hours forward. The constructor registers the handler on
 * the holder's unit linker, and Serialize/Deserialize round-trip both targets and counters through
 * the protobuf Data class.
 */
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class CraftHandler
{
    /// <summary>
    /// The ProtoMember numbers identify fields on the wire, so existing numbers must stay unchanged
    /// for saved data to load.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string recipe;

        [ProtoMember(2)]
        public float craftHour;

        [ProtoMember(3)]
        public string craftShip;

        [ProtoMember(4)]
        public float craftShipHour;
    }

    public Building holder;

    public Config_Recipe recipe;

    public float craftHour;

    public Config_Ship craftShip;

    public float craftShipHour;

    public CraftHandler(Building _holder)
    {
        holder = _holder;
        holder.unitLinker.craftHandler = this;
    }

    /// <summary>
    /// Combines the unit's own speed modifier with the society-wide one and the one for this
    /// building config, using the modifier's + operator. GetValueOrCreate adds a config entry if it
    /// is missing. Without an owner only the unit modifier applies.
    /// </summary>
    public ValueModifier CraftSpeedModifier
    {
        get
        {
            ValueModifier valueModifier = holder.unitLinker.buildingCraftSpeed;
            if (holder.SocietyOwner != null)
            {
                valueModifier += holder.SocietyOwner.societyLinker.buildingCraftSpeed;
                valueModifier += DictionaryExtend.GetValueOrCreate(holder.SocietyOwner.societyLinker.buildingCraftSpeedDict, holder.config);
            }
            return valueModifier;
        }
    }

    /// <summary>
    /// Among unlocked recipes whose materials the society currently has, picks the one with the
    /// highest cost effectiveness. The recipe is kept only if that score is above zero; otherwise
    /// recipe becomes null.
    /// </summary>
    private void GetNewRecipe()
    {
        Society society = holder.SocietyOwner;
        var (bestRecipe, num) = holder.UnlockRecipes.Where((Config_Recipe a) => society.CheckResources(a.materials)).MaxOf((Config_Recipe a) => a.GetCostEffectiveness(society), true);
        if (num > 0f)
        {
            recipe = bestRecipe;
        }
        else
        {
            recipe = null;
        }
    }

    /// <summary>
    /// Leftover hours carry over. For example, with hourCost 2, a counter of 0.5 and 4 scaled
    /// hours, the counter reaches 4.5, two cycles run and 0.5 remains. The recipe is chosen again
    /// after every cycle, so later cycles may use a different recipe's hourCost. If nothing is
    /// affordable, hours reset to 0 and Fail is returned.
    /// </summary>
    public ExecuteStatus Craft(float _hour, bool _ignoreView = false)
    {
        if (recipe == null)
        {
            GetNewRecipe();
        }
        if (recipe == null)
        {
            return ExecuteStatus.Fail;
        }
        Society society = holder.SocietyOwner;
        craftHour += CraftSpeedModifier.Modify(_hour);
        while (craftHour >= recipe.hourCost)
        {
            for (int i = 0; i < holder.unitLinker.BuildingCraftCount; i++)
            {
                // An attempt without materials is skipped, but the cycle's hours are still used
                // up.
                if (!society.CheckResources(recipe.materials))
                {
                    continue;
                }
                // Builds one placeholder per material, delimiter + "{0}*3" + delimiter + "{1}*2",
                // with each placeholder filled by that material's display name.
                LocalizeText materialsText = new LocalizeText
                {
                    content = ""
                };
                for (int j = 0; j < recipe.materials.Count; j++)
                {
                    materialsText.content += Config_LocalizedText.I.uiDelimiter.Text.Text + "{" + j + "}" + string.Format("*{0}", recipe.materials[j].value);
                    materialsText.AddSubText(j.ToString(), recipe.materials[j].key.DisplayName);
                }
                LocalizeText localizeText = Config_LocalizedText.I.logSynthesis.Text;
                localizeText.AddSubText("0", materialsText);
                holder.unitLinker.animalHandler?.LogEvent(localizeText);
                society.CostResources(recipe.materials);
                Vector3? viewPos = null;
                if (!_ignoreView)
                {
                    // Results pop up half a unit along the view's up direction from the unit
                    // centre; with _ignoreView they get no position.
                    viewPos = holder.unitLinker.GetCenterViewPos() + holder.unitLinker.GetViewRotation() * (Vector3)Vector2.up * 0.5f;
                }
                society.GetResources(recipe.results, viewPos);
            }
            craftHour -= recipe.hourCost;
            GetNewRecipe();
            if (recipe == null)
            {
                craftHour = 0f;
                if (!_ignoreView)
                {
                    holder.unitLinker.unitViewHandler.unitPanel?.Hide_Craft();
                }
                return ExecuteStatus.Fail;
            }
        }
        if (!_ignoreView)
        {
            UnitViewHandler unitViewHandler = holder.unitLinker.unitViewHandler;
            unitViewHandler.TryOpenUnitPanel();
            unitViewHandler.unitPanel?.Show_Craft();
        }
        return ExecuteStatus.Running;
    }

    private void GetNewCraftShip()
    {
        if (holder.ships.Count >= holder.config.maxShipCount)
        {
            craftShip = null;
            return;
        }
        Society society = holder.SocietyOwner;
        craftShip = holder.config.craftShips.FirstOrDefault((Config_Ship a) => society.CheckResources(a.craftMaterials));
    }

    /// <summary>
    /// The ship counter resets only when a new ship is picked from null, and the pick is the first
    /// affordable ship in config order. Reaching maxShipCount stops crafting and returns Succuss,
    /// not Fail, without clearing the leftover hours.
    /// </summary>
    public ExecuteStatus CraftShip(float _hour, bool _ignoreView = false)
    {
        Society society = holder.SocietyOwner;
        if (craftShip == null)
        {
            GetNewCraftShip();
            craftShipHour = 0f;
        }
        if (craftShip == null)
        {
            return ExecuteStatus.Fail;
        }
        craftShipHour += CraftSpeedModifier.Modify(_hour);
        while (craftShipHour >= craftShip.craftHourCost)
        {
            for (int i = 0; i < holder.unitLinker.BuildingCraftCount; i++)
            {
                // Ship count is checked again in each attempt because every spawn adds a ship and
                // can reach the cap mid-loop.
                if (holder.ships.Count < holder.config.maxShipCount && society.CheckResources(craftShip.craftMaterials))
                {
                    LocalizeText localizeText = Config_LocalizedText.I.logSynthesis.Text;
                    localizeText.AddSubText("0", craftShip.DisplayName);
                    holder.unitLinker.animalHandler?.LogEvent(localizeText);
                    society.CostResources(craftShip.craftMaterials);
                    // The new ship spawns at the building centre, gets full status, is registered
                    // with the holder and only then moves to its idle position.
                    Ship ship = UnitControl.I.SpawnNewShip(craftShip, holder);
                    ship.unitLinker.SpawnInMainWorld(holder.unitLinker.GetCenterPos());
                    ship.unitLinker.HealAllStatus();
                    holder.AddShip(ship);
                    ship.unitLinker.SetDetailPos(ship.idlePos);
                }
            }
            craftShipHour -= craftShip.craftHourCost;
            GetNewCraftShip();
            if (craftShip == null)
            {
                if (!_ignoreView)
                {
                    holder.unitLinker.unitViewHandler.unitPanel?.Hide_CraftShop();
                }
                return ExecuteStatus.Succuss;
            }
        }
        if (!_ignoreView)
        {
            UnitViewHandler unitViewHandler = holder.unitLinker.unitViewHandler;
            unitViewHandler.TryOpenUnitPanel();
            unitViewHandler.unitPanel?.Show_CraftShip();
        }
        return ExecuteStatus.Running;
    }

    public Data Serialize()
    {
        return new Data
        {
            recipe = recipe?.Serialize(),
            craftHour = craftHour,
            craftShip = craftShip?.Serialize(),
            craftShipHour = craftShipHour
        };
    }

    public void Deserialize(Data data)
    {
        recipe = data.recipe.Deserialize<Config_Recipe>();
        craftHour = data.craftHour;
        craftShip = data.craftShip.Deserialize<Config_Ship>();
        craftShipHour = data.craftShipHour;
    }
}
