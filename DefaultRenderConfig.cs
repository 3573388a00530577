using UnityEngine;

/// <summary>
/// The default quad meshes for sprite renderers: basicMesh is the plain quad, the others are
/// subdivided vertically (curve), horizontally (wave by wind) or both (full).
/// </summary>
[CreateAssetMenu(menuName = "Art/DefaultRenderConfig")]
public class DefaultRenderConfig : ScriptableObject
{
    static DefaultRenderConfig m_instance;

    public static DefaultRenderConfig Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = Resources.Load<DefaultRenderConfig>("DefaultRenderConfig");
            }
            return m_instance;
        }
    }

    public Mesh basicMesh;
    public Mesh fullMesh;
    public Mesh verticalMesh;
    public Mesh horizontalMesh;
}
