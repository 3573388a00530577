using System.Collections.Generic;
using UnityEngine;

namespace GameModules.DtAnim
{
    /// <summary>
    /// A named set of tweens played together on one object by DtAnimBehavior.Play.
    /// </summary>
    [CreateAssetMenu(menuName = "Art/DtAnimPreset")]
    public class DtAnimPreset : ScriptableObject
    {
        public List<DtAnimBehavior> behaviors = new List<DtAnimBehavior>();
    }
}
