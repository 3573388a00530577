/*
 * Rescales a particle effect to a requested size measured against initialSize. Awake caches the
 * transform scale and, when a ParticleSystem is present, the initial start sizes, shape radius and
 * scale, emission rate and burst counts. SetSize turns the request into a linear factor and
 * applies it from those cached values to whichever parts the inspector flags enable, so repeated
 * calls do not compound. Emission rate and bursts use the square of the factor, keeping particle
 * density per area roughly steady as the area grows.
 */
using UnityEngine;

public class ParticleSize : MonoBehaviour
{
    public ParticleSystem particleSystem;

    /// <summary>
    /// Reference size. SetSize with a range equal to this value restores the original values. A
    /// value of zero or below makes SetSize do nothing.
    /// </summary>
    public float initialSize = 1f;

    [Header("Transform Scale")]
    public bool scale;
    public bool scaleX;
    public bool scaleY;
    public bool scaleZ;

    [Header("Main")]
    public bool main_startSize_constant;
    public bool main_3DStartSizeX_constant;
    public bool main_3DStartSizeY_constant;
    public bool main_3DStartSizeZ_constant;
    public bool main_startSize_min;
    public bool main_startSize_max;

    [Header("Shape")]
    public bool shape_radius;
    public bool shape_scaleX;
    public bool shape_scaleY;
    public bool shape_scaleZ;

    [Header("Emission")]
    public bool emission_rateOverTime_constant;

    //initial
    Vector3 initialScale;

    //main initial
    float initialMainStartSizeConstant;
    float initialMainStartSizeMin;
    float initialMainStartSizeMax;

    //main 3D initial
    float initialMain3DStartSizeXConstant;
    float initialMain3DStartSizeYConstant;
    float initialMain3DStartSizeZConstant;

    float initialMain3DStartSizeXConstantMin;
    float initialMain3DStartSizeYConstantMin;
    float initialMain3DStartSizeZConstantMin;

    float initialMain3DStartSizeXConstantMax;
    float initialMain3DStartSizeYConstantMax;
    float initialMain3DStartSizeZConstantMax;

    //shape initial
    float initialShapeRadius;
    Vector3 initialShapeScale;

    //emission initial
    float initialEmissionRateOverTimeConstant;
    /// <summary>
    /// Stored as short to match the Burst count fields. Indexed by burst position as it was at
    /// Awake.
    /// </summary>
    short[] initialBurstMinCounts;
    short[] initialBurstMaxCounts;

    /// <summary>
    /// Module structs act as handles, so property writes through them change the live
    /// ParticleSystem.
    /// </summary>
    ParticleSystem.MainModule main;
    ParticleSystem.ShapeModule shape;
    ParticleSystem.EmissionModule emission;

    void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        initialScale = transform.localScale;

        // With no ParticleSystem, only transform scaling works, and SetSize stops after that step.
        if (particleSystem == null)
            return;

        main = particleSystem.main;
        shape = particleSystem.shape;
        emission = particleSystem.emission;

