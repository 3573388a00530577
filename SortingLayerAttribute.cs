/*
 * Empty PropertyAttribute used only as a marker; it holds no data.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute
{
   
}
