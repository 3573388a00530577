/*
 * Displays a pooled unit body. Each frame, ViewUpdate moves the shown position toward the unit's
 * logic position. RefreshTransform tweens the scale when the unit's scale changes. RefreshStatus
 * picks an outline color. AnimEvent maps animation events either to sprite-sheet animations or to
 * three hit-reaction tweens. Those tweens are shared state: ResetTweens kills them and restores
 * neutral rotation, tint and scale, both before a new hit and when the body goes back to the pool.
 */
using GameModules.DtAnim;
using DG.Tweening;
using UnityEngine;

public class AnimalBody : UnitViewBase, IPoolObjectHandler {

    public SpriteSheet spriteSheet;
    public MaterialHelper materialHelper;
    public Transform scaleTransform;
    public Transform hitedTransform;
    public UnitBase unit;
    /// <summary>
    /// pos is the displayed position without the offset. offset is a small random z shift set in
    /// Start, and the Pos setter adds it only to transform.position.
    /// </summary>
    public Vector3 pos, offset;
    /// <summary>
    /// Last scale that was applied, so RefreshTransform starts a new tween only when the unit's
    /// scale differs from it.
    /// </summary>
    public float scale;
    public Quaternion rotation;
    /// <summary>
    /// The hited tweens drive the hit reaction's rotation, tint and scale shake. They are kept so
    /// they can be killed.
    /// </summary>
    public Tween scaleTween, hitedTween1, hitedTween2, hitedTween3;

    public Human Human => unit as Human;
    public Beast Beast => unit as Beast;

    public override Renderer Renderer => spriteSheet.materialHelper.renderer;

    void Start () {
        offset = new Vector3(0, 0, Level.I.levelRandom.Range(-0.1f, 0));
    }

    public override void Release () {
        ObjectPoolManager.Instance.Release<AnimalBody>(this);
    }

    /// <summary>
    /// 模型数据刷新
    /// </summary>
    public void ViewUpdate () {
        // detailPos is two-dimensional; its x maps to world x and its y to world z, with world y
        // fixed at 0.
        var logicPosXZ = unit.unitLinker.unitHandler.detailPos;

        var logicPos = new Vector3(logicPosXZ.x, 0, logicPosXZ.y);
        if (pos != logicPos) {
            var dir = logicPos - pos;
            var sqrDistance = dir.sqrMagnitude;
            var dTime = Level.deltaTime;
            var speed = unit.unitLinker.GetRealSpeed();
            var percent = speed * dTime;
            var speedSq = speed * speed;
            // Within a tenth of speed, the body moves at a constant speed*dt. Further away, it
            // lerps a dt*10 fraction of the gap. Example with speed 2 and dt 0.02: the threshold
            // distance is 0.2. At 0.15 away it steps 0.04; at 1 away it moves 0.2. Since
            // Vector3.Lerp clamps t, a dt of 0.1 or more snaps straight to the target.
            if (sqrDistance <= speedSq * 0.01f)
                Pos = Vector3.MoveTowards(pos, logicPos, percent);
            else
                Pos = Vector3.Lerp(pos, logicPos, dTime * 10);
            // The view snapshot is recomputed only on frames where the body moved.
            unit.unitLinker.unitViewHandler.CalculateViewSnapshot();
        }
    }

    public override void RefreshTransform () {
        var scale = unit.unitLinker.Scale;
        if (this.scale != scale) {
            this.scale = scale;
            // Killing the running tween keeps two scale tweens from fighting over scaleTransform.
            if (scaleTween != null)
                scaleTween.Kill();
            scaleTween = scaleTransform.DOScale(this.scale, 0.7f).SetEase(Ease.OutElastic);
        }
    }

    public override void RefreshStatus () {
        bool isOutline = false;
        Color ouColor = Color.white;
        // The first matching case wins. Order: highlight, pre-highlight, selected, collect, faith
        // color in the belief view, society color for humans in the society view, otherwise no
        // outline.
        if (unit.unitLinker.unitViewHandler.GetHighlightStatus()) {
            isOutline = true;
            ouColor = Art_Level.I.highlightColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetPreHighlightStatus()) {
            isOutline = true;
            ouColor = Art_Level.I.preHighlightColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetSelectedStatus()) {
            isOutline = true;
            ouColor = Art_Level.I.selectColor;
        }
        else if (unit.unitLinker.unitViewHandler.GetCollectStatus()) {
            isOutline = true;
            ouColor = Art_Level.I.collectColor;
        }
        else if (Level.I.CurUnitViewType == UnitViewType.Belief && unit.AttributeHandler.currentFaith != null && !unit.AttributeHandler.IsEmptyFaith) {
            isOutline = true;
            ouColor = unit.AttributeHandler.currentFaith.color;
        }
        else if (Level.I.CurUnitViewType == UnitViewType.Society && unit is Human && unit.Society != null) {
            isOutline = true;
            ouColor = unit.Society !=null ? unit.Society.societyStyle.color : Art_Level.I.emptySocietyStyle.color;
        }
        else {
            isOutline = false;
            ouColor = Color.white;
        }

        // The outline settings take effect only after RefreshRenderer.
        spriteSheet.materialHelper.isOutline = isOutline;
        spriteSheet.materialHelper.outlineColor = ouColor;
        spriteSheet.materialHelper.RefreshRenderer();
    }