        CacheInitialValues();
    }

    void CacheInitialValues()
    {
        initialMainStartSizeConstant = main.startSize.constant;
        initialMainStartSizeMin = main.startSize.constantMin;
        initialMainStartSizeMax = main.startSize.constantMax;

        initialMain3DStartSizeXConstant = main.startSizeX.constant;
        initialMain3DStartSizeYConstant = main.startSizeY.constant;
        initialMain3DStartSizeZConstant = main.startSizeZ.constant;

        initialMain3DStartSizeXConstantMin = main.startSizeX.constantMin;
        initialMain3DStartSizeYConstantMin = main.startSizeY.constantMin;
        initialMain3DStartSizeZConstantMin = main.startSizeZ.constantMin;

        initialMain3DStartSizeXConstantMax = main.startSizeX.constantMax;
        initialMain3DStartSizeYConstantMax = main.startSizeY.constantMax;
        initialMain3DStartSizeZConstantMax = main.startSizeZ.constantMax;

        initialShapeRadius = shape.radius;
        initialShapeScale = shape.scale;

        initialEmissionRateOverTimeConstant = emission.rateOverTime.constant;
        int burstCount = emission.burstCount;
        initialBurstMinCounts = new short[burstCount];
        initialBurstMaxCounts = new short[burstCount];

        for (int i = 0; i < burstCount; i++)
        {
            ParticleSystem.Burst burst = emission.GetBurst(i);
            initialBurstMinCounts[i] = burst.minCount;
            initialBurstMaxCounts[i] = burst.maxCount;
        }
    }

    public void SetSize(float range)
    {
        if (initialSize <= 0f)
            return;

        // Example: initialSize 2 and range 3 give a linear factor of 1.5 and an area factor of
        // 2.25.
        float linearScale = range / initialSize;
        float areaScale = linearScale * linearScale;

        UpdateTransformScale(linearScale);

        if (particleSystem == null)
            return;

        UpdateMain(linearScale);
        UpdateShape(linearScale);
        UpdateEmission(areaScale);
    }

    void UpdateTransformScale(float linearScale)
    {
        // The uniform scale flag overrides the per-axis flags.
        if (scale)
        {
            transform.localScale = initialScale * linearScale;
            return;
        }

        if (!scaleX && !scaleY && !scaleZ)
            return;

        // Starts from the cached scale, so any axis without a flag goes back to its original
        // value.
        Vector3 localScale = initialScale;

        if (scaleX)
            localScale.x *= linearScale;

        if (scaleY)
            localScale.y *= linearScale;

        if (scaleZ)
            localScale.z *= linearScale;

        transform.localScale = localScale;
    }

    void UpdateMain(float linearScale)
    {
        // When 3D start size is on, only the per-axis flags apply and the single startSize flags
        // are ignored.
        if (main.startSize3D)
        {
            if (main_3DStartSizeX_constant)
            {
                ParticleSystem.MinMaxCurve startSizeX = main.startSizeX;
                startSizeX.constant = initialMain3DStartSizeXConstant * linearScale;
                startSizeX.constantMin = initialMain3DStartSizeXConstantMin * linearScale;
                startSizeX.constantMax = initialMain3DStartSizeXConstantMax * linearScale;
                main.startSizeX = startSizeX;
            }

            if (main_3DStartSizeY_constant)
            {
                ParticleSystem.MinMaxCurve startSizeY = main.startSizeY;
                startSizeY.constant = initialMain3DStartSizeYConstant * linearScale;
                startSizeY.constantMin = initialMain3DStartSizeYConstantMin * linearScale;
                startSizeY.constantMax = initialMain3DStartSizeYConstantMax * linearScale;
                main.startSizeY = startSizeY;
            }

            if (main_3DStartSizeZ_constant)
            {
                ParticleSystem.MinMaxCurve startSizeZ = main.startSizeZ;
                startSizeZ.constant = initialMain3DStartSizeZConstant * linearScale;
                startSizeZ.constantMin = initialMain3DStartSizeZConstantMin * linearScale;
                startSizeZ.constantMax = initialMain3DStartSizeZConstantMax * linearScale;
                main.startSizeZ = startSizeZ;
            }

            return;
        }

        // Fields without a flag keep their current values instead of being reset.
        ParticleSystem.MinMaxCurve startSize = main.startSize;

        if (main_startSize_constant)
            startSize.constant = initialMainStartSizeConstant * linearScale;

        if (main_startSize_min)
            startSize.constantMin = initialMainStartSizeMin * linearScale;

        if (main_startSize_max)
            startSize.constantMax = initialMainStartSizeMax * linearScale;

        main.startSize = startSize;
    }

    void UpdateShape(float linearScale)
    {
        if (shape_radius)
            shape.radius = initialShapeRadius * linearScale;

        if (!shape_scaleX && !shape_scaleY && !shape_scaleZ)
            return;

        // Starts from the current shape scale, so an axis without a flag keeps its last value,
        // unlike the transform, which resets to the cached scale.
        Vector3 shapeScale = shape.scale;

        if (shape_scaleX)
            shapeScale.x = initialShapeScale.x * linearScale;

        if (shape_scaleY)
            shapeScale.y = initialShapeScale.y * linearScale;

        if (shape_scaleZ)
            shapeScale.z = initialShapeScale.z * linearScale;

        shape.scale = shapeScale;
    }

    void UpdateEmission(float areaScale)
    {
        // Bursts are scaled only when the rate flag is set. The burst count must not grow after
        // Awake, because the cached arrays are sized to it.
        if (!emission_rateOverTime_constant)
            return;

        ParticleSystem.MinMaxCurve rateOverTime = emission.rateOverTime;
        rateOverTime.constant = initialEmissionRateOverTimeConstant * areaScale;
        emission.rateOverTime = rateOverTime;

        int burstCount = emission.burstCount;

        for (int i = 0; i < burstCount; i++)
        {
            ParticleSystem.Burst burst = emission.GetBurst(i);
            // Example: min 3 with area 2.25 gives 6.75, which rounds to 7. Min is at least 1 and
            // max at least min, so shrinking never removes a burst; min 3 with area 0.01 gives 1.
            short minCount = (short)Mathf.Max(1, Mathf.RoundToInt(initialBurstMinCounts[i] * areaScale));
            short maxCount = (short)Mathf.Max(minCount, Mathf.RoundToInt(initialBurstMaxCounts[i] * areaScale));

            burst.minCount = minCount;
            burst.maxCount = maxCount;
            emission.SetBurst(i, burst);
        }
    }
}
