// Stand-in for the Unity engine (UnityEngine.LineRenderer): headless; keeps its points and widths.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Headless: nothing is drawn here; this stub only stores the positions and the two widths.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, value); }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }
}
