/*
 * Config asset for a wealth band with a float range, a score and a color, localized under the
 * Wealth group.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Wealth")]
public class Config_Wealth : Config_Detail, II2DatasHolder
{
    public Vector2 range;

    public int score;

    public Color color;
    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected override string I2GroupName => "Wealth";
}
