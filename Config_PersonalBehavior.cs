/*
 * Settings for one personal behavior: hours to execute, an animation, effect entries and a pray
 * flag. Upgrade upgrades the effect entries.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/PersonalBehavior")]
public class Config_PersonalBehavior : Config_Detail
{
    public float executeHour = 1;
    public GameObject animPrefab;
    public AnimEventType animEvent;
    public EntriesPackage<TriggerEffectType> effectEntries = new EntriesPackage<TriggerEffectType>();

    public bool isPray;
    
    public void Upgrade()
    {
        Debug.Log("Upgrade");
        effectEntries.Entries.Upgrade();
    }
    protected override string I2GroupName => "PersonalBehavior";
}
