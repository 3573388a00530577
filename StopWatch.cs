/*
 * Three timing helpers that log through Debug.Log. Watch times one action with its own Stopwatch.
 * Start, Tick and End share one stopwatch, and CountStart with CountEnd add up repeated runs.
 */
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;

public static class StopWatch
{
    static Stopwatch m_stopwatch = new Stopwatch();
    static Stopwatch m_countStopwatch = new Stopwatch();
    static int m_countTimes;
    static float m_countTimer;

    public static void Watch(Action _action)
    {
        // 创建 Stopwatch 实例
        var stopwatch = new Stopwatch();

        // 开始计时
        stopwatch.Start();

        // 执行要测试的代码
        _action?.Invoke();

        // 停止计时
        stopwatch.Stop();

        // 获取运行时间并输出
        Debug.Log($"运行时间: {stopwatch.ElapsedMilliseconds} 毫秒");
    }
    
    public static void Start()
    {
        m_stopwatch.Start();
        // Only the summed seconds are zeroed; m_countTimes and this stopwatch's elapsed time carry
        // on.
        m_countTimer = 0;
    }
    
    public static void End()
    {
        m_stopwatch.Stop();
    }
    
    public static void CountStart()
    {
        m_countStopwatch.Start();
    }
    
    public static void CountEnd()
    {
        m_countTimes++;
        // Whole milliseconds become seconds, so 1500 ms adds 1.5.
        m_countTimer += m_countStopwatch.ElapsedMilliseconds / 1000f;
        Debug.Log($"累计次数: {m_countTimes} 次,累计时间: {m_countTimer} 秒");
        // Reset makes the next CountStart measure only the new interval rather than adding earlier
        // time again.
        m_countStopwatch.Reset();
    }
    
    public static void Tick(string _label = "")
    {
        Debug.Log($"{_label}运行时间: {m_stopwatch.ElapsedMilliseconds / 1000f} 秒");
        // Restart makes each Tick report the time since the previous Tick.
        m_stopwatch.Restart();
    }
}
