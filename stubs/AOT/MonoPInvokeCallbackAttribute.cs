// Stand-in for AOT.MonoPInvokeCallbackAttribute (marks a static method that native code calls back).
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type DelegateType;

        public MonoPInvokeCallbackAttribute(Type type) { DelegateType = type; }
    }
}
