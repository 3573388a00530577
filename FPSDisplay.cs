/*
 * Draws a small bottom-left label with smoothed frame time, frame rate, and the current and target
 * game time scale, only while a Level exists.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    public static float timeScale;
    float deltaTime = 0.0f;
    void Update()
    {
        // Moves the average 10% toward the latest unscaled frame time, so 0.020 and a 0.030 frame
        // give 0.021.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }
    void OnGUI()
    {
        if (Level.I == null) { return; }
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(10, h - 20, w, h / 100);
        style.alignment = TextAnchor.LowerLeft;
        style.fontSize = h / 100;
        style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps) {2:0.0}/ {3:0.0} ", msec, fps, Level.I.IsLoading ? timeScale : Level.currentTimeScale, Level.I.targetTimeScale);
        GUI.Label(rect, text, style);
    }
}
