/*
 * Base for timed overlays: OnInit prepares an Animator and default animations, OnOpen and OnClose
 * store or clear the request, and Unity's per-frame Update counts active time while the overlay is
 * interactable. When that time passes, the overlay stops being interactable and raises onTimeOut
 * once; a non-positive time turns the countdown off. The pool animation hooks play the open and
 * close states and finish only when those animations end. OnInit must run before the pool hooks,
 * because they use the Animator it sets.
 */
using GameModules.UIModule;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Overlay_Base : MonoBehaviour, IPoolObjectHandler, IPoolObjectAnimHandler
{
    [Header("Anim")]
    [SerializeField] protected bool m_customAnim;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_openAnimName;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_closeAnimName;

    [Header("Other")]
    [SerializeField] private int m_order;
    [SerializeField] private float m_activeTime;

    public int Order => m_order; // 顺序

    public bool IsOpen { get; protected set; }
    public bool IsInteractable { get; protected set; }
    protected UIRequest Request { get; private set; }

    public float ActiveTime => m_activeTime;

    public List<string> AnimNames => UIExtend.GetAnimStateNames(GetComponent<Animator>());

    public event System.Action onTimeOut;

    protected Animator m_animator;
    private float m_activeTimer;

    private bool m_isHold;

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

        // A zero or negative ActiveTime means hold, so Update never counts down or times out.
        m_isHold = ActiveTime <= 0;

        OnInitInternal();
    }
    protected abstract void OnInitInternal();

    public void SetInteractable(bool _interactable)
    {
        IsInteractable = _interactable;
    }

    private void Update()
    {
        if (IsInteractable)
        {
            if (!m_isHold)
            {
                // The timer keeps its value across SetInteractable calls and is reset only in
                // OnClose. With ActiveTime 3, it fires on the first frame the running sum passes
                // 3.
                m_activeTimer += Time.deltaTime;
                if (m_activeTimer > ActiveTime)
                {
                    // Clearing interactability here stops further counting, so onTimeOut fires
                    // only once until something makes the overlay interactable again.
                    IsInteractable = false;
                    onTimeOut?.Invoke();
                }
            }

            OnUpdateInternal();
        }
    }

    protected virtual void OnUpdateInternal() { }


    public void OnOpen(UIRequest _request)
    {
        if (IsOpen)
        {
            // Reopening closes first, so subclasses get OnCloseInternal with the old request
            // before OnOpenInternal with the new one.
            OnClose();
        }

        Request = _request;
        IsOpen = true;

        OnOpenInternal();
    }
    protected virtual void OnOpenInternal() { }

    public void OnClose()
    {
        OnCloseInternal();

        Request = null;
        IsOpen = false;

        m_activeTimer = 0;
    }
    protected virtual void OnCloseInternal() { }


    void IPoolObjectHandler.OnTakeOut()
    {

    }

    void IPoolObjectHandler.OnPutBack()
    {

    }
    IEnumerator IPoolObjectAnimHandler.OnEnableCoroutine()
    {
        if (!string.IsNullOrEmpty(m_openAnimName))
        {
            // The coroutine waits until PlayAnimation's callback reports that the state has
            // finished.
            bool isBlocked = true;
            m_animator.PlayAnimation(m_openAnimName, () => { isBlocked = false; });
            yield return new WaitWhile(() => isBlocked);
        }
    }

    IEnumerator IPoolObjectAnimHandler.OnDisableCoroutine()
    {
        if (!string.IsNullOrEmpty(m_closeAnimName))
        {
            bool isBlocked = true;
            m_animator.PlayAnimation(m_closeAnimName, () => { isBlocked = false; });
            yield return new WaitWhile(() => isBlocked);
        }
    }
}
public abstract class Overlay_Base<T> : Overlay_Base
    where T : UIRequest
{
    public new T Request
    {
        get
        {
            // On a null or wrong-typed request this logs an error and returns null.
            if (base.Request == null)
            {
                Debug.LogError("Request is null");
            }
            else if (base.Request is not T)
            {
                Debug.LogError("Type is not match");
            }
            return base.Request as T;
        }
    }
}
