/*
 * Tracks one pooled object through the stages WaitEnable, EnableAnim, Enable, DisableAnim and
 * Disable, driven by ObjectPool's ticks. Enable resets the state and queues it. OnEnable, called
 * from the pool's next Update or from StartUpImmediately, activates the object, fires the enable
 * callbacks and plays an optional enter animation. Disable cuts any running animation, fires
 * enable callbacks the object missed, plays an optional leave animation, then deactivates the
 * object and has the pool take it back. ObjectState<T> holds the caller's chained callbacks and
 * transform helpers, and one state serves every later Get of the same object.
 */
using System;
using GameModules.ObjectPool;
using UnityEngine;

public abstract class ObjectState
{
    #region 通用

    public enum Stage
    {
        WaitEnable,
        EnableAnim,
        Enable,
        DisableAnim,
        Disable
    }

    public Stage CurStage { get; set; }

    public bool withOwner = false;

    public GameObject owner = null;

    private Component m_obj;

    /// <summary>
    /// Per-tick callbacks run only in EnableAnim, Enable and DisableAnim, so they see Animing
    /// during either animation and Active otherwise.
    /// </summary>
    protected ObjectStatus Status
    {
        get
        {
            if (CurStage == Stage.EnableAnim || CurStage == Stage.DisableAnim)
            {
                return ObjectStatus.Animing;
            }

            return ObjectStatus.Active;
        }
    }

    internal ObjectState(Component _obj, ObjectPool _ownerPool)
    {
        m_obj = _obj;
        m_ownerPool = _ownerPool;
    }

    /// <summary>
    /// Runs on every Enable so that callbacks, follow targets and owner tracking from the object's
    /// previous use do not carry over.
    /// </summary>
    protected virtual void ResetStatus()
    {
        m_followPosTarget = null;
        m_followRotTarget = null;
        m_followPosOffset = Vector3.zero;
        m_followRotOffset = Quaternion.identity;
        withOwner = false;
    }

    internal void Enable(bool _withAnim)
    {
        ResetStatus();
        // The object stays inactive until OnEnable, so callbacks chained right after Get are in
        // place before any of them fire.
        CurStage = Stage.WaitEnable;
        m_enableWithAnim = _withAnim;
        m_ownerPool.waitEnableStates.Add(this);
    }

    public void OnEnable()
    {
        m_ownerPool.waitEnableStates.Remove(this);
        m_obj.gameObject.SetActive(true);

        if (m_obj is IPoolObjectHandler poolObjectHandler)
            poolObjectHandler.OnTakeOut();

        CurStage = Stage.EnableAnim;
        InvokeEnable();


        // An enable callback may have released the object and moved it past EnableAnim; returning
        // then keeps the enter animation from starting.
        if (CurStage != Stage.EnableAnim)
        {
            return;
        }

        if (m_enableWithAnim && m_obj is IPoolObjectAnimHandler poolObjectAnimHandler)
        {
            // StartUpImmediately starts the animation now instead of at end of frame;
            // OnEnableComplete runs when the animation ends.
            m_coroutine =
                m_obj.gameObject.StartCoroutine(poolObjectAnimHandler.OnEnableCoroutine())
                    .OnComplete(OnEnableComplete)
                    .StartUpImmediately();
        }
        else
        {
            OnEnableComplete();
        }
    }

    private void OnEnableComplete()
    {
        CurStage = Stage.Enable;
        InvokeEnableComplete();
    }

