/*
 * Social rule table nested two levels deep: each intimacy level holds mood rules, and each mood
 * rule lists the social behaviors available for that intimacy and mood.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SocialBehavior")]
public class Config_SocialRule : ScriptableObject
{
    public List<IntimacySocialRule> intimacyRules;
}

[Serializable]
public class IntimacySocialRule
{
    public Config_Intimacy intimacy;
    public List<MoodSocialRule> moodRules;
}

[Serializable]
public class MoodSocialRule
{
    public Config_Mood mood;
    public List<Config_SocialBehavior> socialBehaviors;
}
