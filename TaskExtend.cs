/*
 * Lets a coroutine wait on a Task by yielding Progress(0) until the task completes, then logging
 * any fault.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public static class TaskExtend
{
    public static IEnumerable<Progress> AsCoroutine(this Task task)
    {
        while (!task.IsCompleted)
        {
            yield return new Progress(0);
        }

        if (task.IsFaulted)
        {
            Debug.LogError($"任务执行失败: {task.Exception}");
        }
    }
}
