/*
 * Society condition bit flags; each member is one bit, so conditions combine with OR.
 */
using System;

[Flags]
public enum SocietyFlag
{
    None = 0,
    IsOlympion = 1,
    IsPaganism = 2,
    IsNotOlympion = 4,
    IsNotPaganism = 8,
    IsSettleDown = 0x10,
    HaveFaith = 0x20,
    IsWar = 0x40,
    IsNotWar = 0x80
}
