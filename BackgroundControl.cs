/*
 * Shifts each listed background away from its starting position by this object's position times
 * that entry's factor. Start positions are stored once in Awake and reapplied in every LateUpdate,
 * so the shifts never accumulate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundControl : MonoBehaviour
{
    [Serializable]
    public class BGMoveSetting
    {
        public Transform trans;
        public float relativeLerp;
    }

    [SerializeField]
    List<BGMoveSetting> m_bgMoveSettings;

    Vector2 Offset => transform.position;

    Dictionary<BGMoveSetting, Vector3> OriginBGPoses = new Dictionary<BGMoveSetting, Vector3>();

    private void Awake()
    {
        foreach (var item in m_bgMoveSettings)
        {
            OriginBGPoses.Add(item, item.trans.position);
        }
    }

    void LateUpdate()
    {
        RefreshBGPos();
    }

    private void RefreshBGPos()
    {
        foreach (var item in m_bgMoveSettings)
        {
            var origin = OriginBGPoses[item];
            // Example: origin (1,2,5), this object at (10,4), relativeLerp 0.5 gives (6,4,5); z
            // stays at origin.
            var newOffset = new Vector3(origin.x + Offset.x * item.relativeLerp, origin.y + Offset.y * item.relativeLerp, origin.z);
            item.trans.position = newOffset;
        }
    }
}
