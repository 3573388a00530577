/*
 * Defines the common surface every unit view exposes: position, rotation and renderer access,
 * status and transform refresh, animation events, lights and pooling release. Only horizontal
 * flipping is implemented here; subclasses supply everything else.
 */
using DG.Tweening;
using UnityEngine;

public abstract class UnitViewBase : MonoBehaviour
{
	public bool isFlipX;

	public bool canFlipX;

	/// <summary>
	/// Filled in Awake from the component's own transform, so it is unset for any code that runs
	/// before Awake.
	/// </summary>
	public Transform transform;

	public abstract Renderer Renderer { get; }

	public abstract Vector3 Pos { get; set; }

	public abstract Quaternion Rotation { get; }

	private void Awake()
    {
		this.transform = base.transform;
	}

	/// <summary>
	/// Ignored when canFlipX is false and skipped when the state is unchanged; otherwise the whole
	/// local scale is overwritten, with x set to -1 or 1 and y and z reset to 1.
	/// </summary>
	public void SetFlipX(bool _isFlipX)
	{
		if (!canFlipX)
		{
			return;
		}
		if (isFlipX != _isFlipX)
		{
			isFlipX = _isFlipX;
			transform.localScale = new Vector3(isFlipX ? -1 : 1, 1, 1);
		}
	}

    public abstract void Release();

    public abstract void RefreshTransform();

    public abstract void RefreshStatus();

    /// <summary>
    /// The handler uses the first value as the delay before a queued action and the second as how
    /// long the unit stays busy.
    /// </summary>
    public abstract (float, float) AnimEvent(AnimEventType _e, float _ratio = 1f);

    public abstract void StopAnim();

    public abstract void SetDefaultAnim(AnimName _animName);

    public virtual void SetText(string _text)
    {
    }

    public abstract Vector3 RendererPos { get; }

    public abstract void SetLightActive(bool _isActive);
}
