// Stand-in for the Unity engine (UnityEngine.UI.Text): headless; keeps its string and font settings (the screen
// dump shows the string).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MaxSize = 40;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text != newText)
                {
                    m_Text = newText;
                    SetLayoutDirty();
                }
            }
        }

        /// <summary>
        /// The font settings here are only stored, whereas Unity's setters also mark the text for
        /// rebuild.
        /// </summary>
        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }
    }
}