    internal void Disable(bool _withAnim, Action _onFinish)
    {
        // Stopping without completion leaves the cut animation's OnComplete unrun, so a leave
        // animation cut here does not call its _onFinish.
        if (m_coroutine != null)
        {
            m_coroutine.Stop();
            m_coroutine = null;
        }

        switch (CurStage)
        {
            // The object was never shown, so it is activated and gets both enable callbacks, which
            // keeps every disable paired with an enable.
            case Stage.WaitEnable:
                m_ownerPool.waitEnableStates.Remove(this);
                m_obj.gameObject.SetActive(true);
                InvokeEnable();
                InvokeEnableComplete();
                break;
            case Stage.EnableAnim:
                // The enter animation was cut, so its completion is reported here.
                InvokeEnableComplete();
                break;
            case Stage.Disable:
                // Returning before _onFinish keeps the pool from receiving the same data twice.
                Debug.LogWarning("重复Disable对象", m_obj);
                return;
        }

        // The Enable and DisableAnim cases fall through to here; from DisableAnim the leave
        // sequence starts over.
        CurStage = Stage.DisableAnim;
        InvokeDisable();

        if (_withAnim && m_obj is IPoolObjectAnimHandler poolObjectAnimHandler)
        {
            m_coroutine =
                m_obj.gameObject.StartCoroutine(poolObjectAnimHandler.OnDisableCoroutine())
                    .OnComplete(() =>
                    {
                        try
                        {
                            OnDisableComplete();
                        }
                        finally
                        {
                            _onFinish?.Invoke();
                            m_coroutine = null;
                        }
                    })
                    .StartUpImmediately();
        }
        else
        {
            // The finally block returns the object to the pool even if a disable-complete callback
            // or OnPutBack throws.
            try
            {
                OnDisableComplete();
            }
            finally
            {
                _onFinish?.Invoke();
                m_coroutine = null;
            }
        }
    }

    private void OnDisableComplete()
    {
        CurStage = Stage.Disable;
        InvokeDisableComplete();

        // OnPutBack runs after the disable-complete callbacks, while the object is still active.
        if (m_obj is IPoolObjectHandler poolObjectHandler)
            poolObjectHandler.OnPutBack();

        m_obj.gameObject.SetActive(false);
    }

    internal void Update()
    {
        if (CurStage == Stage.EnableAnim ||
            CurStage == Stage.Enable ||
            CurStage == Stage.DisableAnim)
        {
            InvokeUpdate();
        }

        // Owner is compared with Unity's null check, so a destroyed owner counts as gone and the
        // object releases itself once; a leave animation already running is not restarted.
        if (withOwner && owner == null && CurStage != Stage.DisableAnim)
            Release();
    }

    internal void FixedUpdate()
    {
        if (CurStage == Stage.EnableAnim ||
            CurStage == Stage.Enable ||
            CurStage == Stage.DisableAnim)
        {
            InvokeFixedUpdate();
        }
    }

    /// <summary>
    /// Runs after the fixed step: callbacks first, then follow targets, so following overrides any
    /// position a callback set. Example: a target at (1,2,3) with offset (0,1,0) puts the object at
    /// (1,3,3).
    /// </summary>
    internal void LateFixedUpdate()
    {
        if (CurStage == Stage.EnableAnim ||
            CurStage == Stage.Enable ||
            CurStage == Stage.DisableAnim)
        {
            InvokeLateFixedUpdate();
        }

        if (m_followPosTarget != null)
        {
            m_obj.transform.position = m_followPosTarget.position + m_followPosOffset;
        }

        if (m_followRotTarget != null)
        {
            // The offset is applied after the target's world rotation, and the result is written
            // as localRotation, which matches world rotation only while the parent chain is
            // unrotated.
            m_obj.transform.localRotation = m_followRotOffset * m_followRotTarget.rotation;
        }
    }

    protected abstract void InvokeEnable();

    protected abstract void InvokeEnableComplete();

    protected abstract void InvokeDisable();

    protected abstract void InvokeDisableComplete();

    protected abstract void InvokeUpdate();

    protected abstract void InvokeFixedUpdate();

    protected abstract void InvokeLateFixedUpdate();

    public abstract void Release(bool _withAnim = true);

    /// <summary>
    /// Holds the running enter or leave animation so Disable can cut it.
    /// </summary>
    protected CoroutineWrapper m_coroutine;

    #endregion

    #region 位置

    private Transform m_followPosTarget;
    private Transform m_followRotTarget;

