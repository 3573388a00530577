// Stand-in for Sirenix.OdinInspector (Odin's inspector attributes): each attribute only keeps its arguments.
using System;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes
    {
        /// <summary>
        /// Odin's ButtonSizes also has Small, Medium and Gigantic, with Small as 0, whereas here
        /// Large is the only member and is 0.
        /// </summary>
        Large,
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class BoxGroupAttribute : Attribute
    {
        public string GroupID;

        public BoxGroupAttribute(string group) { GroupID = group; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        public string Condition;

        public ShowIfAttribute(string condition) { Condition = condition; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : Attribute
    {
        public string Condition;

        public HideIfAttribute(string condition) { Condition = condition; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TableListAttribute : Attribute
    {
        public bool AlwaysExpanded;
        public bool DrawScrollView;
        public bool ShowIndexLabels;
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LabelTextAttribute : Attribute
    {
        public string Text;

        public LabelTextAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonSizes Size;

        /// <summary>
        /// Odin's ButtonAttribute also has a parameterless constructor, but this stub requires a
        /// size.
        /// </summary>
        public ButtonAttribute(ButtonSizes size) { Size = size; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class GUIColorAttribute : Attribute
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public GUIColorAttribute(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PropertyOrderAttribute : Attribute
    {
        public float Order;

        public PropertyOrderAttribute(float order) { Order = order; }
    }
}
