/*
 * Society style with a color that has no alpha, plus an order value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SocietyStyle")]
public class Config_SocietyStyle : ScriptableObject
{
    [ColorUsage(false)]
    public Color color;

    public int order;
}
