using UnityEngine;

/// <summary>
/// Places a sprite whose tilt is drawn by the skew shader: the object itself stays upright at
/// its local position, and rotation (degrees about x) is the tilt the skew stands for.
/// </summary>
public class SkewHelper : MonoBehaviour
{
    public float rotation;

    public void SetLocalPos(Vector3 _pos)
    {
        this.transform.localRotation = Quaternion.identity;
        this.transform.localPosition = _pos;
    }
}
