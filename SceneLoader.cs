/*
 * Runs one scene transition at a time behind a full-screen black overlay drawn in OnGUI. LoadScene
 * starts a coroutine that fades to black and runs the fade-off callback. The coroutine then loads
 * the scene or waits on a blocking condition, runs the completion callback, fades back and ends
 * through CancelLoad. IsLoading, currentAlpha, loadText and loadProgress are shared between the
 * coroutine and OnGUI. UI interaction is turned off when a load starts and turned back on by
 * CancelLoad.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    private static SceneLoader m_i;
    /// <summary>
    /// Creates a persistent GameObject carrying this component on first access, so no scene needs
    /// to contain one.
    /// </summary>
    public static SceneLoader I
    {
        get
        {
            if (m_i == null)
            {
                var g = new GameObject("Loading");
                m_i = g.AddComponent<SceneLoader>();
                DontDestroyOnLoad(g);
            }
            return m_i;
        }
    }

    public bool IsLoading { get; set; }
    public Texture2D blackTexture;
    public float currentAlpha = 0f;
    public Coroutine loadSceneCoroutine;
    public string loadText;
    public float loadProgress = 0f;
    public string loadingStr;

    private void Awake()
    {
        blackTexture = new Texture2D(1, 1);
        blackTexture.SetPixel(0, 0, Color.black);
        blackTexture.Apply();
    }

    public void LoadScene(string _sceneName, Action _onFadeOff = null, Action _onComplete = null, Func<bool> customLoadingCondition = null, bool _useFadeOff = true, bool _useFadeIn = true, float _fadeTime = 0.5f, bool isComfirmChange = false)
    {
        // Only one load runs at a time. Further calls are ignored until CancelLoad clears
        // IsLoading, except a confirmed change, which replaces the running load.
        if (IsLoading && isComfirmChange)
            CancelLoad();
        if (IsLoading)
            return;

        // IsLoading is set inside the coroutine, which runs synchronously up to its first yield,
        // so a second call made right after this one already sees the flag set.
        loadSceneCoroutine = StartCoroutine(LoadSceneCoroutine(_sceneName, _onFadeOff, _onComplete, customLoadingCondition, _useFadeOff, _useFadeIn, _fadeTime));
        if (UIManager.IsInited)
            UIManager.Instance.SetUIInteractable(false, "SceneLoading");

        // The localized default text is cached here and shown whenever loadText is null.
        loadingStr = Config_LocalizedText.I.loading.Text.Text;
    }

    // 停止加载（仅退出加载状态，不影响场景生命周期）
    public void CancelLoad()
    {
        if (IsLoading)
        {
            // Cancelling does not undo the fade: currentAlpha keeps its value, and OnGUI keeps
            // drawing the overlay while it is above zero.
            IsLoading = false;
            StopCoroutine(loadSceneCoroutine);
            loadSceneCoroutine = null;

            // 恢复UI交互
            if (UIManager.IsInited)
                UIManager.Instance.SetUIInteractable(true, "SceneLoading");
        }
    }

    IEnumerator LoadSceneCoroutine(string _sceneName, Action _onFadeOff, Action _onComplete, Func<bool> _isBlockFunc, bool _useFadeOff, bool _useFadeIn, float fadeTime)
    {
        // These are reset for each load so that text or progress left by a previous load does not
        // show.
        loadText = null;
        loadProgress = 0f;

        IsLoading = true;

        // 渐变到黑
        if (_useFadeOff)
        {
            yield return StartCoroutine(FadeTo(1f, fadeTime));
        }
        else
        {
            // Without a fade the screen turns black at once, and the yield still allows one frame
            // before the callback runs.
            currentAlpha = 1;
            yield return null;
        }

        _onFadeOff?.Invoke();

        // 加载场景
        if (_sceneName != null)
        {
            var asyncOp = SceneManager.LoadSceneAsync(_sceneName);
            // Holding activation lets the scene finish loading in the background while the
            // caller's condition holds back the switch.
            asyncOp.allowSceneActivation = false;
            while (!asyncOp.isDone)
            {
                // While activation is held, Unity stops progress at 0.9, so reaching 0.9 means the
                // scene is ready. Activation is allowed once the condition is absent or returns
                // false.
                if (asyncOp.progress >= 0.9f)
                {
                    if (_isBlockFunc?.Invoke() != true)
                        asyncOp.allowSceneActivation = true;
                }
                yield return null;
            }
        }
        else
        {
            // With no scene name, the coroutine only waits until the condition returns false, and
            // a null condition ends the wait at once.
            while (_isBlockFunc?.Invoke() == true)
            {
                yield return null;
            }
        }

        _onComplete?.Invoke();

        // Short pause after the completion callback before fading back.
        yield return new WaitForSeconds(0.1f);

        if (_useFadeIn)
        {
            yield return StartCoroutine(FadeTo(0f, fadeTime));
        }
        else
        {
            currentAlpha = 0;
        }

        // The load ends through the same path as an external cancel, which turns UI interaction
        // back on.
        CancelLoad();

        Debug.Log("退出加载");
    }

    // 淡入淡出动画
    IEnumerator FadeTo(float targetAlpha, float duration)
    {
        // Starting from the current alpha lets an interrupted fade continue from where it stopped.
        // A duration of zero or less skips the loop and sets the target directly.
        float startAlpha = currentAlpha;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            currentAlpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / duration));
            yield return null;
        }

        currentAlpha = targetAlpha;
    }

    // 绘制黑色遮罩
    void OnGUI()
    {
        // The overlay is drawn during a load and also while it fades out afterwards.
        if (IsLoading || currentAlpha > 0)
        {
            // 设置黑色遮罩
            GUI.color = new Color(1, 1, 1, currentAlpha);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture);
            GUI.color = Color.white;

            // 如果是加载状态，显示加载文字
            if (IsLoading)
            {
                // 构建加载文本（带动画点）
                string loadingDisText = loadingStr;
                if (loadText != null)
                    loadingDisText = loadText;
                // Cycles through 0, 1 and 2 dots once per real-time second. At 0.7 s, 0.7 × 3 =
                // 2.1 gives two dots.
                int dotsCount = Mathf.FloorToInt(Time.realtimeSinceStartup % 1f * 3);
                loadingDisText += new string('.', dotsCount);
                // A progress of 0.456 is shown as " (45%)".
                if (loadProgress > 0)
                    loadingDisText += $" ({Mathf.FloorToInt(loadProgress * 100)}%)";

                // 文本样式
                var centerStyle = new GUIStyle();
                centerStyle.alignment = TextAnchor.MiddleCenter;
                centerStyle.fontSize = 32;
                // The text alpha follows the overlay, so the text fades together with it.
                centerStyle.normal.textColor = new Color(1f, 1f, 1f, Mathf.Min(1f, currentAlpha));

                // 定义UI元素尺寸和间距
                float loadingTextHeight = 40;    // 加载文字高度
                float progressBarHeight = 15;    // 进度条高度
                float spacing = 15;              // 文字与进度条间距
                // The block is 70 high with a progress bar (40 + 15 + 15) and 40 high without one,
                // and it is centred vertically from this height.
                float totalContentHeight = loadProgress > 0 ? loadingTextHeight + spacing + progressBarHeight : loadingTextHeight;

                // 计算起始Y坐标，确保整体内容垂直居中
                float startY = (Screen.height - totalContentHeight) / 2;

                // 绘制加载文字
                GUI.Label(new Rect(0, startY, Screen.width, loadingTextHeight), loadingDisText, centerStyle);

                // 绘制进度条（在加载状态且进度大于0时显示）
                if (loadProgress > 0)
                {
                    // 进度条尺寸和位置
                    float progressBarWidth = Screen.width * 0.3f;
                    float progressBarX = (Screen.width - progressBarWidth) / 2;
                    float progressBarY = startY + loadingTextHeight + spacing;

                    // 绘制进度条背景
                    GUI.color = new Color(1f, 1f, 1f, currentAlpha * 0.2f);
                    GUI.DrawTexture(new Rect(progressBarX, progressBarY, progressBarWidth, progressBarHeight), Texture2D.whiteTexture);

                    // 绘制进度条填充部分
                    GUI.color = new Color(1f, 1f, 1f, currentAlpha);
                    // The fill width scales the bar, which is 30% of the screen, by loadProgress;
                    // at 0.5 half the bar is filled.
                    GUI.DrawTexture(new Rect(progressBarX, progressBarY, progressBarWidth * loadProgress, progressBarHeight), Texture2D.whiteTexture);
                    GUI.color = Color.white;
                }
            }
        }
    }
}