    private Vector3 m_followPosOffset;
    private Quaternion m_followRotOffset;

    /// <summary>
    /// Applies the offset at once and again on each LateFixedUpdate; a null target stops following.
    /// </summary>
    protected void SetFollowPosInternal(Transform _followTarget, Vector3 _followOffset)
    {
        m_followPosTarget = _followTarget;
        m_followPosOffset = _followOffset;

        if (m_followPosTarget != null)
        {
            m_obj.transform.position = m_followPosTarget.position + m_followPosOffset;
        }
    }

    protected void SetFollowRotInternal(Transform _followTarget, Quaternion _offsetRotation)
    {
        m_followRotTarget = _followTarget;
        m_followRotOffset = _offsetRotation;

        if (m_followRotTarget != null)
        {
            m_obj.transform.localRotation = m_followRotOffset * m_followRotTarget.rotation;
        }
    }

    #endregion

    #region 管理器

    /// <summary>
    /// Its waitEnableStates list is where Enable queues this state.
    /// </summary>
    protected ObjectPool m_ownerPool;
    /// <summary>
    /// Set by Enable and read by the next OnEnable.
    /// </summary>
    private bool m_enableWithAnim;

    #endregion
}

#region 泛型类

/// <summary>
/// Typed front end for the caller. Callbacks combine with +=, so each registered one fires, and
/// ResetStatus clears them all at the next Enable.
/// </summary>
public class ObjectState<T> : ObjectState where T : Component
{
    #region 回调

    private Action<T> m_enableCallback = null;
    private Action<T> m_disableCallback = null;
    private Action<T> m_enableCompleteCallback = null;
    private Action<T> m_disableCompleteCallback = null;
    private Action<T, ObjectStatus> m_updateCallback = null;
    private Action<T, ObjectStatus> m_lateFixedUpdateCallback = null;
    private Action<T, ObjectStatus> m_fixedUpdateCallback = null;

    protected override void ResetStatus()
    {
        base.ResetStatus();
        m_enableCallback = m_disableCallback = m_disableCompleteCallback = m_enableCompleteCallback = null;
        m_updateCallback = m_fixedUpdateCallback = m_lateFixedUpdateCallback = null;
    }

    protected override void InvokeEnable()
    {
        m_enableCallback?.Invoke(Obj);
    }

    protected override void InvokeEnableComplete()
    {
        m_enableCompleteCallback?.Invoke(Obj);
    }

    protected override void InvokeDisable()
    {
        m_disableCallback?.Invoke(Obj);
    }

    protected override void InvokeDisableComplete()
    {
        m_disableCompleteCallback?.Invoke(Obj);
    }

    protected override void InvokeUpdate()
    {
        m_updateCallback?.Invoke(Obj, Status);
    }

    protected override void InvokeLateFixedUpdate()
    {
        m_lateFixedUpdateCallback?.Invoke(Obj, Status);
    }

    protected override void InvokeFixedUpdate()
    {
        m_fixedUpdateCallback?.Invoke(Obj, Status);
    }

    /// <summary>
    /// Enable callbacks fire while leaving WaitEnable, so a callback added after that is kept but
    /// has missed this use's enable.
    /// </summary>
    public ObjectState<T> OnEnable(Action<T> _enableCallback)
    {
        if (CurStage != Stage.WaitEnable)
        {
            Debug.LogError("注册时机过晚，Object已经Enable，回调不会触发");
        }

        m_enableCallback += _enableCallback;

        return this;
    }

    public ObjectState<T> OnEnableComplete(Action<T> _enableCompleteCallback)
    {
        m_enableCompleteCallback += _enableCompleteCallback;
        return this;
    }

    public ObjectState<T> OnDisable(Action<T> _disableCallback)
    {
        m_disableCallback += _disableCallback;
        return this;
    }

    public ObjectState<T> OnDisableComplete(Action<T> _disableCompleteCallback)
    {
        m_disableCompleteCallback += _disableCompleteCallback;
        return this;
    }

