/*
 * Config asset for a research node: grid position, outgoing nodes, society abilities, and resource
 * and building requirements. Its description is assembled as a LocalizeText with numbered
 * placeholders from the base description and the requirement lists.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/TechNode")]
public class Config_TechNode : Config_Detail
{
    public Sprite icon;

    /// <summary>
    /// Research time grows with the column: a pos.x of 1 gives (1 + 2) * 4 = 12.
    /// </summary>
    public float CostTime => (pos.x + 2) * 4;

    public Vector2Int pos;

    public List<Config_TechNode> outNodes;

    public List<SocietyAbility> societyAbilities;

    public List<SerializableKeyValue<Config_Resource, int>> needResources;

    public List<Config_Building> needBuilding;

    /// <summary>
    /// Weight of the node in a society's random pick of the next research.
    /// </summary>
    public int weight = 1;

    public override LocalizeText Description
    {
        get
        {
            // One counter numbers the placeholders across all sections, so each sub text key is
            // unique.
            var i = 0;

            var text = new LocalizeText();
            text.content = "{" + i + "}";
            text.AddSubText(i.ToString(), base.Description);
            i++;

            if (needResources.Count > 0)
            {
                // For example, two resources and one building give
                // {0}，{1}：{2}x3<delimiter>{3}x1，{4}：{5}.
                text.content += "，{" + i + "}：";
                text.AddSubText(i.ToString(), Config_LocalizedText.I.uiNeedResources.Text);
                i++;
                for (int index = 0; index < needResources.Count; index++)
                {
                    SerializableKeyValue<Config_Resource, int> needResource = needResources[index];
                    text.content += "{" + i + "}" + "x" + needResource.value.ToString();
                    text.AddSubText(i.ToString(), needResource.key.DisplayName);
                    i++;
                    if (index < needResources.Count - 1)
                    {
                        // The delimiter text is appended literally, not as a placeholder, so it
                        // uses no index.
                        text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
            }

            if (needBuilding.Count > 0)
            {
                text.content += "，{" + i + "}：";
                text.AddSubText(i.ToString(), Config_LocalizedText.I.uiNeedBuilding.Text);
                i++;
                for (int index = 0; index < needBuilding.Count; index++)
                {
                    text.content += "{" + i + "}";
                    text.AddSubText(i.ToString(), needBuilding[index].DisplayName);
                    i++;
                    if (index < needBuilding.Count - 1)
                    {
                        text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                }
            }

            return text;
        }
    }


    protected override string I2GroupName => "TechNode";

    void AddTechNode()
    {
        // Acts only when the player is viewing a society; it finds that society's node for this
        // config and activates it with false.
        if (PlayerControl.I.CurrentReadable is Society society)
        {
            var node = society.techNodes.Find(a => a.config == this);
            node.Active(false);
        }
    }
}