    public void ResetTweens () {
        if (hitedTween1 != null) {
            hitedTween1.Kill();
            hitedTween1 = null;
        }
        if (hitedTween2 != null) {
            hitedTween2.Kill();
            hitedTween2 = null;
        }
        if (hitedTween3 != null) {
            hitedTween3.Kill();
            hitedTween3 = null;
        }
        // Explicitly restores the neutral tint, rotation and scale, so the body is also reset when
        // no tween was running.
        spriteSheet.materialHelper.color = Color.white;
        spriteSheet.materialHelper.RefreshRenderer();
        hitedTransform.localRotation = Quaternion.identity;
        hitedTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Returns the pair from PlayAnim. Hited, Show and events not listed fall through to default,
    /// which is (0, 0).
    /// </summary>
    public override (float, float) AnimEvent (AnimEventType _e, float _animRatio) {
        switch (_e) {
            case AnimEventType.Hited: {
                // Kills any running hit tweens first, so a repeated hit restarts from neutral
                // instead of stacking.
                ResetTweens();
                float progress = 0;
                float progress2 = 0;
                // Tilts from 40*_animRatio degrees back to 0 over 0.4s. For example, a ratio of
                // 0.5 starts at a 20° tilt.
                this.hitedTween1 = DOTween.To(() => progress, a => {
                    progress = a;
                    hitedTransform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(40 * _animRatio, 0, progress));
                }, 1, 0.4f).SetEase(Ease.OutSine).OnComplete(() => {
                    hitedTransform.localRotation = Quaternion.identity;
                }).OnKill(() => {
                    hitedTransform.localRotation = Quaternion.identity;
                });
                this.hitedTween2 = DOTween.To(() => progress2, a => {
                    progress2 = a;
                    // The tint starts at (1, 1-r, 1-r); at r = 1 that is pure red. After a 0.1s
                    // delay it fades to white over 0.2s.
                    spriteSheet.materialHelper.color = Color.Lerp(new Color(1,1 - _animRatio,1 - _animRatio,1), Color.white, progress2);
                    spriteSheet.materialHelper.RefreshRenderer();
                }, 1, 0.2f).SetDelay(0.1f).SetEase(Ease.Linear).OnComplete(() => {
                    spriteSheet.materialHelper.color = Color.white;
                    spriteSheet.materialHelper.RefreshRenderer();
                }).OnKill(() => {
                    spriteSheet.materialHelper.color = Color.white;
                    spriteSheet.materialHelper.RefreshRenderer();
                }) ;
                // Shakes the scale for 0.4s with strength 0.6*_animRatio, vibrato 22 and
                // randomness 63. It fades out, then restores Vector3.one.
                this.hitedTween3 = DOTween.Shake(() => {
                    return hitedTransform.localScale;
                }, (a) => {
                    hitedTransform.localScale = a;
                }, 0.4f, 0.6f * _animRatio, 22, 63, true).SetEase(Ease.OutSine).OnComplete(() => {
                    hitedTransform.localScale = Vector3.one;
                }).OnKill(() => {
                    hitedTransform.localScale = Vector3.one;
                });
                break;
            }
            case AnimEventType.Attack: {
                var data = spriteSheet.PlayAnim(AnimName.Attack);
                // The first value returned by PlayAnim is passed to InvokeActionControl along with
                // the attack DtAnim action. The this != null check uses Unity's destroyed-object
                // comparison, so the action is skipped if the body was destroyed in the meantime.
                InvokeActionControl.I.Invoke(data.Item1,
                    InvokeAction.CreateViewAction(() => {
                        if (this != null) 
                        DtAnimBehavior.Play(spriteSheet.gameObject,
                            Art_Level.I.animalAttackDtAnim);
                    }));
                return data;
            }
            case AnimEventType.Show:
                DtAnimBehavior.Play(spriteSheet.gameObject, Art_Level.I.objShowDtAnim);
                break;
            case AnimEventType.Pray:
                return spriteSheet.PlayAnim(AnimName.Pray);
            case AnimEventType.Farming:
                return spriteSheet.PlayAnim(AnimName.Farming);
            case AnimEventType.Mine:
                return spriteSheet.PlayAnim(AnimName.Mine);
            case AnimEventType.Shoot:
                return spriteSheet.PlayAnim(AnimName.Shoot);
            case AnimEventType.Build:
                return spriteSheet.PlayAnim(AnimName.Build);
            case AnimEventType.QuickBuild:
                return spriteSheet.PlayAnim(AnimName.QuickBuild);
            case AnimEventType.AcceptPower:
                return spriteSheet.PlayAnim(AnimName.AcceptPower);
            case AnimEventType.AnimalTrain:
                return spriteSheet.PlayAnim(AnimName.AnimalTrain);
            case AnimEventType.Treat:
                return spriteSheet.PlayAnim(AnimName.Treat);
            case AnimEventType.Ceremony:
                return spriteSheet.PlayAnim(AnimName.Ceremony);
            case AnimEventType.Skill:
                return spriteSheet.PlayAnim(AnimName.Skill);
        }
        return default;
    }

    public override void StopAnim () {
        spriteSheet.StopAnim();
    }

    public override void SetDefaultAnim (AnimName _animName) {
        spriteSheet.SetDefaultAnim(_animName);
    }

    /// <summary>
    /// RendererPos includes the random offset; Pos does not.
    /// </summary>
    public override Vector3 RendererPos => transform.position;
    public override Vector3 Pos {
        get => pos;
        set {
            pos = value;
            // Setting Pos always moves the transform, keeping transform.position equal to pos plus
            // offset.
            transform.position = pos + offset;
        }
    }

    public override Quaternion Rotation => rotation;

    public override void SetLightActive (bool _isActive) {
    }

    void IPoolObjectHandler.OnTakeOut () {
    }

    /// <summary>
    /// On return to the pool, the default animation goes back to Idle, the current animation is
    /// cleared and the hit tweens are stopped, so a reused body starts neutral.
    /// </summary>
    void IPoolObjectHandler.OnPutBack () {
        spriteSheet.SetDefaultAnim(AnimName.Idle);
        spriteSheet.ClearCurrentAnim();
        ResetTweens();
    }
}
