/*
 * Scales a Light by a curve: Awake records the starting intensity, and SetTimeLerp multiplies it
 * by the curve's value at the given time.
 */
using UnityEngine;


public class ParticleLight : MonoBehaviour
{
    public AnimationCurve intensity;

    public float initialIntensity;
    public Light particleLight;

    private void Awake()
    {
        particleLight = GetComponent<Light>();
        initialIntensity = particleLight.intensity;
    }

    public void SetTimeLerp(float _value)
    {
        particleLight.intensity = intensity.Evaluate(_value) * initialIntensity;
    }
}
