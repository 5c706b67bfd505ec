/*
 * Shared layout sizes and colours for the UI. The layout has a fixed height of 1536, and its width
 * follows the screen aspect; on a 1920x1080 screen GuiWidth is (int)(1536 × 1.777…) = 2730.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public static class Constants
    {
        public static int GuiHeight = 1536;

        public static int GuiWidth
        {
            get
            {
                float aspectRatio = Screen.width / (float)Screen.height;
                return (int)(GuiHeight * aspectRatio);
            }
        }

        /// <summary>
        /// A static initializer runs once, when the class is first used, so it keeps the aspect of
        /// that moment, while GuiWidth is recomputed on every read.
        /// </summary>
        public static float GuiAspect = GuiWidth / (float)GuiHeight;

        public static Color IconColorInActive = new Color(0.4f, 0.4f, 0.4f);
        public static Color BackgroundColorInActive = Color.white;

        public static Color IconColorActive = new Color(0.2f, 0.2f, 0.2f);
        public static Color BackgroundColorActive = new Color(0.79607844f, 0.79607844f, 0.79607844f);

        public static Color AnnotationColorGrey = new Color(0.20784314f, 0.21960784f, 0.21960784f);
        public static Color AnnotationColorWhite = new Color(0.89411765f, 0.9529412f, 0.9490196f);
        public static Color AnnotationColorBlue = new Color(0.019607844f, 0.6745098f, 0.7607843f);
        public static Color AnnotationColorGreen = new Color(0.40784314f, 0.7529412f, 0.53333336f);
        public static Color AnnotationColorRed = new Color(0.9490196f, 0.3137255f, 0.36862746f);
        /// <summary>
        /// The array holds copies of the five colour structs, so reassigning a named field later
        /// does not change it.
        /// </summary>
        public static Color[] AnnotationColors = new Color[] { AnnotationColorGrey, AnnotationColorWhite, AnnotationColorBlue, AnnotationColorGreen, AnnotationColorRed };
    }
}
