using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TextRenderQueueHelper : MonoBehaviour
{
    public int renderQueue;
    /// <summary>
    /// Holds the most recently created shared copy for each queue.
    /// </summary>
    public static Dictionary<int, Material> materialDict = new Dictionary<int, Material>();
    // Shared across instances so texts with the same source material and queue use one copy.
    private static Dictionary<(Material, int), Material> materialCache = new Dictionary<(Material, int), Material>();

    private void Awake()
    {
        SetRenderQueue(renderQueue);
    }

    public void SetRenderQueue(int _renderQueue)
    {
        var text = GetComponent<TextMeshProUGUI>();

        var key = (text.fontSharedMaterial, _renderQueue);
        materialCache.TryGetValue(key, out var material);
        if(material == null)
        {
            // The shared font material is copied so changing its queue leaves the original alone.
            material = UnityEngine.Object.Instantiate(text.fontSharedMaterial);
            material.renderQueue = _renderQueue;
            materialDict[_renderQueue] = material;
            materialCache[key] = material;
        }
        text.fontSharedMaterial = material;
    }
}
