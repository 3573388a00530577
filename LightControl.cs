/*
 * Drives a scene light and a global ambient shader color from fields an Animator writes.
 * ExecuteAlways makes Update run in the editor too. Only in play mode, with a level present, is
 * the "Light" clip seeked to the current point of the day. UpdateData then copies the animated
 * fields to the light every frame.
 */
using UnityEngine;


[ExecuteAlways]
public class LightControl : MonoBehaviour
{
    public Animator animator;
    public Light sunlight;
    public float dayRatio;
    public float sunlightIntensity;
    public Color sunlightColor;
    public float ambientIntensity;
    public Color ambientColor;
    public Vector2 sunlightIntensityRange = new Vector2(0.4f, 1);
    public Vector2 sunlightShadowStrenthRange = new Vector2(0, 0.5f);
    public Vector2 sunlightXRotRange = new Vector2(30, 60);
    public Vector2 sunlightYRotRange = new Vector2(-60, 60);
    public Vector2 ambientIntensityRange = new Vector2(0f, 0.3f);
    /// <summary>
    /// Only the light intensity goes through the ability modifier; shadow strength and pitch use
    /// the raw field.
    /// </summary>
    public float SunlightIntensity => AbilityControl.AbilityLinker.lightIntensity.Modify(sunlightIntensity);
    public void Update()
    {
        if (Application.isPlaying)
        {
            if (Level.I != null)
            {
                // The third argument is normalized time, so the clip's position follows the hour
                // within the day.
                animator.Play("Light", 0, Level.I.hourInDay / Config_Level.I.hourToDay);
            }
        }
        UpdateData();
    }

    public void UpdateData()
    {
        sunlight.color = sunlightColor;
        // Eases toward the target instead of snapping to it. At 60 fps each frame closes about
        // 5/60, or 8%, of the remaining gap.
        sunlight.intensity = Mathf.Lerp(sunlight.intensity, Mathf.Lerp(sunlightIntensityRange.x, sunlightIntensityRange.y, SunlightIntensity), Time.deltaTime * 5);
        sunlight.shadowStrength = Mathf.Lerp(sunlightShadowStrenthRange.x, sunlightShadowStrenthRange.y, sunlightIntensity);
        // Pitch runs 30 to 60 degrees with intensity, while yaw sweeps from -60 to 60 as dayRatio
        // goes from 0 to 1.
        sunlight.transform.localRotation = Quaternion.Euler(Mathf.Lerp(sunlightXRotRange.x, sunlightXRotRange.y, sunlightIntensity), Mathf.Lerp(sunlightYRotRange.x, sunlightYRotRange.y, dayRatio), 0);
        // The intensity picks a scale between 0 and 0.3, which then multiplies the color.
        Shader.SetGlobalVector("_AmbientColor", Mathf.Lerp(ambientIntensityRange.x, ambientIntensityRange.y, ambientIntensity) * ambientColor);
    }
}
