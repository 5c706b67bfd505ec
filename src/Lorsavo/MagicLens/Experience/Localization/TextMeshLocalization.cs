using UnityEngine;

namespace Lorsavo.MagicLens.Experience.Localization
{
    /// <summary>
    /// Keeps the TextMesh on its object in the current language.
    /// </summary>
    [RequireComponent(typeof(TextMesh))]
    public class TextMeshLocalization : LocalizedTextBehaviour
    {
        protected override void SetText(string text)
        {
            GetComponent<TextMesh>().text = text;
        }
    }
}
