using System;

namespace GameModules.UIModule
{
    /// <summary>
    /// Marks a serialized string field whose inspector offers a drop-down of the values returned by
    /// the named member of the same object (for the anim fields: AnimNames).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueDropDownAttribute : Attribute
    {
        public string ValuesGetter { get; }

        public ValueDropDownAttribute(string _valuesGetter)
        {
            ValuesGetter = _valuesGetter;
        }
    }
}
