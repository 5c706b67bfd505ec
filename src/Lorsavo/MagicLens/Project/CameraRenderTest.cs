/*
 * Logs each camera render callback with the camera's name, this object's name and the frame
 * number, so the order of callbacks within one frame can be seen.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.Project
{
    public class CameraRenderTest : MonoBehaviourWithLogger
    {
        /// <summary>
        /// These callbacks run for scripts attached to a camera, and GetComponent&lt;Camera&gt;()
        /// expects that Camera on this same object.
        /// </summary>
        void OnPreCull () {
            Log.DebugFormat("OnPreCull: {0} at: {1} Frame: {2}", GetComponent<Camera>().name, name, Time.frameCount);
        }        
        
        void OnPreRender() {
            Log.DebugFormat("OnPreRender: {0} at: {1} Frame: {2}", GetComponent<Camera>().name, name, Time.frameCount);
        }
        
        void OnPostRender () {
            Log.DebugFormat("OnPostRender: {0} at: {1} Frame: {2}", GetComponent<Camera>().name, name, Time.frameCount);
        }

        void OnRenderObject () {
            Log.DebugFormat("OnRenderObject: {0} at: {1} Frame: {2}", GetComponent<Camera>().name, name, Time.frameCount);
        }
    }
}
