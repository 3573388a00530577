/*
 * Serializable holder of three ConfigEnum fields: hungryBigger, moodBigger and healthLess.
 */
using System;

[Serializable]
public class EscapeData
{
    [ConfigEnum] public Config_Hungry hungryBigger;
    [ConfigEnum] public Config_Mood moodBigger;
    [ConfigEnum] public Config_Health healthLess;
}
