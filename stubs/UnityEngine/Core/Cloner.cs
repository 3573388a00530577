// Part of the engine stand-in: the engine's serialization rules (which fields an object keeps), used by Instantiate, JsonUtility and the asset loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type _type) => _type.Assembly == typeof(Object).Assembly;

        internal static object NewInstance(Type _type)
        {
            try { return Activator.CreateInstance(_type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(_type); }
        }

        /// <summary>Public fields and [SerializeField] ones, not [NonSerialized], not readonly, no delegates; stand-in types keep all their state.</summary>
        internal static FieldInfo[] SerializedFields(Type _type)
        {
            if (s_fields.TryGetValue(_type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = _type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Nor does the engine serialize arrays of more than one dimension.
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.IsArray && f.FieldType.GetArrayRank() > 1) continue;
                    if (IsEngineType(t)) { list.Add(f); continue; }
                    if (f.IsInitOnly) continue;
                    if (f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name is "SerializeField" or "SerializeReference")) list.Add(f);
                }
            }
            return s_fields[_type] = list.ToArray();
        }

        internal static void CopyFields(object _src, object _dst, Dictionary<object, object> _map)
        {
            foreach (var f in SerializedFields(_src.GetType()))
                if (TryClone(f.GetValue(_src), _map, out var value)) f.SetValue(_dst, value);
        }

        internal static object CloneObject(object _src, Dictionary<object, object> _map)
        {
            var copy = NewInstance(_src.GetType());
            _map[_src] = copy;
            (_src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyFields(_src, copy, _map);
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }

        static bool TryClone(object _value, Dictionary<object, object> _map, out object _result)
        {
            _result = _value;
            switch (_value)
            {
                case null: return true;
                case Object obj:
                    if (_map.TryGetValue(obj, out var mapped)) _result = mapped;
                    return true;
                case string _: return true;
                case Delegate _: return false;
            }
            var type = _value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return true;
            // An object reached twice maps to the same copy, so shared references and cycles
            // survive here, whereas Unity's serializer writes plain serializable objects inline,
            // so after Instantiate two fields that shared one object hold separate copies.
            if (_map.TryGetValue(_value, out var done)) { _result = done; return true; }
            // Arrays here and lists below are cloned whatever their element type, so arrays of
            // arrays and lists of lists come through, though Unity's serializer skips fields of
            // such nested container types.
            if (_value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) if (TryClone(array.GetValue(i), _map, out var e)) copy.SetValue(e, i);
                _result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)_value) copy.Add(TryClone(item, _map, out var e) ? e : null);
                _result = copy;
                return true;
            }
            // Every field of a struct is copied here, private and unmarked ones included, and the
            // struct needs no [Serializable], whereas Unity copies only the serialized fields of a
            // [Serializable] struct.
            if (type.IsValueType)
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (TryClone(f.GetValue(_value), _map, out var v)) f.SetValue(copy, v);
                _result = copy;
                return true;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 || IsEngineType(type))
            {
                _result = CloneObject(_value, _map);
                return true;
            }
            return false;
        }

        /// <summary>As the engine does for loaded data: serialized strings, arrays, lists and plain serializable objects are never null.</summary>
        internal static void FillDefaults(object _obj, int _depth = 0)
        {
            if (_obj == null || _depth > 7) return;
            foreach (var f in SerializedFields(_obj.GetType()))
            {
                if (IsEngineType(f.DeclaringType)) continue;
                var type = f.FieldType;
                var value = f.GetValue(_obj);
                if (value == null)
                {
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                    else if (IsPlainSerializable(type)) value = NewInstance(type);
                    else continue;
                    f.SetValue(_obj, value);
                }
                if (value is IList list) { foreach (var item in list) if (item != null && IsPlainSerializable(item.GetType())) FillDefaults(item, _depth + 1); }
                else if (IsPlainSerializable(value.GetType())) FillDefaults(value, _depth + 1);
            }
        }

        static bool IsPlainSerializable(Type _type) =>
            !_type.IsValueType && !_type.IsAbstract && !_type.IsInterface && !typeof(Object).IsAssignableFrom(_type) && !IsEngineType(_type) &&
            (_type.Attributes & TypeAttributes.Serializable) != 0 && _type.Assembly != typeof(object).Assembly;
    }
}
