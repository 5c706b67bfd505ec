using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// The physical size of the device's screen.
    /// </summary>
    public static class ScreenUtils
    {
        public static float DotsPerInch
        {
            get { return Screen.dpi; }
        }

        public static float ScreenDiagonalInInches
        {
            get { return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / DotsPerInch; }
        }
    }
}
