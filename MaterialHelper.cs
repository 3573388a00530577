/*
 * Sets up a renderer on the same object to draw a sprite as a textured quad with the Fake3d
 * default shader, and copies this component's settings into material properties and keywords.
 * RefreshRenderer runs from Start when getMaterialOnStart is set, from OnValidate, and on sprite
 * changes. It finds or adds the renderer, then takes one of three paths: it updates custom
 * materials in place, takes a material from the static sharedMaterials pool, or builds a private
 * one. The sprite's size and pivot set the transform's scale and position, and RefreshMesh picks a
 * quad variant from DefaultRenderConfig.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[ExecuteInEditMode]
public class MaterialHelper : MonoBehaviour
{
    /// <summary>
    /// Renderer that receives the materials. RefreshRenderer finds or adds it when it is empty. The
    /// new modifier hides the inherited Component.renderer member.
    /// </summary>
    public new Renderer renderer;
    /// <summary>
    /// Generated material this component holds now, either pooled or private. It is not serialized,
    /// so it is null after a reload until RefreshRenderer runs again.
    /// </summary>
    [System.NonSerialized] public Material genMaterial;
    /// <summary>
    /// HDR color with alpha, written to _BaseColor.
    /// </summary>
    [ColorUsage(true, true)]
    public Color color = Color.white;

    /// <summary>
    /// HDR color without alpha. It is written to _EmissionColor only when isEmissive is set;
    /// otherwise black is written.
    /// </summary>
    [ColorUsage(false, true)]
    public Color emissionColor = Color.black;

    [SortingLayer] public string sortingLayerName;
    public int sortingOrder;
    /// <summary>
    /// Local position where the sprite's pivot should land. UpdateLocalPos moves the object away
    /// from it by the pivot offset.
    /// </summary>
    public Vector3 pos;
    /// <summary>
    /// Rotation about X in degrees. It goes to the transform when isSkewOff is set and to
    /// SkewHelper otherwise.
    /// </summary>
    public float rotation;
    public bool receiveShadows = true;
    public bool getMaterialOnStart = false;
    public bool isCustomMesh = false;
    public bool isCustomMaterial = false;
    /// <summary>
    /// Selects the pooled path. A pooled material gets its properties only when it is first
    /// created, and every component with the same key uses the same material.
    /// </summary>
    public bool isShareMaterial = false;
    public Sprite sprite;
    public bool isTransparent = false;
    public BlendMode blendMode = BlendMode.Alpha;
    public bool isEmissive = false;
    /// <summary>
    /// The world position of this light goes to _IgnoreLightPos. When it is unset, zero is sent.
    /// </summary>
    public Light ignoreLight;
    public bool twoSide = false;
    public bool normalFlip = false;
    public bool isOutline = false;
    public Color outlineColor;

    public bool lightingOff;
    /// <summary>
    /// Chooses between direct transform placement and SkewHelper placement, and is also sent to the
    /// shader as _SkewOff.
    /// </summary>
    public bool isSkewOff;
    public bool curveQuad = false;
    public bool onlyCurveShadow = false;
    [Range(0f, 5f)]
    public float curveQuadStrength = 1f;
    public bool isWaveByWind = false;
    public float hardness = 1f;


    public SkewHelper skewHelper;

    /// <summary>
    /// Resolves SkewHelper lazily, reusing one on this object or adding one. Any access while
    /// isSkewOff is false can therefore add a component.
    /// </summary>
    public SkewHelper SkewHelper
    {
        get
        {
            if (skewHelper == null)
            {
                skewHelper = this.gameObject.GetComponent<SkewHelper>();
                if (skewHelper == null)
                {
                    skewHelper = this.gameObject.AddComponent<SkewHelper>();
                }
            }

            return skewHelper;
        }
    }

    /// <summary>
    /// Static pool shared by all instances and keyed by GetNewKey. Nothing here removes entries.
    /// </summary>
    public static Dictionary<string, Material> sharedMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// Key of the pooled material held now. RefreshRenderer compares it with a fresh key to decide
    /// when to swap.
    /// </summary>
    string m_currentKey;

    /// <summary>
    /// Joins the sprite's ToString, the outline color (only when isOutline is set), and "True" or
    /// "False" for wind. For example, no sprite, outline off and no wind gives "False". Color,
    /// transparency and the other settings are not part of the key.
    /// </summary>
    string GetNewKey()
    {
        return (sprite)?.ToString() +
               (isOutline ? (object)outlineColor : "").ToString() +
               (isWaveByWind).ToString();
    }

    bool IsTransparent
    {
        get { return isTransparent; }
    }

    bool IsOpaque
    {
        get { return !isTransparent; }
    }

    bool IsPureOpaque
    {
        get { return !isTransparent; }
    }

    bool IsEmissive
    {
        get { return isEmissive; }
    }

    bool IsCurve
    {
        get { return curveQuad; }
    }

    bool IsWaveByWind
    {
        get { return isWaveByWind; }
    }

    bool IsCustomMaterial
    {
        get { return isCustomMaterial; }
    }

    bool IsGenMaterial
    {
        get { return !(isCustomMaterial); }
    }

    void Start()
    {
        // Without this flag, the material is left to OnValidate or SetSprite.
        if (getMaterialOnStart)
        {
            UpdateLocalPos();
            RefreshRenderer();
        }
    }

    void OnValidate()
    {
        RefreshRenderer();
    }

    /// <summary>
    /// Full sprite change: resize, then reposition, then material, then mesh. Scale must be set
    /// before UpdateLocalPos, because the pivot offset reads localScale.
    /// </summary>
    public void SetSprite(Sprite _sprite)
    {
        sprite = _sprite;
        SetNativeScale();
        UpdateLocalPos();
        // A pooled or missing material needs RefreshRenderer to pick a key. A private material
        // only needs its texture rewritten.
        if (isShareMaterial || genMaterial == null)
        {
            RefreshRenderer();
        }
        else
        {
            RefreshTextureProperty(genMaterial);
        }

        RefreshMesh();
    }

    /// <summary>
    /// Lighter change. The first assignment falls back to SetSprite. After that, a different sprite
    /// only swaps the material or texture, and scale, position and mesh stay as they are. Passing
    /// the same sprite does nothing.
    /// </summary>
    public void SmartSetSprite(Sprite _sprite)
    {
        if (sprite == null || genMaterial == null)
        {
            SetSprite(_sprite);
        }
        else if (sprite != _sprite)
        {
            sprite = _sprite;
            if (isShareMaterial)
            {
                RefreshRenderer();
            }
            else
            {
                RefreshTextureProperty(genMaterial);
            }
        }
    }

    public void SetNativeScale()
    {
        // Sprite rect in pixels divided by pixels per unit. A 64x32 rect at 32 PPU gives (2, 1,
        // 1). Needs a non-null sprite.
        this.transform.localScale = new Vector3(sprite.textureRect.size.x / sprite.pixelsPerUnit, sprite.textureRect.size.y / sprite.pixelsPerUnit, 1f);
    }

    public void SetLocalPos(Vector3 _pos)
    {
        pos = _pos;
        UpdateLocalPos();
    }

    public void UpdateLocalPos()
    {
        // Pivot as a 0..1 fraction of the rect, or the centre when there is no sprite. A pivot y
        // of 16 on a 32-pixel-high rect gives 0.5.
        Vector2 pivot = sprite == null ? new Vector2(0.5f, 0.5f) : sprite.pivot / sprite.textureRect.size;
        Vector3 scale = this.transform.localScale;
        if (isSkewOff)
        {
            this.transform.localRotation = Quaternion.Euler(rotation, 0f, 0f);
            // Uses transform.up after the rotation is applied, so the offset follows the tilted
            // axis. With pivot.y 0.5 and scale.y 2, the object moves 1 unit down that axis.
            Vector3 p = pos - this.transform.up * pivot.y * scale.y;
            this.transform.localPosition = p;
        }
        else
        {
            // With skew, the offset runs along world up, and SkewHelper applies both rotation and
            // position.
            Vector3 p = pos - Vector3.up * pivot.y * scale.y;
            this.SkewHelper.rotation = rotation;
            this.SkewHelper.SetLocalPos(p);
        }
    }

    public void RefreshRenderer()
    {
        if (renderer == null)
        {
            renderer = this.GetComponent<Renderer>();
            if (renderer == null)
            {
                renderer = this.gameObject.AddComponent<MeshRenderer>();
            }
        }

        renderer.sortingLayerName = sortingLayerName;
        renderer.sortingOrder = sortingOrder;
       
        // Rendering layer mask 2 matches the filter in OutlinePass, so only outlined objects are
        // drawn into the outline mask.
        if (isOutline)
        {
            renderer.renderingLayerMask = 2u;
        }
        else
        {
            renderer.renderingLayerMask = 1u;
        }
       
        // Custom materials are edited in place through sharedMaterials, so the change reaches
        // every renderer that uses those materials.
        if (IsCustomMaterial)
        {
            if (genMaterial != null)
            {
                PutbackMaterial();
            }

            foreach (var material in renderer.sharedMaterials)
            {
                RefreshMaterialProperty(material);
            }
        }
        else if (IsGenMaterial && renderer != null)
        {
            if (isShareMaterial)
            {
                //Start获取材质
                if (genMaterial == null)
                {
                    // First take. TakeSharedMaterial has already applied properties to a newly
                    // created material, so the method returns here.
                    TakeSharedMaterial(GetNewKey());
                    renderer.sharedMaterial = genMaterial;
                    return;
                }

                //Sprite 有更改都要回收材质
                string newKey = GetNewKey();
                // With an unchanged key, nothing is reapplied to the pooled material.
                if (m_currentKey != newKey)
                {
                    PutbackMaterial();
                    TakeSharedMaterial(newKey);
                    renderer.sharedMaterial = genMaterial;
                }
            }
            else //非共享材质，没有回收也没有创建，正常情况下只有非共享自定义材质会进来，所以在这里兼容非共享自定义材质，在此创建材质
            {
                // The private material is created once, then refreshed on every call.
                if (genMaterial == null)
                {
                    Shader shader = Shader.Find("Fake3d/Sh_Fake3d_Default");
                    genMaterial = new Material(shader);
                    renderer.sharedMaterial = genMaterial;
                }
               

                RefreshMaterialProperty(genMaterial);
            }
        }
    }

    void RefreshMaterialProperty(Material _material)
    {
        // Texture first, then scalars, then the transparency, emission, curve and wave groups.
        // Each group writes every property it owns in both branches.
        RefreshTextureProperty(_material);
        _material.SetColor("_BaseColor", color);
        _material.SetInt("_LightingOff", (lightingOff ? 1 : 0));
        
        if (receiveShadows)
        {
            _material.DisableKeyword("_RECEIVE_SHADOWS_OFF");
            _material.SetFloat("_ReceiveShadows", 1);
        }
        else
        {
            _material.EnableKeyword("_RECEIVE_SHADOWS_OFF");
            _material.SetFloat("_ReceiveShadows", 0);
        }
        _material.SetInt("_SkewOff", (isSkewOff ? 1 : 0));
        // Two-sided turns culling off. Otherwise back faces are culled.
        _material.SetFloat("_Cull", twoSide ? (float)UnityEngine.Rendering.CullMode.Off : (float)UnityEngine.Rendering.CullMode.Back);
        _material.SetInt("_NormalFlip", (normalFlip ? 1 : 0));
        _material.doubleSidedGI = true;
        _material.enableInstancing = true;

        if (ignoreLight != null)
        {
            Vector4 lightPos = ignoreLight.transform.position;
            _material.SetVector("_IgnoreLightPos", lightPos);
        }
        else
        {
            _material.SetVector("_IgnoreLightPos", Vector4.zero);
        }

       
        _material.SetColor("_OutlineColor", outlineColor);

        RefreshTransparentProperty(_material);
        RefreshEmissionProperty(_material);
        RefreshCurveProperty(_material);
        RefreshWaveProperty(_material);
    }

    void RefreshMesh()
    {
        // A custom mesh is never replaced.
        if (isCustomMesh)
        {
            return;
        }

        Mesh mesh = DefaultRenderConfig.Instance.basicMesh;
        // With no Game instance, complex meshes are allowed.
        if (Game.I == null || Game.I.graphicsQuality.withComplexMesh)
        {
            bool curve = IsCurve;
            bool waveByWind = IsWaveByWind;
            if (curve && waveByWind)
            {
                mesh = DefaultRenderConfig.Instance.fullMesh;
            }
            else if (curve)
            {
                mesh = DefaultRenderConfig.Instance.verticalMesh;
            }
            else if (waveByWind)
            {
                mesh = DefaultRenderConfig.Instance.horizontalMesh;
            }
        }

        var meshFilter = GetComponent<MeshFilter>();

        // A MeshFilter is added only when no particle, tilemap or sprite renderer is present. If
        // one of those exists and no filter does, the mesh is not applied.
        if (meshFilter == null &&
            GetComponent<ParticleSystem>() == null &&
            GetComponent<TilemapRenderer>() == null &&
            GetComponent<SpriteRenderer>() == null
           )
        {
            meshFilter = this.gameObject.AddComponent<MeshFilter>();
        }

        if (meshFilter != null)
        {
            meshFilter.sharedMesh = mesh;
        }
    }

    /// <summary>
    /// On a cache miss, builds a material named after the sprite, applies this component's
    /// properties once, and stores it. If the shader is missing, TryGetValue has already left
    /// genMaterial null and nothing is stored.
    /// </summary>
    void TakeSharedMaterial(string _newKey)
    {
        // 这里可能会有个问题，比如复用资源不能用次名字作为材质名字了，所以先也加一个令名称用的变量
        string materialName = "Unknown";
        if (sprite != null)
        {
            materialName = sprite.name;
        }
        
        m_currentKey = _newKey;
        if (false == sharedMaterials.TryGetValue(m_currentKey, out genMaterial))
        {
            Shader shader = Shader.Find("Fake3d/Sh_Fake3d_Default");
            if (shader == null)
            {
                return;
            }

            Material material = new Material(shader);
            material.name = materialName; //给材质打上标签，方便修改
            genMaterial = material;
            RefreshMaterialProperty(genMaterial);
            sharedMaterials.Add(m_currentKey, genMaterial);
        }
    }

    void PutbackMaterial()
    {
        // Only drops this component's reference. The pooled material stays in sharedMaterials.
        genMaterial = null;
    }

    /// <summary>
    /// Static cache keyed by the sprite instance, with an initial capacity of 2048. Entries are
    /// built once and not refreshed.
    /// </summary>
    public static Dictionary<Sprite, SpriteUV> spriteUVCache = new Dictionary<Sprite, SpriteUV>(2048);
    
    /// <summary>
    /// Tiling is the rect size divided by the texture size, and offset is the rect origin divided
    /// by the texture size. A 64x32 rect at (128,0) in a 256x256 texture gives tiling (0.25, 0.125)
    /// and offset (0.5, 0).
    /// </summary>
    public SpriteUV GetOrBuildSpriteUV(Sprite _sprite)
    {
        if (spriteUVCache.TryGetValue(_sprite, out var spriteUV)){
           return spriteUV;
        }
        
        Texture2D texture = _sprite.texture;
        var rect = _sprite.textureRect;
        float textureWidthReciprocal = 1f / texture.width;
        float textureHeightReciprocal = 1f / texture.height;
        spriteUV.tiling.x = rect.width * textureWidthReciprocal;
        spriteUV.tiling.y = rect.height * textureHeightReciprocal;
        spriteUV.offset.x = rect.x * textureWidthReciprocal;
        spriteUV.offset.y = rect.y * textureHeightReciprocal;
        spriteUV.texture = texture;
        spriteUVCache.Add(_sprite, spriteUV);
        return spriteUV;
    }

    public struct SpriteUV
    {
        public Vector2 tiling;
        public Vector2 offset;
        public Texture texture;
    }

    /// <summary>
    /// Last values RefreshTextureProperty wrote, used to skip repeated calls. Switching to another
    /// material forces all three writes.
    /// </summary>
    Material m_lastMaterial;
    Vector2 m_lastTiling;
    Vector2 m_lastOffset;
    Texture m_lastTexture;
    static readonly int BASE_MAP_ID = Shader.PropertyToID("_BaseMap");

    void RefreshTextureProperty(Material _material)
    {
        if (sprite == null)
        {
            return;
        }

        SpriteUV spriteUV = GetOrBuildSpriteUV(sprite);

        if (m_lastTexture != spriteUV.texture || m_lastMaterial != _material)
        {
            m_lastTexture = spriteUV.texture;
            _material.SetTexture(BASE_MAP_ID, spriteUV.texture);
        }

        if (m_lastTiling != spriteUV.tiling || m_lastMaterial != _material)
        {
            m_lastTiling = spriteUV.tiling;
            _material.SetTextureScale(BASE_MAP_ID, spriteUV.tiling);
        }

        if (m_lastOffset != spriteUV.offset || m_lastMaterial != _material)
        {
            m_lastOffset = spriteUV.offset;
            _material.SetTextureOffset(BASE_MAP_ID, spriteUV.offset);
        }


        m_lastMaterial = _material;
    }

    /// <summary>
    /// Both branches clip alpha below 0.01 and use queue 3000. The transparent branch turns depth
    /// writes off and blends by blendMode. The other branch writes depth and uses One/Zero, which
    /// overwrites the destination.
    /// </summary>
    void RefreshTransparentProperty(Material _material)
    {
        if (isTransparent)
        {
            _material.SetOverrideTag("RenderType", "Transparent");
            _material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            
            
            _material.EnableKeyword("_ALPHATEST_ON");
            _material.SetFloat("_AlphaClip", 1);
            _material.SetFloat("_Cutoff", 0.01f);
            
            
            
            _material.renderQueue = 3000;
            _material.SetFloat("_ZWrite", 0);
            _material.SetFloat("_Surface", 1);
            _material.SetShaderPassEnabled("DepthOnly", true);
            _material.SetShaderPassEnabled("SHADOWCASTER", true);
            
            _material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _material.DisableKeyword("_ALPHAMODULATE_ON");
            switch (blendMode)
            {
                case BlendMode.Alpha:
                    // Standard alpha blend: source times alpha plus destination times one minus
                    // alpha.
                    _material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    _material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    break;
                case BlendMode.Premultiply:
                    _material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
                    _material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    _material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    break;
                case BlendMode.Additive:
                    _material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    _material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
                    break;
                case BlendMode.Multiply:
                    // Multiplies the destination by the source color.
                    _material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.DstColor);
                    _material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
                    _material.EnableKeyword("_ALPHAMODULATE_ON");
                    break;
            }
        }
        else
        {
            _material.SetOverrideTag("RenderType", "TransparentCutout");
            _material.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
            
            _material.EnableKeyword("_ALPHATEST_ON");
            _material.SetFloat("_AlphaClip", 1);
            _material.SetFloat("_Cutoff", 0.01f);
            
            _material.renderQueue = 3000;
            
            _material.SetFloat("_ZWrite", 1);
            _material.SetFloat("_Surface", 0);
            _material.SetShaderPassEnabled("DepthOnly", true);
            _material.SetShaderPassEnabled("SHADOWCASTER", true);
            
            _material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _material.DisableKeyword("_ALPHAMODULATE_ON");
            _material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
            _material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
            
        }
    }

    void RefreshEmissionProperty(Material _material)
    {
        if (IsEmissive)
        {
            // Realtime emissive lets global illumination pick up the emission color.
            _material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            _material.SetColor("_EmissionColor", emissionColor);
        }
        else
        {
            _material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            _material.SetColor("_EmissionColor", Color.black);
        }
    }

    void RefreshCurveProperty(Material _material)
    {
        // curveQuad on with onlyCurveShadow on gives _CurveQuadOn 0 and _CurveShadowOn 1.
        _material.SetInt("_CurveQuadOn", (curveQuad && !onlyCurveShadow) ? 1 : 0);
        _material.SetInt("_CurveShadowOn", (curveQuad) ? 1 : 0);
        _material.SetFloat("_CurveQuadStrength", curveQuadStrength);
    }

    void RefreshWaveProperty(Material _material)
    {
        _material.SetInt("_WaveByWindOn", IsWaveByWind ? 1 : 0);
        _material.SetFloat("_WaveQuadHardness", hardness);
    }
}
