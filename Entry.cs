/*
 * Presents the enum value stored in the inherited integer `type` as type T, and derives the
 * `parameters` list from that value's LabelText. Each bracketed segment of the label becomes one
 * Parameter, and its parenthesised word picks the ValueType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;

[Serializable]
public class Entry<T> : Entry where T : Enum
{
    private string TypeEditor
    {
        // Looks up the label text of the current value, or "Missing" if that value isn't one of
        // the declared members.
        get=> KeyOptions.GetValueOrDefault(Type, "Missing");
        // Stores the first member whose label equals the given text; with no match, FirstOrDefault
        // yields default(T), so the stored value becomes 0.
        set => type =(Convert.ToInt32(KeyOptions.FirstOrDefault(a => a.Value == value).Key));
    }

    public T Type=>(T)Enum.ToObject(typeof(T), type);

    /// <summary>
    /// Rebuilt on every access. Members without LabelText map to "None".
    /// </summary>
    private Dictionary<T, string> KeyOptions
    {
        get
        {
            var options = new Dictionary<T, string>();
            foreach (var v in Enum.GetValues(typeof(T)))
            {
                var attribute = GetAttributeOfType<LabelTextAttribute>((T)v);
                options.Add((T)v, attribute == null ? "None" : attribute.Text);
            }

            return options;
        }
    }

    private List<string> Options =>KeyOptions?.Values.ToList();

    public void CreateParameters()
    {
        var oldParameters = parameters.ToList();
        // Cleared before the attribute check, so a member without a label leaves no parameters.
        parameters.Clear();
        var attribute = GetAttributeOfType<LabelTextAttribute>(Type);
        if (attribute == null)
        {
            return;
        }

        var regex = new System.Text.RegularExpressions.Regex(@"(?<=\[)[^\[\]]+(?=\])");
        var val = regex.Matches(attribute.Text);

        foreach (var obj in val)
        {
            // For a segment such as "dist (Float)", input is "Float". It stays None unless
            // ValueType has a member of exactly that name.
            var input= new System.Text.RegularExpressions.Regex(@"(?<=\()\w+(?=\))").Match(obj.ToString()).Value;
            var type = ValueType.None;
            
            foreach (var value in System.Enum.GetValues(typeof(ValueType)))
            {
                if (System.Enum.GetName(typeof(ValueType), value) == input)
                {
                    type = (ValueType)value;
                    break;
                }
            }

            var newParameter = new Parameter
            {
                label = obj.ToString(),
                valueType = type
            };
            var existingParameter = oldParameters.FirstOrDefault(a => a.label == newParameter.label && a.valueType==newParameter.valueType);
            if (existingParameter == null)
            {
                // Falls back to any old parameter of the same value type, so it can be reused more
                // than once; DeepClone keeps the copies separate.
                existingParameter = oldParameters.FirstOrDefault(a => a.valueType==newParameter.valueType);
            }

            if (existingParameter != null)
            {
                newParameter = existingParameter.DeepClone();
            }

            newParameter.label = obj.ToString();
            parameters.Add(newParameter);
        }
    }
    
    public static AttributeT GetAttributeOfType<AttributeT>(Enum _enumVal) where AttributeT : Attribute
    {
        // Flag combinations render as "A, B", find no member and return null.
        MemberInfo[] memInfo = _enumVal.GetType().GetMember(_enumVal.ToString());
        if (memInfo.Count() <= 0)
        {
            return default(AttributeT);
        }
        else
        {
            object[] attribs = memInfo[0].GetCustomAttributes(typeof(AttributeT), false);
            if (attribs.Length == 0)
            {
                return default(AttributeT);
            }
            else
            {
                return (AttributeT)attribs[0];
            }
        }
    }
    
    public void Upgrade()
    {
        foreach (var param in parameters)
        {
            param.Upgrade();
        }
    }
}
