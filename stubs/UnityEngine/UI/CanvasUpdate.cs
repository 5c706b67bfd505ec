// Stand-in for the Unity engine: what Unity does for the UI before rendering each frame (no public counterpart):
// root canvases take the screen size, dirty layouts are rebuilt, clippers clip. Runs after LateUpdate.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static class CanvasUpdate
    {
        internal static readonly List<IClipper> clippers = new List<IClipper>();
        private static bool hooked;

        internal static void EnsureHooked()
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.AfterLateUpdate += Update;
            }
        }

        internal static void Update()
        {
            foreach (Canvas canvas in Canvas.enabledCanvases.ToArray())
            {
                if (canvas.isRootCanvas)
                {
                    canvas.PlaceRoot();
                }
            }
            LayoutRebuilder.RebuildDirty();
            foreach (IClipper clipper in clippers.ToArray())
            {
                EngineHost.Call(clipper.PerformClipping);
            }
        }
    }
}