    public ObjectState<T> OnUpdate(Action<T, ObjectStatus> _updateCallback)
    {
        m_updateCallback += _updateCallback;
        return this;
    }

    public ObjectState<T> OnLateFixedUpdate(Action<T, ObjectStatus> _lateUpdateCallback)
    {
        m_lateFixedUpdateCallback += _lateUpdateCallback;
        return this;
    }

    public ObjectState<T> OnFixedUpdate(Action<T, ObjectStatus> _fixedUpdateCallback)
    {
        m_fixedUpdateCallback += _fixedUpdateCallback;
        return this;
    }

    #endregion

    #region 基础功能

    public T Obj
    {
        get { return m_obj; }
    }

    /// <summary>
    /// Same object as the base field, kept typed for the callbacks.
    /// </summary>
    private T m_obj;

    public ObjectState(T _obj, ObjectPool _ownerPool) : base(_obj, _ownerPool)
    {
        m_obj = _obj;
    }

    /// <summary>
    /// The pool ignores the call when the object is no longer in its in-use map, as after
    /// ClearCache.
    /// </summary>
    public override void Release(bool _withAnim = true)
    {
        m_ownerPool.Release(Obj, _withAnim);
    }

    public ObjectState<T> SetOwner(GameObject _owner)
    {
        // A null owner turns off the owner check in Update.
        withOwner = _owner != null;
        owner = _owner;
        return this;
    }

    #endregion

    #region 主动操作

    /// <summary>
    /// Enables now instead of at the pool's next Update; OnEnable removes the state from the queue,
    /// so the pool does not enable it again.
    /// </summary>
    public ObjectState<T> StartUpImmediately()
    {
        OnEnable();
        return this;
    }

    #endregion

    #region 位置操作

    public ObjectState<T> SetFollow(Transform _followTarget)
    {
        SetFollowPosInternal(_followTarget, Vector3.zero);
        SetFollowRotInternal(_followTarget, Quaternion.identity);
        return this;
    }

    public ObjectState<T> SetFollow(Transform _followTarget, Vector3 _followOffset, Quaternion _offsetRotation)
    {
        SetFollowPosInternal(_followTarget, _followOffset);
        SetFollowRotInternal(_followTarget, _offsetRotation);
        return this;
    }

    public ObjectState<T> SetFollowPosition(Transform _followTarget)
    {
        SetFollowPosInternal(_followTarget, Vector3.zero);
        return this;
    }

    public ObjectState<T> SetFollowPosition(Transform _followTarget, Vector3 _followOffset)
    {
        SetFollowPosInternal(_followTarget, _followOffset);
        return this;
    }

    public ObjectState<T> SetFollowRotation(Transform _followTarget)
    {
        SetFollowRotInternal(_followTarget, Quaternion.identity);
        return this;
    }

    public ObjectState<T> SetFollowRotation(Transform _followTarget, Quaternion _offsetRotation)
    {
        SetFollowRotInternal(_followTarget, _offsetRotation);
        return this;
    }

    /// <summary>
    /// One-shot; an active position follow overwrites it at the next LateFixedUpdate.
    /// </summary>
    public ObjectState<T> SetPosition(Vector3 _pos)
    {
        Obj.transform.position = _pos;
        return this;
    }

    public ObjectState<T> SetRotation(Quaternion _rot)
    {
        Obj.transform.rotation = _rot;
        return this;
    }

    public ObjectState<T> SetScale(Vector3 _scale)
    {
        Obj.transform.localScale = _scale;
        return this;
    }

    public ObjectState<T> SetPositionAndRotation(Vector3 _pos, Quaternion _rot)
    {
        Obj.transform.position = _pos;
        Obj.transform.rotation = _rot;
        return this;
    }

    #endregion
}

/// <summary>
/// Passed to per-tick callbacks to tell animation ticks from steady ones.
/// </summary>
public enum ObjectStatus
{
    Animing,
    Active
}

#endregion
