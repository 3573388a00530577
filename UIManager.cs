using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Singleton on the UI prefab. Keeps the view stack, hands out pooled panels and reads UI input
/// through Rewired's first player. Only the top view of the stack is interactable, and only while
/// no reason has switched UI input off.
/// </summary>
public class UIManager : MonoBehaviour
{
    static UIManager m_instance;

    [SerializeField] Camera m_viewCamera;
    [SerializeField] Canvas m_panelCanvas;
    // Refs needed before the asynchronous ones arrive through LoadRefs.
    [SerializeField] Config_UIRefs m_uiRefs;

    [Header("Anim")]
    [SerializeField] RuntimeAnimatorController m_defaultAnimatorController;
    [SerializeField] string m_defaultOpenAnim;
    [SerializeField] string m_defaultCloseAnim;

    public static UIManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                Debug.LogError("请先初始化UIManager");
            }
            return m_instance;
        }
    }

    public static bool IsInited => m_instance != null;

    public Camera ViewCamera => m_viewCamera;

    public Canvas PanelCanvas => m_panelCanvas;

    /// <summary>
    /// The top view of the stack while it takes input, else null.
    /// </summary>
    public UI_Base StackTopInteractableUI
    {
        get
        {
            if (m_stack.Count > 0 && m_stack[m_stack.Count - 1].IsInteractable)
            {
                return m_stack[m_stack.Count - 1];
            }
            return null;
        }
    }

    private void Awake()
    {
        m_instance = this;
        if (m_uiRefs != null)
        {
            LoadRefs(m_uiRefs);
        }
    }

    private void Update()
    {
        if (m_stack.Count > 0)
        {
            m_stack[m_stack.Count - 1].OnUpdate();
        }

        // Copied because a panel update may close panels.
        foreach (var panel in new List<Panel_Base>(m_panelUpdateTimes.Keys))
        {
            if (m_panelUpdateTimes.ContainsKey(panel) && Time.time - m_panelUpdateTimes[panel] >= panel.MinUpdateInterval)
            {
                m_panelUpdateTimes[panel] = Time.time;
                panel.OnUpdate();
            }
        }
    }

    /// <summary>
    /// Each prefab is keyed by its view, panel or overlay type; a later list replaces an earlier
    /// prefab of the same type.
    /// </summary>
    public void LoadRefs(Config_UIRefs _refs)
    {
        foreach (var prefab in _refs.uiRefs)
        {
            UI_Base view = prefab.GetComponent<UI_Base>();
            m_prefabs[view.GetType()] = prefab;
            m_viewTypes[view.RequestType] = view.GetType();
        }
        foreach (var prefab in _refs.panelRefs)
        {
            m_prefabs[prefab.GetComponent<Panel_Base>().GetType()] = prefab;
        }
        foreach (var prefab in _refs.overlayRefs)
        {
            m_prefabs[prefab.GetComponent<Overlay_Base>().GetType()] = prefab;
        }
    }

    #region 视图

    /// <summary>
    /// Made from its prefab on first use and kept, hidden, until stacked.
    /// </summary>
    public T GetView<T>() where T : UI_Base
    {
        return GetView(typeof(T)) as T;
    }

    private UI_Base GetView(Type _viewType)
    {
        if (!m_views.TryGetValue(_viewType, out UI_Base view))
        {
            view = Instantiate(m_prefabs[_viewType], transform).GetComponent<UI_Base>();
            view.OnInit(m_defaultAnimatorController, m_defaultOpenAnim, m_defaultCloseAnim);
            view.gameObject.SetActive(false);
            m_views.Add(_viewType, view);
        }
        return view;
    }

    public void StackView<T>(UIRequest _request = null, bool _withAnim = false) where T : UI_Base
    {
        StackViewInternal(GetView<T>(), _request, _withAnim);
    }

    /// <summary>
    /// Stacks the view that opens with this request type.
    /// </summary>
    public void StackView<TRequest>(TRequest _request, bool _withAnim = false) where TRequest : UIRequest
    {
        StackViewInternal(GetView(m_viewTypes[typeof(TRequest)]), _request, _withAnim);
    }

    /// <summary>
    /// Does nothing when the view is not stacked.
    /// </summary>
    public void UnstackView<T>(bool _withAnim = false, Action _onComplete = null) where T : UI_Base
    {
        if (m_views.TryGetValue(typeof(T), out UI_Base view))
        {
            UnstackViewInternal(view, _withAnim, _onComplete);
        }
    }

    public void UnstackView<T>(T _view, bool _withAnim = false, Action _onComplete = null) where T : UI_Base
    {
        UnstackViewInternal(_view, _withAnim, _onComplete);
    }

    public bool IsStackView<T>() where T : UI_Base
    {
        return m_views.TryGetValue(typeof(T), out UI_Base view) && m_stack.Contains(view);
    }

    private void StackViewInternal(UI_Base _view, UIRequest _request, bool _withAnim)
    {
        // A view already on the stack is closed, with the views above it, and stacked again on top
        // with the new request.
        if (m_stack.Contains(_view))
        {
            UnstackViewInternal(_view, false, null);
        }

        m_stack.Add(_view);
        _view.transform.SetAsLastSibling();
        RefreshInteractable();
        _view.OnOpen(_request, _withAnim);
    }

    /// <summary>
    /// The view leaves the stack with every view stacked above it; they close top first, after all
    /// have left the stack, so their close callbacks can stack other views.
    /// </summary>
    private void UnstackViewInternal(UI_Base _view, bool _withAnim, Action _onComplete)
    {
        int index = m_stack.IndexOf(_view);
        if (index < 0)
        {
            return;
        }

        List<UI_Base> closeViews = m_stack.GetRange(index, m_stack.Count - index);
        m_stack.RemoveRange(index, closeViews.Count);
        RefreshInteractable();

        for (int i = closeViews.Count - 1; i >= 0; i--)
        {
            closeViews[i].OnClose(_withAnim, i == 0 ? _onComplete : null);
        }
    }

    #endregion

    #region 面板

    /// <summary>
    /// The panel is opened with the request in the pool's enable step, before the caller's own
    /// enable callbacks run, and closed in its disable step.
    /// </summary>
    public ObjectState<T> OpenPanel<T>(UIRequest _request, bool _withAnim = false) where T : Panel_Base
    {
        if (!ObjectPoolManager.Instance.ContainsGroup<T>())
        {
            ObjectPoolManager.Instance.CreateGroup(_prefab =>
            {
                T panel = Instantiate(_prefab).GetComponent<T>();
                panel.OnInit(m_defaultAnimatorController, m_defaultOpenAnim, m_defaultCloseAnim);
                return panel;
            });
        }

        return ObjectPoolManager.Instance.Get<T>(m_prefabs[typeof(T)], _withAnim)
            .OnEnable(_panel =>
            {
                _panel.transform.SetParent(m_panelCanvas.transform, false);
                _panel.OnOpen(_request);
                _panel.SetInteractable(true);
                m_panelUpdateTimes[_panel] = Time.time;
            })
            .OnDisable(_panel =>
            {
                m_panelUpdateTimes.Remove(_panel);
                _panel.OnClose();
            });
    }

    public void ClosePanel<T>(T _panel, bool _withAnim = false) where T : Panel_Base
    {
        ObjectPoolManager.Instance.Release<T>(_panel, _withAnim);
    }

    #endregion

    #region 输入

    /// <summary>
    /// A reason turns UI input off until the same reason turns it on again; input is on while no
    /// reason is left.
    /// </summary>
    public void SetUIInteractable(bool _interactable, string _reason)
    {
        if (_interactable)
        {
            m_disableReasons.Remove(_reason);
        }
        else
        {
            m_disableReasons.Add(_reason);
        }

        GetComponent<CanvasGroup>().blocksRaycasts = m_disableReasons.Count == 0;
        RefreshInteractable();
    }

    private void RefreshInteractable()
    {
        for (int i = 0; i < m_stack.Count; i++)
        {
            m_stack[i].SetInteractable(i == m_stack.Count - 1 && m_disableReasons.Count == 0);
        }
    }

    /// <summary>
    /// A press is handed to the first caller of its frame only, so a view that closes on it does
    /// not let the one below reopen it in the same frame.
    /// </summary>
    public bool IsButtonDown(string _actionName)
    {
        if (m_usedButtonFrames.TryGetValue(_actionName, out int frame) && frame == Time.frameCount)
        {
            return false;
        }
        if (!ReInput.players.GetPlayer(0).GetButtonDown(_actionName))
        {
            return false;
        }
        m_usedButtonFrames[_actionName] = Time.frameCount;
        return true;
    }

    public Vector2 GetAxis2D(string _xActionName, string _yActionName)
    {
        return ReInput.players.GetPlayer(0).GetAxis2D(_xActionName, _yActionName);
    }

    #endregion

    #region 属性和变量

    Dictionary<Type, GameObject> m_prefabs = new Dictionary<Type, GameObject>();
    Dictionary<string, int> m_usedButtonFrames = new Dictionary<string, int>();
    // Request type to the view type that opens with it.
    Dictionary<Type, Type> m_viewTypes = new Dictionary<Type, Type>();
    Dictionary<Type, UI_Base> m_views = new Dictionary<Type, UI_Base>();
    List<UI_Base> m_stack = new List<UI_Base>();
    // Open panels with the time of their last update.
    Dictionary<Panel_Base, float> m_panelUpdateTimes = new Dictionary<Panel_Base, float>();
    HashSet<string> m_disableReasons = new HashSet<string>();

    #endregion
}
