using UnityEngine;public class Pathfinding : MonoBehaviour{public ComputeShader pathfindingComputeShader;public Texture2D mapTexture;public Vector2Int start;public Vector2Int target;private ComputeBuffer pathBuffer;void Start(){// 创建计算缓冲区
// One buffer element per map pixel, each element two ints (8 bytes).
pathBuffer = new ComputeBuffer(mapTexture.width * mapTexture.height, sizeof(int) * 2);// 设置计算着色器的输入参数
pathfindingComputeShader.SetTexture(0, "Map", mapTexture);pathfindingComputeShader.SetBuffer(0, "PathBuffer", pathBuffer);pathfindingComputeShader.SetVector("Start", new Vector4(start.x, start.y, 0, 0));pathfindingComputeShader.SetVector("Target", new Vector4(target.x, target.y, 0, 0));// 执行计算着色器
// Group counts round up, so a 100-pixel-wide map gives 13 groups along x.
pathfindingComputeShader.Dispatch(0, (mapTexture.width + 7) / 8, (mapTexture.height + 7) / 8, 1);}void OnDestroy(){// 释放资源
// The GPU buffer is released here, once, when the component is destroyed.
pathBuffer.Release();}void Update(){}}
