/*
 * Combinable society behavior bits: War, Trade and Alliance each take one bit.
 */
using System;

[Flags]
public enum SocietySocialBehaviorSpecialFunc
{
    None = 0,
    War = 1,
    Trade = 2,
    Alliance = 4
}
