/*
 * Groups one main god ability with its passive abilities, saves them as ability ids and restores
 * them by lookup in the player's ability dictionary.
 */
using ProtoBuf;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.Utilities;
using System.Linq;

public class GodAbilityFactions
{
    public GodAbility mainAbility;
    public List<GodAbility> passiveAbilities = new();

    /// <summary>
    /// Each passive adds its config level plus one, so passives at levels 0 and 2 give 1 + 3 = 4,
    /// and no passives give 0.
    /// </summary>
    public int Level
    {
        get
        {
            int level = 0;
            foreach (var item in passiveAbilities)
            {
                level += item.config.Level + 1;
            }
            return level;
        }
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public float proficiency;
        [ProtoMember(2)] public int level;

        [ProtoMember(3)] public int mainAbility;
        [ProtoMember(4)] public List<int> passiveAbilities = new System.Collections.Generic.List<int>();
    }

    public Data Serialize()
    {
        return new Data()
        {
            mainAbility = mainAbility.id,
            passiveAbilities = passiveAbilities.Select(a => a.id).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        // First throws if a saved id has no matching key in the dictionary.
        mainAbility = PlayerControl.I.godAbilitiyDict.First(a => a.Key == data.mainAbility).Value;
        passiveAbilities = data.passiveAbilities.Select(_id => PlayerControl.I.godAbilitiyDict.First(a => a.Key == _id).Value).ToList();
    }
}
