/*
 * Test harness for MultiLandPath. Awake builds a width by height land mask from Perlin noise and
 * passes it to a MultiLandPath whose layer callback reads the mask, giving Ground for true and
 * Water for false. Update drives the path every frame. RandomLayer and ChangeLayer edit the mask
 * and report each edited cell through CacheLandPoint so the path sees the change. Gizmos draw the
 * mask, optionally the land groups, and a 4 by 4 guide grid.
 */
using System;
using ProtoBuf;
using UnityEngine;

public class TestMultiLand : MonoBehaviour
{
    private MultiLandPath MultiLandPath;
    private bool[,] lands;
    public int width = 64;
    public int height = 64;
    public float noiseScale = 0.1f;
    public float threshold = 0.5f;
    public Vector2Int randomCenter;
    public int randomRange;
    public int randomCount;
    public Vector2Int changeCenter;
    public Vector2Int changeRange;

    public bool IsShowGround;

    private void Awake()
    {
        // The mask is indexed [x, y], the same order the layer callback uses to read it.
        lands = new bool[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Sample points are cell coordinates times noiseScale, so cell (10, 20) at 0.1
                // samples (1, 2); values above threshold become land.
                float value = Mathf.PerlinNoise(x * noiseScale, y * noiseScale);

                lands[x, y] = value > threshold;
            }
        }
        InitMultiLandPath();

        
    }

    private void InitMultiLandPath()
    {
        var progress = new Progress<float>(p =>
        {
            Debug.Log($"初始化中... {(int)(p * 100f)}%");
        });

        // The second callback returns false for every call.
        MultiLandPath = new MultiLandPath(new Vector2Int(width, height), _pos => 
        { 
            return lands[_pos.x, _pos.y] ? TilemapLayer.Ground : TilemapLayer.Water; 
        }, (_pos, _grapg) =>{
            return false;
        });

        MultiLandPath.InitLands();

        Debug.Log($"初始化完成");
    }

    private void Update()
    {
        MultiLandPath.TestUpdate();


    }

    public void RandomLayer()
    {
        for (int i = 0; i < randomCount; i++)
        {
            // Random.Range with ints excludes its maximum, hence the +1: centre x 10 and range 2
            // pick from 8 to 12 inclusive.
            var posX = UnityEngine.Random.Range(randomCenter.x - randomRange, randomCenter.x + randomRange + 1);
            var posY = UnityEngine.Random.Range(randomCenter.y - randomRange, randomCenter.y + randomRange + 1);
            // Picks outside the map are skipped, so fewer than randomCount cells may change.
            if(posX >= 0 && posX < width && posY >= 0 && posY < height)
            {
                // Each hit toggles the cell, so a cell picked twice ends in its old state.
                var value = !lands[posX,posY];
                lands[posX, posY] = value;
                MultiLandPath.CacheLandPoint(new Vector2Int(posX, posY));
            }
        }
    }

    public void ChangeLayer()
    {
        // Turns the changeRange rectangle whose lower-left corner is changeCenter into land.
        for (int i = 0; i < changeRange.x; i++)
        {
            for (int j = 0; j < changeRange.y; j++)
            {
                var pos = changeCenter + new Vector2Int(i, j);
                lands[pos.x, pos.y] = true;
                MultiLandPath.CacheLandPoint(pos);
            }
        }
    }


    private void OnDrawGizmos()
    {
        if(MultiLandPath == null)
        {
            return; 
        }

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (lands[x, y])
                {
                    Gizmos.color = new Color(0, 1, 0, 0.5f);
                }
                else
                {
                    Gizmos.color = new Color(0, 0, 1, 0.5f);
                }
                Gizmos.DrawCube(new Vector3(x, 0, y), Vector3.one);
            }
        }

        if (IsShowGround)
        {
            foreach(var group in MultiLandPath.LandGroups)
            {
                // Each group's colour is chosen at random once and stored on the group, so it
                // stays the same across repaints.
                if(!group.isSetColor)
                {
                    group.isSetColor = true;
                    group.color = new Color(
                        UnityEngine.Random.value,
                        UnityEngine.Random.value,
                        UnityEngine.Random.value);
                }
                Gizmos.color = group.color;

                foreach (var gridKV in group.grids)
                {
                    foreach(var point in gridKV.Value.points)
                    {
                        Gizmos.DrawSphere(new Vector3(point.x, 0, point.y), 0.5f);
                    }
                }
            }
        }

        // Four by four cells of 16 units span 64, the default map size; the -0.5 start puts the
        // lines on the edges of the unit cubes centred on integer cells.
        int numberOfVertical = 4;
        int numberOfHorizontal = 4;
        float cellWidth = 16;

        Vector3 startPoint = new Vector3(-0.5f, 0, -0.5f);
        for (int i = 0; i <= numberOfVertical; i++)
        {
            Vector3 start = startPoint + new Vector3(i * cellWidth, 0, 0);
            Vector3 end = startPoint + new Vector3(i * cellWidth, 0, numberOfHorizontal * cellWidth);
            Gizmos.DrawLine(start, end);
        }
        for (int i = 0; i <= numberOfHorizontal; i++)
        {
            Vector3 start = startPoint + new Vector3(0, 0, i * cellWidth);
            Vector3 end = startPoint + new Vector3(numberOfVertical * cellWidth, 0, i * cellWidth);
            Gizmos.DrawLine(start, end);
        }
    }

}
