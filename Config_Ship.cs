/*
 * Ship configuration: hourly exit count, speed, capacity, combat stats, footprint, build time and
 * build materials. Its Description appends a crafting recipe and time cost to the base
 * description, using numbered placeholders that are filled with localized names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Ship")]
public class Config_Ship : Config_Detail
{

    public int exitCountEachHour = 5;
    public float hourSpeed = 20;

    public int maxCarryingUnitCount = 100;

    public int armor = 1;

    public int health = 500;

    public Vector2Int blockSize = Vector2Int.one;

    public float craftHourCost = 12;
    public Sprite icon;

    public Config_SpriteSheetAnim spriteSheetAnim;

    public List<SerializableKeyValue<Config_Resource, int>> craftMaterials;

    /// <summary>
    /// Lists each build material's resource so those details can be referenced from this one.
    /// </summary>
    public override List<Config_Detail> RefDetails
    {
        get
        {
            List<Config_Detail> refs = new List<Config_Detail>();
            refs.AddRange(craftMaterials.Select(a => a.key));
            return refs;
        }
    }

    /// <summary>
    /// With materials A×3 and B×2 the content becomes "{Base}\n{0}x3+{1}x2={2}x1\n{3}", where {2}
    /// is this ship and {3} is the time-cost line. Content always starts with the base placeholder,
    /// so the equals sign is always added.
    /// </summary>
    public override LocalizeText Description
    {
        get
        {
            LocalizeText text = new LocalizeText();
            text.content = "{Base}\n";
            text.AddSubText("Base", base.Description);
            int index = 0;
            int count = 0;
            foreach (var material in craftMaterials)
            {
                text.content += "{" + index.ToString() + "}" + string.Format("x{0}", material.value);
                if (count < craftMaterials.Count - 1)
                    text.content += "+";
                text.AddSubText(index.ToString(), material.key.DisplayName);
                index++;
                count++;
            }
            if (!string.IsNullOrEmpty(text.content))
                text.content += "=";
            text.content += "{" + index.ToString() + "}" + "x1";
            text.AddSubText(index.ToString(), this.DisplayName);
            index++;
            var cost = Config_LocalizedText.I.uiCostTime.Text;
            // Fills placeholder 0 of the cost template with the craft hours as plain text.
            cost.AddSubText("0", new LocalizeText { content = this.craftHourCost.ToString() });
            text.content += "\n{" + index.ToString() + "}";
            text.AddSubText(index.ToString(), cost);

            return text;
        }

    }

    protected override string I2GroupName { get => "Ship"; }
}
