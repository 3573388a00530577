/*
 * URP renderer feature that outlines objects whose renderers carry rendering layer mask 2 and
 * whose shaders have an Outline pass. The feature creates three post-process materials in OnEnable
 * and destroys them in OnDisable, and shares them with the single OutlinePass built in Create. For
 * each camera, AddRenderPasses copies the inspector settings and the color target into the pass
 * and enqueues it. The pass draws the objects into a texture and copies it to a reduced-resolution
 * buffer. It then dilates and blurs that buffer with horizontal-then-vertical blits and composites
 * through the outline material back onto the camera target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;


public class OutlineFeature : ScriptableRendererFeature
{

    [System.Serializable]
    public class OutlineFeatureSettings
    {
        /// <summary>
        /// Read only in Create when the pass is built.
        /// </summary>
        public RenderPassEvent Event = RenderPassEvent.BeforeRenderingPostProcessing;
        /// <summary>
        /// Outline width in camera pixels. Execute multiplies it by PlayerControl's ratio when that
        /// instance exists.
        /// </summary>
        public float width = 1;
        /// <summary>
        /// Fraction of the width that is blurred. The rest is dilated.
        /// </summary>
        [Range(0, 1)]
        public float softness = 0.5f;
        /// <summary>
        /// Resolution scale of the blur buffers. At 0.5, a 1920x1080 camera gives 960x540.
        /// </summary>
        [Range(0.25f, 1f)]
        public float quality = 0.5f;
    }
    
    /// <summary>
    /// One holder object shared by reference with the pass, so materials rebuilt in OnEnable reach
    /// it.
    /// </summary>
    private readonly OutlinePass.OutlineMaterials m_outlineMaterials = new OutlinePass.OutlineMaterials();

    private OutlinePass m_outlinePass;

    public OutlineFeatureSettings settings = new OutlineFeatureSettings();
    /// <inheritdoc/>
    public override void Create()
    {
        m_outlinePass = new OutlinePass(m_outlineMaterials, this.name);
        m_outlinePass.renderPassEvent = settings.Event;
    }

    public void OnEnable()
    {
        CreateMaterials(m_outlineMaterials);
    }

    public void OnDisable()
    {
        DestroyMaterials(m_outlineMaterials);
    }
    // Here you can inject one or multiple render passes in the renderer.
    // This method is called when setting up the renderer once per-camera.
    public override void AddRenderPasses(ScriptableRenderer _renderer, ref RenderingData _renderingData)
    {
        // Rebuilt for each camera. drawOnTop is left false.
        m_outlinePass.settings = new OutlinePass.OutlineSettings()
        {
            width = settings.width,
            softness = settings.softness,
            quality = settings.quality
        };
        m_outlinePass.cameraColorTarget = _renderer.cameraColorTarget;
        _renderer.EnqueuePass(m_outlinePass);
    }

    private void CreateMaterials(OutlinePass.OutlineMaterials _materials)
    {
        _materials.BlurMaterial = new Material(Shader.Find("Fake3d/PostProcess/Outline_SeparableBlur"));
        // HideAndDontSave materials are neither saved nor unloaded automatically, so
        // DestroyMaterials must free them.
        _materials.BlurMaterial.hideFlags = HideFlags.HideAndDontSave;
        _materials.DilateMaterial = new Material( Shader.Find("Fake3d/PostProcess/Outline_Dilate"));
        _materials.DilateMaterial.hideFlags = HideFlags.HideAndDontSave;
        _materials.OutlineMaterial = new Material(Shader.Find("Fake3d/PostProcess/Outline"));
        _materials.OutlineMaterial.hideFlags = HideFlags.HideAndDontSave;
    }

    private void DestroyMaterials(OutlinePass.OutlineMaterials _materials)
    {
        DestroyImmediate(_materials.BlurMaterial);
        DestroyImmediate(_materials.DilateMaterial);
        DestroyImmediate(_materials.OutlineMaterial);
    }

    private class OutlinePass : ScriptableRenderPass
    {
        public class OutlineMaterials
        {
            public Material BlurMaterial { get; set; }
            public Material DilateMaterial { get; set; }
            public Material OutlineMaterial { get; set; }
        }

        public struct OutlineSettings
        {
            public float width;
            public float softness;
            public bool drawOnTop;
            public float quality;
        }

        private string m_profilerTag;
        private ProfilingSampler m_profilingSampler;

        private List<ShaderTagId> m_shaderTagIdList;
        private OutlineMaterials m_materials;

        private FilteringSettings m_filteringSettings;
        private RenderTargetHandle m_objectsID;
        private RenderTargetHandle m_blurredID;
        private RenderTargetHandle m_screenCopyID;
        private RenderTargetHandle m_tempID;

        public OutlineSettings settings;
        //  the camera color target for this pass.
        public RenderTargetIdentifier cameraColorTarget;

        public OutlinePass(OutlineMaterials _materials, string _profilerTag)
        {
            m_profilerTag = _profilerTag;
            m_profilingSampler = new ProfilingSampler(_profilerTag);
            
            m_materials = _materials;
            // All queues and all layers (-1), limited to rendering layer mask 2u.
            m_filteringSettings = new FilteringSettings(RenderQueueRange.all, -1, 2u);
            m_shaderTagIdList = new List<ShaderTagId>()
            {
                new ShaderTagId("Outline")
            };
        }

        /// <summary>
        /// Draws into _ObjectsTex. When the depth target is CameraTarget, the color target
        /// identifier is passed as the depth attachment instead.
        /// </summary>
        public override void OnCameraSetup(CommandBuffer cmd, ref RenderingData renderingData)
        {
            base.OnCameraSetup(cmd, ref renderingData);
            if (renderingData.cameraData.renderer.cameraDepthTarget == BuiltinRenderTextureType.CameraTarget)
            {
                ConfigureTarget(m_objectsID.id, renderingData.cameraData.renderer.cameraColorTarget);
            }
            else
            {
                ConfigureTarget(m_objectsID.id, renderingData.cameraData.renderer.cameraDepthTarget);
            }
        }

        public override void Configure(CommandBuffer _cmd, RenderTextureDescriptor _cameraTextureDescriptor)
        {
            m_objectsID.Init("_ObjectsTex");
            m_blurredID.Init("_BlurredTex");
            m_screenCopyID.Init("_ScreenCopyTex");
            m_tempID.Init("_Temp");

            var descriptor = _cameraTextureDescriptor;
            // The objects texture needs no depth of its own.
            descriptor.depthBufferBits = 0;
            _cmd.GetTemporaryRT(m_objectsID.id, descriptor);

            // Blur targets are scaled by quality, and bilinear filtering smooths the upsample at
            // composite time.
            descriptor.width = (int)(descriptor.width * settings.quality);
            descriptor.height = (int)(descriptor.height * settings.quality);
            _cmd.GetTemporaryRT(m_blurredID.id, descriptor, FilterMode.Bilinear);
            _cmd.GetTemporaryRT(m_tempID.id, descriptor, FilterMode.Bilinear);

            _cmd.GetTemporaryRT(m_screenCopyID.id, _cameraTextureDescriptor);
            // Clears to transparent, so pixels with no outlined object stay zero.
            ConfigureClear(ClearFlag.Color, Color.clear);
        }

        public override void Execute(ScriptableRenderContext _context, ref RenderingData _renderingData)
        {
            var outlineColor = Color.white;
            
            var renderRndererSetting = CreateDrawingSettings(m_shaderTagIdList, ref _renderingData, SortingCriteria.CommonOpaque);
            CommandBuffer cmd = CommandBufferPool.Get(m_profilerTag);
            cmd.SetGlobalColor("_OutlineColor", outlineColor);
            cmd.Clear();

            using (new ProfilingScope(cmd, m_profilingSampler))
            {
                var descriptor = _renderingData.cameraData.cameraTargetDescriptor;
                // With width 4 and softness 0.5, the blur gets 2 pixels and the dilation 2 pixels.
                float width = settings.width * (PlayerControl.I != null ? PlayerControl.I.OutlineWidthRatio : 1);
                float outlineSoftness = settings.softness * width;
                float dilateRadius = width - outlineSoftness;

                _context.DrawRenderers(_renderingData.cullResults, ref renderRndererSetting, ref m_filteringSettings);
                _context.SetupCameraProperties(_renderingData.cameraData.camera);
                // Copies the drawn objects into the reduced blur buffer.
                Blit(cmd, colorAttachment, m_blurredID.id);

                if (dilateRadius > 0)
                {
                    // Offsets are in UV units: the radius divided by the full camera width.
                    cmd.SetGlobalVector("_OutlineOffsets", new Vector4(dilateRadius / descriptor.width, 0, 0, 0));
                    // Ping-pongs through _Temp, so each pair of passes leaves its result in
                    // _BlurredTex.
                    Blit(cmd, m_blurredID.id, m_tempID.id, m_materials.DilateMaterial);

                    cmd.SetGlobalVector("_OutlineOffsets", new Vector4(0, dilateRadius / descriptor.height, 0, 0));
                    Blit(cmd, m_tempID.id, m_blurredID.id, m_materials.DilateMaterial);
                }

                if (outlineSoftness > 0)
                {
                    cmd.SetGlobalVector("_OutlineOffsets", new Vector4(outlineSoftness / descriptor.width, 0, 0, 0));
                    Blit(cmd, m_blurredID.id, m_tempID.id, m_materials.BlurMaterial);

                    cmd.SetGlobalVector("_OutlineOffsets", new Vector4(0, outlineSoftness / descriptor.height, 0, 0));
                    Blit(cmd, m_tempID.id, m_blurredID.id, m_materials.BlurMaterial);
                }

                // Temporary textures are bound as global properties by name, so the outline
                // material can read them while copying the screen.
                Blit(cmd, cameraColorTarget, m_screenCopyID.id, m_materials.OutlineMaterial);
                // Copies the composited result back to the camera target.
                Blit(cmd, m_screenCopyID.id, cameraColorTarget);
            }

            _context.ExecuteCommandBuffer(cmd);
            CommandBufferPool.Release(cmd);
        }

        // Cleanup any allocated resources that were created during the execution of this render pass.
        public override void FrameCleanup(CommandBuffer cmd)
        {
            // Releases all four temporary textures taken in Configure.
            cmd.ReleaseTemporaryRT(m_objectsID.id);
            cmd.ReleaseTemporaryRT(m_blurredID.id);
            cmd.ReleaseTemporaryRT(m_tempID.id);
            cmd.ReleaseTemporaryRT(m_screenCopyID.id);
        }
    }
}
