/*
 * Runs a lazily produced sequence of Progress values as a Unity coroutine, pulling a variable
 * number of steps each frame and sizing that number from the measured frame rate. A value carries
 * a fraction, a description and an optional reset request that sets the next step count. MapTo
 * rescales a sub-task's fraction into a slice of an outer task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public struct Progress
{
    public float progress;
    public string description;
    public bool isReset;
    public int initalStepCount;

    public Progress(float _progress, string _description = null, bool _isReset = false, int _initalStepCount = 1, string _result = null)
    {
        progress = _progress;
        description = _description;
        isReset = _isReset;
        initalStepCount = _initalStepCount;
    }

    /// <summary>
    /// Lerps the fraction into the given range and prepends the prefix, e.g. 0.5 mapped to 0.2–0.6
    /// gives 0.4; a null prefix concatenates as an empty string.
    /// </summary>
    public Progress MapTo(float _min, float _max, string _prefix = null)
    {
        return new Progress(Mathf.Lerp(_min, _max, progress), _prefix + description, isReset);
    }

    public override string ToString()
    {
        return progress.ToString("P1") + " " + description;
    }

    public static IEnumerator BalancedExecute(IEnumerable<Progress> _progresses, System.Action<Progress, int> _onProgress, Action<Exception> _onException = null, Action _onComplete = null)
    {
        // Target band of 30 to 50 fps: above it the step count grows by 10% rounded up, below it
        // shrinks by the same amount but never under 1, so 10 steps becomes 11 or 9.
        var frameCountRange = new Vector2Int(30, 50);
        var stepCountModifyRatio = 0.1f;
        int stepCount = 1;
        var coroutine = _progresses.GetEnumerator();
        bool isRunning;
        do
        {
            // Start time is read before the yield, so deltaTime spans one frame.
            var startTime = Time.time;
            yield return 0;
            isRunning = true;
            try
            {
                for (int i = 0; i < stepCount; i++)
                {
                    isRunning = coroutine.MoveNext();
                    if (!isRunning)
                        break;
                    // A reset value ends this frame's batch and restores its own initial step
                    // count.
                    if (coroutine.Current.isReset)
                    {
                        stepCount = coroutine.Current.initalStepCount;
                        break;
                    }
                }
                _onProgress?.Invoke(coroutine.Current, stepCount);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                _onException?.Invoke(e);
                yield break;
            }
            var deltaTime = Time.time - startTime;
            var frameRate = 1 / deltaTime;
            if (frameRate < frameCountRange.x)
            {
                stepCount = Mathf.Max(1, stepCount - Mathf.CeilToInt(stepCount * stepCountModifyRatio));
            }
            else if (frameRate > frameCountRange.y)
            {
                stepCount += Mathf.CeilToInt(stepCount * stepCountModifyRatio);
            }
        } while (isRunning);
        
        _onComplete?.Invoke();
    }
}
