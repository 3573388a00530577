/*
 * Base for panels whose update is driven from outside through OnUpdate, which only reaches
 * subclasses while the panel is interactable. OnOpen and OnClose switch the GameObject's active
 * state along with the stored request, so a closed panel is inactive. OnInit only copies the
 * default animation names when custom animation is off, and it does not touch the Animator.
 */
using GameModules.UIModule;
using System.Collections.Generic;
using UnityEngine;

public abstract class Panel_Base : MonoBehaviour, IPoolObjectHandler
{
    [Header("Anim")]
    [SerializeField] protected bool m_customAnim;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_openAnimName;
    [SerializeField][ValueDropDown("AnimNames")] protected string m_closeAnimName;

    [Header("Other")]

    [SerializeField] private int m_order;
    [SerializeField] protected GameObject m_openSelectObj;

    public int Order => m_order; // 顺序

    public bool IsOpen { get; protected set; }
    public bool IsInteractable { get; protected set; }
    protected UIRequest Request { get; private set; }
    /// <summary>
    /// Feeds the inspector dropdowns for the animation name fields.
    /// </summary>
    public List<string> AnimNames => UIExtend.GetAnimStateNames(GetComponent<Animator>());

    public virtual float MinUpdateInterval => 0;


    public void OnInit(RuntimeAnimatorController _defaultAniamtorController, string _defaultOpenAnim, string _defaultCloseAnim)
    {
        if (!m_customAnim)
        {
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


    public void OnOpen(UIRequest _request)
    {
        if (IsOpen)
        {
            // Reopening an open panel runs the full close first, briefly deactivating the
            // GameObject before it is activated again.
            OnClose();
        }

        Request = _request;
        IsOpen = true;
        gameObject.SetActive(true);

        OnOpenInternal();
    }
    protected virtual void OnOpenInternal() { }

    public void OnClose()
    {
        // OnCloseInternal runs while the object is still active and the request is still set.
        OnCloseInternal();
        gameObject.SetActive(false);

        Request = null;
        IsOpen = false;
    }
    protected virtual void OnCloseInternal() { }



    void IPoolObjectHandler.OnTakeOut()
    {

    }

    void IPoolObjectHandler.OnPutBack()
    {

    }
}

public abstract class Panel_Base<T> : Panel_Base
    where T : UIRequest
{
    protected new T Request
    {
        get
        {
            // Logs an error for a null or wrong-typed request, and the cast then yields null.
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
