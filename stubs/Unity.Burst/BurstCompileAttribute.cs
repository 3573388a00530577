// Stand-in for Unity.Burst.BurstCompileAttribute (asks for native compilation; jobs run as plain C# here).
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute
    {
    }
}
