/*
 * Display and model-loading settings, defaulting to a black clear color and StartUp loading; the
 * controller applies ClearColor to the layer stack when initialized.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class MagicLensAppSettings
    {
        public MagicLensAppSettings()
        {
            ClearColor = Color.black;
            ModelLoadLevel = ModelLoadLevel.StartUp;
        }

        public Color ClearColor { get; set; }

        public bool UseFocusPointForward { get; set; }

        public ModelLoadLevel ModelLoadLevel { get; set; }
    }
}
