// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute: the old name of a renamed field.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string _oldName) { oldName = _oldName; }
    }
}
