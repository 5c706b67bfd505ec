/*
 * Logs camera and object render callbacks by name only; OnWillRenderObject is called once for each
 * camera that will render this object.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.Project
{
    public class RenderEventTest : MonoBehaviourWithLogger
    {
        void OnPreCull () {
            Log.Debug("OnPreCull");
        }
        
        void OnPreRender () {
            Log.Debug("OnPreRender");
        }

        void OnWillRenderObject () {
            Log.Debug("OnWillRenderObject");
        }
        
        void OnPostRender () {
            Log.Debug("OnPostRender");
        }
    }
}
