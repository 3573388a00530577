/*
 * Template for a preset human: base stats, lifetime and age, gender and name parts, a birth count
 * range, a sprite sheet animation, spawn features and faith devotions, and a pregnancy probability
 * that defaults to 2. It is localized under the Human group.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Human")]
public class Config_PresetHuman : Config_Detail
{
    public int health;
    public int charm;
    public int strength;
    public int wisdom;
    public int happiness;
    
    public int lifetime;
    public int age;

    public Config_Gender gender;
    public Config_LastName lastName;
    public Config_FirstName firstName;
    public Vector2Int birthCountRange;
    public Config_SpriteSheetAnim spriteSheetAnim;
    public List<Config_Feature> spawnFeatures;
    public List<SerializableKeyValue<Config_Faith, int>> spawnFaithDevotions;
    public float pregantProb = 2;
    
    protected override string I2GroupName => "Human";
}
