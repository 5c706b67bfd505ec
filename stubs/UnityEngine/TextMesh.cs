// Stand-in for the Unity engine (UnityEngine.TextMesh): headless; keeps its text and layout settings.
namespace UnityEngine
{
    /// <summary>
    /// Stores only text, font size and line spacing. Unity's font, anchor and alignment settings
    /// are absent.
    /// </summary>
    public sealed class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize;
        [SerializeField] private float m_LineSpacing = 1f;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public float lineSpacing
        {
            get { return m_LineSpacing; }
            set { m_LineSpacing = value; }
        }
    }
}
