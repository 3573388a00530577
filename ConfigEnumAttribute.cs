/*
 * Marker attribute with no data, allowed once per field or property.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class ConfigEnumAttribute : PropertyAttribute { }
