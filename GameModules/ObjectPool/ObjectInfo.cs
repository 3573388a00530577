/*
 * Tags a pooled object with its source prefab, so release finds that prefab's pool.
 */
using UnityEngine;

namespace GameModules.ObjectPool
{
    public class ObjectInfo : MonoBehaviour
    {
        internal GameObject ObjectPrefab { get; set; }
    }
}
