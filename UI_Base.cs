using GameModules.UIModule;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen kept on UIManager's view stack: the manager opens and closes it, and updates it only while
/// it is the interactable top of the stack.
/// </summary>
public abstract class UI_Base : MonoBehaviour
{
    [Header("Anim")]
    [SerializeField] protected bool m_customAnim;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_openAnimName;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_closeAnimName;

    public bool IsOpen { get; protected set; }
    public bool IsInteractable { get; protected set; }
    protected UIRequest Request { get; private set; }

    /// <summary>
    /// The request type the view opens with, so that a request alone finds its view.
    /// </summary>
    public abstract Type RequestType { get; }

    public List<string> AnimNames => UIExtend.GetAnimStateNames(GetComponent<Animator>());

    protected Animator m_animator;

    public void OnInit(RuntimeAnimatorController _defaultAniamtorController, string _defaultOpenAnim, string _defaultCloseAnim)
    {
        m_animator = GetComponent<Animator>();
        if (m_animator == null)
        {
            m_animator = gameObject.AddComponent<Animator>();
        }
        if (!m_customAnim)
        {
            m_animator.runtimeAnimatorController = _defaultAniamtorController;
            m_openAnimName = _defaultOpenAnim;
            m_closeAnimName = _defaultCloseAnim;
        }

        OnInitInternal();
    }
    protected abstract void OnInitInternal();

    public void SetInteractable(bool _interactable)
    {
        IsInteractable = _interactable;
    }

    public void OnUpdate()
    {
        if (IsInteractable)
        {
            OnUpdateInternal();
        }
    }

    protected virtual void OnUpdateInternal() { }


    public void OnOpen(UIRequest _request, bool _withAnim)
    {
        Request = _request;
        IsOpen = true;
        // Activated before OnOpenInternal so subclass code runs on an active object.
        gameObject.SetActive(true);
        if (_withAnim && !string.IsNullOrEmpty(m_openAnimName))
        {
            m_animator.PlayAnimation(m_openAnimName, null);
        }

        OnOpenInternal();
    }
    protected virtual void OnOpenInternal() { }

    /// <summary>
    /// _onComplete runs once the view is hidden, after its close animation when there is one.
    /// </summary>
    public void OnClose(bool _withAnim, Action _onComplete)
    {
        // Runs before the request is cleared, so OnCloseInternal can still read the request.
        OnCloseInternal();

        Request = null;
        IsOpen = false;
        IsInteractable = false;

        if (_withAnim && !string.IsNullOrEmpty(m_closeAnimName))
        {
            m_animator.PlayAnimation(m_closeAnimName, () =>
            {
                // A view stacked again during its close animation stays shown.
                if (!IsOpen)
                {
                    gameObject.SetActive(false);
                }
                _onComplete?.Invoke();
            });
        }
        else
        {
            gameObject.SetActive(false);
            _onComplete?.Invoke();
        }
    }
    protected virtual void OnCloseInternal() { }

    /// <summary>
    /// For a close button wired in the prefab (a view such as UI_Staff has no other way out).
    /// </summary>
    public void Close()
    {
        UIManager.Instance.UnstackView(this);
    }
}

public abstract class UI_Base<T> : UI_Base
    where T : UIRequest
{
    public override Type RequestType => typeof(T);

    protected new T Request
    {
        get
        {
            // A view may be stacked without a request (StackView<T>()), so only a mismatch is
            // logged; a missing request reads as null.
            if (base.Request != null && base.Request is not T)
            {
                Debug.LogError("Type is not match");
            }
            return base.Request as T;
        }
    }
}
