using UnityEngine;

namespace Lorsavo.MagicLens.Core.Utils.Extensions
{
    public static class TextMeshExtensions
    {
        // Unity's default font size for a text mesh whose fontSize is 0, and the average glyph advance of a
        // proportional font in ems: the engine draws no glyphs, so the width is measured in average characters.
        private const int DefaultFontSize = 13;
        private const float AverageAdvance = 0.5f;

        /// <summary>
        /// The width in local units of the text mesh's longest line (a text mesh draws 10 pixels per unit).
        /// </summary>
        public static float GetWidth(this TextMesh textMesh)
        {
            int longest = 0;
            foreach (string line in textMesh.text.Split('\n'))
            {
                longest = Mathf.Max(longest, line.Length);
            }
            int fontSize = textMesh.fontSize > 0 ? textMesh.fontSize : DefaultFontSize;
            return longest * fontSize * AverageAdvance * 0.1f;
        }
    }
}
