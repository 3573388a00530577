/*
 * Saves numbered screenshots at a fixed interval into a folder under persistentDataPath.
 * StartCapture resets the counter and starts a coroutine that can capture at once, then waits the
 * interval in real or scaled time and captures again. This repeats until StopCapture or OnDestroy
 * clears _running and stops the coroutine.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// 荒野 3D 延时摄影：按固定间隔截图，文件名 frame_00001.png …（5 位序号，支持 &gt;9999 帧）。
/// 输出目录：persistentDataPath/{@outputFolderName}
/// 工程里可能有多个本脚本实例（上节点 + 子节点）。请只保留一个在 Play  running，否则会叠帧、倍速、文件冲突。
/// </summary>
public class TimelapseCapture : MonoBehaviour
{
    [SerializeField] private float intervalSeconds = 10f;
    [SerializeField] private bool captureFirstFrameImmediately = true;
    [Tooltip("与 Time.timeScale 无关，固定真实秒数间隔")]
    [SerializeField] private bool useRealtimeInterval = true;
    [SerializeField] private string filePrefix = "frame_";
    [Range(3, 8)]
    [SerializeField] private int digitCount = 5;
    [SerializeField] private string outputFolderName = "TimelapseCapture";
    [SerializeField] private bool captureOnPlay;

    private Coroutine _loop;
    private int _frameIndex;
    private bool _running;

    private void Start()
    {
        if (captureOnPlay)
            StartCapture();
    }

    [ContextMenu("Start Capture")]
    public void StartCapture()
    {
        // Repeated calls while running are ignored, so each instance has only one loop writing
        // files.
        if (_running)
            return;
        _running = true;
        _frameIndex = 0;
        _loop = StartCoroutine(CaptureLoop());
        Debug.Log($"[TimelapseCapture] saving to: {GetOutputDirectory()}");
    }

    [ContextMenu("Stop Capture")]
    public void StopCapture()
    {
        _running = false;
        if (_loop != null)
        {
            StopCoroutine(_loop);
            _loop = null;
        }
    }

    private void OnDestroy()
    {
        StopCapture();
    }

    private string GetOutputDirectory()
    {
        return Path.Combine(Application.persistentDataPath, outputFolderName);
    }

    private IEnumerator CaptureLoop()
    {
        string dir = GetOutputDirectory();
        Directory.CreateDirectory(dir);

        if (captureFirstFrameImmediately)
            yield return CaptureOneFrameTo(dir);

        while (_running)
        {
            if (useRealtimeInterval)
                yield return new WaitForSecondsRealtime(intervalSeconds);
            else
                yield return new WaitForSeconds(intervalSeconds);

            // Checked again after the wait, so a stop during the wait writes no further frame.
            if (!_running)
                yield break;
            yield return CaptureOneFrameTo(dir);
        }
    }

    private IEnumerator CaptureOneFrameTo(string dir)
    {
        // Waiting for the end of the frame takes the screenshot after the frame has rendered.
        yield return new WaitForEndOfFrame();
        
        _frameIndex++;
        // Padding never truncates: frame 42 with five digits becomes frame_00042.png, and frame
        // 123456 keeps all six digits.
        string name = filePrefix + _frameIndex.ToString().PadLeft(digitCount, '0') + ".png";
        string path = Path.Combine(dir, name);
        ScreenCapture.CaptureScreenshot(path);
        // Logs only frames 1 to 3 and every tenth frame after that, so the console does not fill
        // up.
        if (_frameIndex <= 3 || _frameIndex % 10 == 0)
            Debug.Log($"[TimelapseCapture] {path}");
    }
}
