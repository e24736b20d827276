// Stand-in for the game engine (not the engine itself): cameras and line renderers kept as
// data; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    public class LineRenderer : Component
    {
        private readonly List<Vector3> m_positions = new List<Vector3>();

        // Growing keeps the existing points; new ones start at the origin.
        public int positionCount
        {
            get { return m_positions.Count; }
            set
            {
                while (m_positions.Count > value) m_positions.RemoveAt(m_positions.Count - 1);
                while (m_positions.Count < value) m_positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
    }

    public class TrailRenderer : Component
    {
        public float time = 5f;
        public bool enabled = true;
        public void Clear() { }
    }
}
