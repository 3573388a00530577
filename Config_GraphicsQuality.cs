/*
 * Holds one graphics quality preset: a URP pipeline asset, a sort order, toggles for detail
 * tilemaps, complex meshes, unit view detail and post-processing, and a camera distance ratio.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[CreateAssetMenu(menuName = "Config/GraphicsQuality")]
public class Config_GraphicsQuality : Config_Detail
{
    public int order;
    public UniversalRenderPipelineAsset renderPipelineAsset;
    public bool withDetailTilemap;
    public bool withComplexMesh;
    public bool withUnitViewDetail;
    public bool withPostProcess;
    public float levelCameraDistanceRatio;

}
