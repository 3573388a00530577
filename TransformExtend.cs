/*
 * Sets _scale while detached; SetParent then keeps the world transform, so _scale becomes the
 * world scale.
 */
using UnityEngine;

public static class TransformExtend
{
    public static void SetScale(this Transform _transform, Vector3 _scale)
    {
        var parent = _transform.parent;
        _transform.parent = null;
        _transform.localScale = _scale;
        _transform.SetParent(parent);
    }
}
