using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TextRenderQueueHelper : MonoBehaviour
{
    public int renderQueue;
    /// <summary>
    /// Shared across instances so all texts with the same queue use one material instead of one
    /// copy each.
    /// </summary>
    public static Dictionary<int, Material> materialDict = new Dictionary<int, Material>();

    private void Awake()
    {
        SetRenderQueue(renderQueue);
    }

    public void SetRenderQueue(int _renderQueue)
    {
        var text = GetComponent<TextMeshProUGUI>();

        var material = materialDict.GetValueOrDefault(_renderQueue);
        if(material == null)
        {
            // The shared font material is copied so changing its queue leaves the original alone.
            material = UnityEngine.Object.Instantiate(text.fontSharedMaterial);
            material.renderQueue = _renderQueue;
            materialDict[_renderQueue] = material;
        }
        text.fontSharedMaterial = material;
    }
}
