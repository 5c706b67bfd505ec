/*
 * Drives a second camera that re-renders one object tree with a replacement shader over the
 * tracker's camera image. Each frame it copies the main camera's view, moves the tree to FadeLayer
 * before culling, sets global shader inputs before rendering, and restores every object's former
 * layer afterwards.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;

namespace Lorsavo.MagicLens.Project
{
    public class RenderTest : MonoBehaviourWithLogger
    {
        [Inject] protected ITracker tracker;
        [SerializeField] Shader shader;
        [SerializeField] GameObject renderObject;
        [SerializeField] Color glowColorStart;
        [SerializeField] Color glowColorEnd;
        [SerializeField] float glowEdgeSize;
        [SerializeField] float glowPower;
        public Vector3 planeOrigin;
        Camera renderCamera;
        Transform[] renderTransforms;
        int[] lastLayers;


        void Awake () {

            IoCContainer.Instance.BuildUp(this);
            renderCamera = GetComponent<Camera>();
        }
        
        /// <summary>
        /// Copying happens before culling, so this camera culls with the main camera's pose and
        /// projection; layers are saved here, including those of inactive children, before being
        /// changed.
        /// </summary>
        void OnPreCull () {
            renderCamera.transform.position = Camera.main.transform.position;
            renderCamera.transform.rotation = Camera.main.transform.rotation;
            renderCamera.projectionMatrix = Camera.main.projectionMatrix;
            renderCamera.fieldOfView = Camera.main.fieldOfView;
            renderCamera.nearClipPlane = Camera.main.nearClipPlane;
            renderCamera.farClipPlane = Camera.main.farClipPlane;
            renderTransforms = renderObject.GetComponentsInChildren<Transform>(true);
            // ConvertAll keeps order, so lastLayers[i] is the original layer of
            // renderTransforms[i], which the restore loop in OnPostRender relies on.
            lastLayers = System.Array.ConvertAll(renderTransforms, t => t.gameObject.layer);
            renderObject.SetLayerRecursively(LayerMask.NameToLayer("FadeLayer"));
        }
        
        void OnPreRender() {
            renderCamera.SetReplacementShader(shader, null);
            Shader.SetGlobalVector("_PlaneOrigin", planeOrigin);
            Shader.SetGlobalVector("_PlaneNormal", Vector3.up);
            Shader.SetGlobalColor("_GlowColorStart", glowColorStart);
            Shader.SetGlobalColor("_GlowColorEnd", glowColorEnd);
            Shader.SetGlobalFloat("_GlowEdgeSize", glowEdgeSize);
            Shader.SetGlobalFloat("_GlowPower", glowPower);

            // Without an injected tracker, the background texture and its transform are not
            // updated.
            if (tracker != null) {
                Shader.SetGlobalTexture("_BackgroundTex", tracker.CameraFrameTexture);
                // Packed as tiling in x and y and offset in z and w, the usual _ST layout: scale
                // (1, 0.75) with offset (0, 0.125) gives (1, 0.75, 0, 0.125).
                Shader.SetGlobalVector("_BackgroundTex_ST", new Vector4(tracker.FrameScale.x, tracker.FrameScale.y, tracker.FrameOffset.x, tracker.FrameOffset.y));
            }
        }
        
        void OnPostRender () {
            for (int i = 0; i < renderTransforms.Length; i++) {
                renderTransforms[i].gameObject.layer = lastLayers[i];
            }
        }
    }
}
