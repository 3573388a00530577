// Stand-in for UnityEngine.BoundsInt (the engine's integer box: corner position and size).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt
    {
        private Vector3Int m_Position;
        private Vector3Int m_Size;

        public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }
        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            m_Position = new Vector3Int(xMin, yMin, zMin);
            m_Size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public Vector3Int position { get => m_Position; set => m_Position = value; }
        public Vector3Int size { get => m_Size; set => m_Size = value; }
        /// <summary>
        /// With a negative size these keep the position and position plus size as they are, while
        /// Unity's BoundsInt returns their smaller and larger.
        /// </summary>
        public int xMin => m_Position.x;
        public int yMin => m_Position.y;
        public int xMax => m_Position.x + m_Size.x;
        public int yMax => m_Position.y + m_Size.y;
        public Vector3Int min => m_Position;
        public Vector3Int max => new Vector3Int(m_Position.x + m_Size.x, m_Position.y + m_Size.y, m_Position.z + m_Size.z);

        public override string ToString() => $"Position: {m_Position}, Size: {m_Size}";
    }
}
