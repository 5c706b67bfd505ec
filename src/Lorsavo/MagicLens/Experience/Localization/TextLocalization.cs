using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Experience.Localization
{
    /// <summary>
    /// Keeps the Text on its object in the current language.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextLocalization : LocalizedTextBehaviour
    {
        protected override void SetText(string text)
        {
            GetComponent<Text>().text = text;
        }
    }
}
