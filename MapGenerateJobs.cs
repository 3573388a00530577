/*
 * Burst-compiled parallel jobs that each process one map column x = xIndex, with Execute's index
 * as y and result sized to that column. The map is a flat array, so cell (x, y) sits at x *
 * mapSize.y + y; on a 4×5 map, (2, 3) is 13. Both jobs read only mapDatas, write only result, and
 * copy border cells unchanged. MixParallelJob may replace a cell with a value that is common among
 * its neighbours, and BlurParallelJob averages a cell with its neighbours.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

[BurstCompile]
public struct MixParallelJob : IJobParallelFor
{
    [ReadOnly]
    public NativeArray<float> randomValues;
    [ReadOnly]
    public NativeArray<Vector2Int> offsets;
    [ReadOnly]
    public NativeArray<MapGenerateRule> mixRules;
    [ReadOnly]
    public int xIndex;
    [ReadOnly]
    public Vector2Int mapSize;
    [ReadOnly]
    public NativeArray<MapPointData> mapDatas;
    public NativeArray<MapPointData> result;

    public void Execute(int index)
    {
        // y comes from the job index, while x is fixed for the whole schedule.
        var center = new Vector2Int(xIndex, index);
        var current = center.x * mapSize.y + center.y;
        result[index] = mapDatas[current];
        if (center.x <= 0 || center.x >= mapSize.x - 1 ||
            center.y <= 0 || center.y >= mapSize.y - 1)
        {
            return;
        }

        //inverse data
        NativeArray<MapPointData> results = new NativeArray<MapPointData>(8, Allocator.Temp);
        NativeArray<byte> counts = new NativeArray<byte>(8, Allocator.Temp);

        int length = 0;
        // This start index rotates the neighbour scan order. A random value of 0.12345 gives 1234
        // % 10 = 4, so scanning begins at offsets[4 % offsets.Length].
        int randomIndex = (int)(randomValues[index] * 10000) % 10;
        for (int i = 0; i < offsets.Length; i++)
        {
            int inverseIndex = (i + randomIndex) % offsets.Length;
            var pos = center + offsets[inverseIndex];
            if (pos.x >= 0 && pos.x < mapSize.x)
            {
                if (pos.y >= 0 && pos.y < mapSize.y)
                {
                    var data = mapDatas[pos.x * mapSize.y + pos.y];
                    int resultIndex;
                    // Each neighbour joins the first stored group it is Near to, or else starts a
                    // new group. counts holds how many neighbours fell into each group.
                    for (resultIndex = 0; resultIndex < length; resultIndex++)
                    {
                        if (results[resultIndex].Near(data))
                        {
                            break;
                        }
                    }
                    if (resultIndex == length)
                    {
                        results[length++] = data;
                    }
                    counts[resultIndex]++;
                }
            }
        }

        //生成随机数
        int resultRandomIndex = (int)(randomValues[index] * 100000) % 10;
        // Groups are tried starting from another digit of the same random value: 0.12345 gives
        // 12345 % 10 = 5, then 5 % length.
        for (int i = 0; i < length; i++)
        {
            int resultIndex = (i + resultRandomIndex) % length;
            float randomValue = randomValues[index];
            // The same random value is compared against every rule, so the first group and rule
            // that meet both count and prob win. If none match, the copied centre value stays.
            foreach (var rule in mixRules)
            {
                //判断出现次数
                if (counts[resultIndex] >= rule.count)
                {
                    //随机判断一下是否替換
                    if (randomValue < rule.prob)
                    {
                        result[index] = results[resultIndex];
                        return;
                    }
                }
            }
        }
    }
}

[BurstCompile]
public struct BlurParallelJob : IJobParallelFor
{
    [ReadOnly]
    public NativeArray<Vector2Int> offsets;
    [ReadOnly]
    public int xIndex;
    [ReadOnly]
    public Vector2Int mapSize;
    [ReadOnly]
    public NativeArray<MapPointData> mapDatas;
    public NativeArray<MapPointData> result;

    public void Execute(int index)
    {
        var center = new Vector2Int(xIndex, index);
        var current = center.x * mapSize.y + center.y;

        var centerData = mapDatas[current];
        result[index] = centerData;
        if (center.x <= 0 || center.x >= mapSize.x - 1 ||
            center.y <= 0 || center.y >= mapSize.y - 1)
        {
            return;
        }

        // total starts at 1 because the centre cell is part of the average.
        int total = 1;

        int temperature = centerData.temperature;
        int fertility = centerData.fertility;
        int altitude = centerData.altitude;
        for (int i = 0; i < offsets.Length; i++)
        {
            var pos = center + offsets[i];
            if (pos.x >= 0 && pos.x < mapSize.x)
            {
                if (pos.y >= 0 && pos.y < mapSize.y)
                {
                    var data = mapDatas[pos.x * mapSize.y + pos.y];
                    temperature += data.temperature;
                    fertility += data.fertility;
                    altitude += data.altitude;
                    total++;
                }
            }
        }

        // Integer division truncates: a centre of 10 with neighbours 20 and 31 gives 61 / 3 = 20.
        result[index] = new MapPointData
        {
            temperature = (byte)(temperature / total),
            fertility = (byte)(fertility / total),
            altitude = (byte)(altitude / total),
        };
    }
}
