/*
 * Drives one shared pin object, keeps a separate Pin model per View, and works out where a
 * released pin lands in the scene. SetPinManagerBehaviour must be called before Show: it injects
 * dependencies, clones the pin template under the behaviour's transform in an inactive state, and
 * creates an inactive depth camera with a square lookup render texture. Enabling subscribes to
 * scene and view changes and shows the active view's pin; disabling unsubscribes, resets every
 * stored pin to the viewport centre and hides the object. While dragging, the pin follows the
 * pointer in viewport space. On release a coroutine renders depth into the lookup texture at the
 * end of the frame, turns the texel under the pointer into a world position, and attaches the pin
 * to the smallest nearby renderer of a visible real or virtual model.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Pin
{
    public class PinManager
    {
        [Inject]
        protected SceneManager sceneManager;

        [Inject]
        protected IUnityProvider unityProvider;

        /// <summary>
        /// Replacement shader for the depth pass; if Shader.Find cannot locate it, an error is
        /// logged in CreateDepthCamera.
        /// </summary>
        private const string REPLACEMENT_SHADER_PATH = "ICS/LinearDepthToRGBA";
        private static ILogger Log = LoggerFactory.GetLoggerForClass();

        private bool enabled;
        private PinManagerBehaviour pinManagerBehaviour;
        /// <summary>
        /// One pin per view, so each view keeps its own pin across switches; entries are never
        /// removed.
        /// </summary>
        private Dictionary<View, Pin> viewPins;
        private IPinBehaviour pinBehaviour;
        private Camera activeCamera;
        private Pin activePin;

        /// <summary>
        /// Taken from the active layer's virtual objects camera in ShowPin, so the depth pass draws
        /// only those layers.
        /// </summary>
        private int depthCameraCullingMask;
        private int depthTextureSize;
        private Camera depthCamera;
        private Shader depthPackedToRGBShader;
        private RenderTexture depthLookUpRenderTexture;

        /// <summary>
        /// Handle of the pending lookup, kept so a newer release can stop it.
        /// </summary>
        private Coroutine calculateWorldPositionCoroutine;


        public PinManager()
        {
            enabled = false;
            viewPins = new Dictionary<View, Pin>();
        }

        public bool Enabled
        {
            set
            {
                // Show or Hide runs only on an actual change, before the flag is updated.
                if (value != enabled)
                {
                    if (value == true)
                    {
                        Show();
                    }
                    else
                    {
                        Hide();
                    }
                    enabled = value;
                }
            }
            get
            {
                return enabled;
            }
        }

        public void SetPinManagerBehaviour(PinManagerBehaviour pinManagerBehaviour)
        {
            this.pinManagerBehaviour = pinManagerBehaviour;
            // The size is read before Initialise because CreateDepthCamera uses it for the lookup
            // texture's width and height.
            depthTextureSize = pinManagerBehaviour.LookUpMapSize;

            Initialise();
        }

        public void Show()
        {
            // Removing before adding keeps a single subscription when Show runs more than once;
            // adding twice would run each handler twice.
            sceneManager.ViewChangedEvent -= HandleViewChanged;
            sceneManager.ViewChangedEvent += HandleViewChanged;

            sceneManager.SceneChangedEvent -= HandleSceneChanged;
            sceneManager.SceneChangedEvent += HandleSceneChanged;

            if (sceneManager.ActiveView != null)
            {
                // Relies on pinBehaviour from Initialise, so SetPinManagerBehaviour must have run.
                ShowPin(sceneManager.ActiveView);
            }
        }

        public void Hide()
        {
            sceneManager.SceneChangedEvent -= HandleSceneChanged;
            sceneManager.ViewChangedEvent -= HandleViewChanged;

            foreach (Pin pin in viewPins.Values)
            {
                // Viewport centre at z 0, which PinBehaviour places just past the near clip plane.
                pin.Space = Pin.PositionSpace.ViewSpace;
                pin.Position = new Vector3(0.5f, 0.5f, 0.0f);
                pin.Scale = 1.0f;
            }

            HidePin();
        }

        /// <summary>
        /// Selects ARGB32 readback and a flipped read row in TryGetWorldPosition.
        /// </summary>
        private static bool IsUsingDirectX
        {
            get
            {
                switch(SystemInfo.graphicsDeviceType)
                {
                    case UnityEngine.Rendering.GraphicsDeviceType.Direct3D9:
                    case UnityEngine.Rendering.GraphicsDeviceType.Direct3D11:
                    case UnityEngine.Rendering.GraphicsDeviceType.Direct3D12:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private static float UnpackColor32FixedI24F8ToFloat(Color32 color)
        {
            // Bytes are joined with r highest, and dividing by 256 keeps 24 integer bits and 8
            // fraction bits; e.g. r 0, g 0, b 3, a 128 gives 896 / 256 = 3.5.
            uint packedInt = (uint)color.r << 24 | (uint)color.g << 16 | (uint)color.b << 8 | (uint)color.a;
            //custom unpacking with 24bit int and 8bit fixed comma
            return (float)(packedInt / 256.0);
        }

        private static void LogSupportedTextureFormats()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("TextureFormat:");
          
            Array formats = Enum.GetValues(typeof(TextureFormat));
            foreach (TextureFormat format in formats)
            {
                // An exception from one format is swallowed so the rest of the listing still runs.
                try
                {
                    if (SystemInfo.SupportsTextureFormat(format))
                    {
                        sb.Append(format.ToString());
                        sb.Append(", ");
                    }
                }
                catch (Exception )
                {
                }
            }

            sb.AppendLine();
            sb.AppendLine("RenderTextureFormat:");
            formats = Enum.GetValues(typeof(RenderTextureFormat));
            foreach (RenderTextureFormat format in formats)
            {
                try
                {
                    if (SystemInfo.SupportsRenderTextureFormat(format))
                    {
                        sb.Append(format.ToString());
                        sb.Append(", ");
                    }
                }
                catch (Exception )
                {
                }
            }
            
            Debug.LogFormat("Supported Formats: {0}", sb);
        }


        private void Initialise()
        {
            // Fills the [Inject] fields sceneManager and unityProvider; Show and the handlers use
            // them.
            IoCContainer.Instance.BuildUp(this);

            // A clone of the configured pin object, parented under the behaviour and kept inactive
            // until ShowPin.
            GameObject pinObject = UnityEngine.Object.Instantiate(pinManagerBehaviour.PinBehaviour.GameObject, Vector3.zero, Quaternion.identity);
            
            pinBehaviour = pinObject.GetComponent<IPinBehaviour>();
            pinObject.transform.parent = pinManagerBehaviour.transform;
            pinObject.SetActive(false);
            CreateDepthCamera();
            LogSupportedTextureFormats();
        }

        private void ShowPin(View activeView)
        {
            SceneLayer layer = activeView.Scene.Controller.Layer;
            // The pin is drawn for the action points camera, while the depth pass copies the
            // virtual objects camera's culling mask.
            activeCamera = layer.ActionPointsCamera;
            depthCameraCullingMask = layer.VirtualObjectsCamera.cullingMask;
            
            // A view seen for the first time gets a centred pin at normal scale.
            if(!viewPins.TryGetValue(activeView, out activePin))
            {
                activePin = new Pin();
                activePin.Space = Pin.PositionSpace.ViewSpace;
                activePin.Position = new Vector3(0.5f, 0.5f, 0.0f);
                activePin.Scale = 1.0f;

                viewPins[activeView] = activePin;
            }

            pinBehaviour.GameObject.SetActive(true);
            pinBehaviour.SetPin(activePin, activeCamera);
            // ShowPin runs on every scene or view change, so the handler is removed first to avoid
            // attaching it twice.
            pinBehaviour.PinDragEvent -= HandlePinDragEvent;
            pinBehaviour.PinDragEvent += HandlePinDragEvent;
        }

        private void HidePin()
        {
            pinBehaviour.GameObject.SetActive(false);
            pinBehaviour.PinDragEvent -= HandlePinDragEvent;
        }

        private void CreateDepthCamera()
        {
            // Created once; later calls keep the existing camera and texture.
            if (depthCamera == null)
            {
                //depth camera
                var depthCameraObject = new GameObject("__pin_depth_camera", new[] { typeof(Camera) });
                // DontSave keeps it out of saved scenes; the object is inactive, so it does not
                // render on its own and is rendered explicitly in TryGetWorldPosition.
                depthCameraObject.hideFlags = HideFlags.DontSave;
                depthCameraObject.SetActive(false);
                depthCamera = depthCameraObject.GetComponent<Camera>();

                
                //depth render texture
                RenderTextureFormat renderFormat = RenderTextureFormat.ARGB32;
                if (SystemInfo.SupportsRenderTextureFormat(renderFormat))
                {
                    Debug.LogFormat("Look up render texture format {0}", renderFormat);
                }
                else
                {
                    Debug.LogErrorFormat("Look up render texture format {0} not supported! using default", renderFormat);
                    renderFormat = RenderTextureFormat.Default;
                }

                // Square texture of LookUpMapSize texels per side with a 16-bit depth buffer.
                depthLookUpRenderTexture = new RenderTexture(depthTextureSize, depthTextureSize, 16, renderFormat, RenderTextureReadWrite.Default);
                depthLookUpRenderTexture.filterMode = FilterMode.Point;
                depthLookUpRenderTexture.useMipMap = false;
                depthLookUpRenderTexture.name = "pin_depth_texture";

                depthPackedToRGBShader = Shader.Find(REPLACEMENT_SHADER_PATH);
                depthLookUpRenderTexture.anisoLevel = 1;


                if (depthPackedToRGBShader == null)
                {
                    Debug.LogErrorFormat("Shader {0} could not be found", REPLACEMENT_SHADER_PATH);
                }
            }
        }

        private bool TryGetWorldPosition(Camera camera, Vector2 viewPortPosition, out Vector3 worldPosition)
        {
            if (depthCamera != null)
            {
                // Settings are copied from the given camera on every call so the depth view
                // matches it, then target, clear, background and culling are overridden.
                depthCamera.CopyFrom(camera);
                depthCamera.targetTexture = depthLookUpRenderTexture;
                depthCamera.aspect = camera.aspect;
                depthCamera.clearFlags = CameraClearFlags.SolidColor;
                // Texels nothing is drawn into stay white; a white Color32 unpacks to about 16.7
                // million, which normally lies beyond the far clip plane, so the final test fails
                // for empty background.
                depthCamera.backgroundColor = Color.white;
                depthCamera.cullingMask = depthCameraCullingMask;

                // Objects are drawn with the replacement subshader whose RenderType tag matches
                // their own; objects without a match are skipped.
                depthCamera.SetReplacementShader(depthPackedToRGBShader, "RenderType");
                depthCamera.Render();

                // ReadPixels reads from RenderTexture.active, so the lookup texture is made active
                // and the previous target is restored afterwards.
                RenderTexture activeBackUp = RenderTexture.active;
                RenderTexture.active = depthLookUpRenderTexture;
                
                //discretize the viewpoint position
                float cellSize = 1.0f / depthTextureSize;
                // Snaps to the texel centre; with 256 texels, x 0.3 becomes (floor(76.8) + 0.5) /
                // 256 = 76.5 / 256 ≈ 0.2988.
                viewPortPosition.x = (Mathf.Floor(viewPortPosition.x * depthTextureSize) + 0.5f) * cellSize;
                viewPortPosition.y = (Mathf.Floor(viewPortPosition.y * depthTextureSize) + 0.5f) * cellSize;

                Vector2 readPixel = viewPortPosition;


                TextureFormat format = TextureFormat.RGBAHalf;

                // Only readPixel is flipped on Direct3D; viewPortPosition keeps the unflipped
                // value for the reconstruction below.
                if (IsUsingDirectX)
                {
                    format = TextureFormat.ARGB32;
                    readPixel.y = 1.0f - readPixel.y;
                }

                if (!SystemInfo.SupportsTextureFormat(format))
                {
                    Debug.LogErrorFormat("Texture Format {0} not supported.", format);
                    LogSupportedTextureFormats();
                }

                Texture2D texture = new Texture2D(1, 1, format, false);
                texture.ReadPixels(new Rect(readPixel * depthTextureSize, new Vector2(1, 1)), 0, 0);

                Color32[] pixels = texture.GetPixels32();

                // Only the single read pixel is decoded.
                float depth = UnpackColor32FixedI24F8ToFloat(pixels[0]);

                //reconstruct view coordinates
                Vector3 viewPortPositionDepth = viewPortPosition;
                // The ray direction goes into camera space; a Vector3 becomes a Vector4 with w 0,
                // so translation is ignored.
                Vector3 viewReferenceRayInWorld = camera.ViewportPointToRay(viewPortPosition).direction;
                //transform world to local (view)
                viewReferenceRayInWorld = camera.transform.worldToLocalMatrix * viewReferenceRayInWorld;
                // Scaling the stored depth by the ray's forward component turns it into a distance
                // along the camera axis, which ViewportToWorldPoint takes as z; at the viewport
                // centre the component is 1 and z equals the depth.
                viewPortPositionDepth.z = viewReferenceRayInWorld.z * depth;
                worldPosition = camera.ViewportToWorldPoint(viewPortPositionDepth);

                // The 1×1 texture is created and destroyed on every call.
                UnityEngine.Object.Destroy(texture);

                RenderTexture.active = activeBackUp;

                Debug.LogFormat("Read pixel from lookup texture {0}. Depth {1}, World position {2}", pixels[0], depth, worldPosition);
                // Succeeds only when the reconstructed depth is in front of the far clip plane.
                return viewPortPositionDepth.z < camera.farClipPlane;
            }

            // Without a depth camera nothing can be looked up: the result is false and a zero
            // vector.
            worldPosition = new Vector3();
            return false;
        }

        private IEnumerator CalculatePinPosition(Pin pin, Vector3 viewPortPosition)
        {
            // Rendering and readback happen after the current frame has finished drawing.
            yield return new WaitForEndOfFrame();

            Vector3 worldPosition;

            // On failure the pin keeps the last dragged viewport position in view space.
            if (TryGetWorldPosition(activeCamera, viewPortPosition, out worldPosition))
            {
                //modify pin to be part of world surroundings
                pin.Position = worldPosition;
                pin.Space = Pin.PositionSpace.WorldSpace;
            }
            else
            {
                //the picked position is not part of world
                pin.Space = Pin.PositionSpace.ViewSpace;
            }

            //check if there is a model around the location -> modify transform to be relative to the model
            List<Model> models = new List<Model>();

            // Models are searched only when a world position was found; otherwise the lists stay
            // empty and the pin stays in view space.
            if (pin.Space == Pin.PositionSpace.WorldSpace)
            {
                EntityCollection<Model> activeModels = sceneManager.ActiveView.Models;
                foreach (Model m in activeModels)
                {
                    if (m.State == EntityState.Visible)
                    {
                        switch (m.UnityModel.ModelType)
                        {
                            case ModelType.Real:
                            case ModelType.Virtual:
                                Bounds bounds = m.UnityModel.ObjectBounds.Bounds;
                                // Expand grows the size by the given amount, so each dimension
                                // becomes 1.1 times larger, e.g. size 2 becomes 2.2, or 0.1 more
                                // on each side.
                                bounds.Expand(bounds.size * 0.1f);
                                if (bounds.Contains(worldPosition))
                                {
                                    models.Add(m);
                                }
                                break;
                        }
                    }
                }
            }

            List<KeyValuePair<Model, Renderer>> modelRenderers = new List<KeyValuePair<Model, Renderer>>();

            foreach (Model m in models)
            {
                Renderer[] renderers = m.UnityModel.GameObject.GetComponentsInChildren<Renderer>();

                foreach (Renderer r in renderers)
                {
                    Bounds bounds = r.bounds;
                    bounds.Expand(bounds.size * 0.1f);
                    if (bounds.Contains(worldPosition))
                    {
                        modelRenderers.Add(new KeyValuePair<Model, Renderer>(m, r));
                    }
                }
            }

            if (modelRenderers.Count > 0)
            {
                // Sorted ascending by the length of the bounds diagonal, so the smallest renderer
                // containing the point wins.
                modelRenderers.Sort(delegate (KeyValuePair<Model, Renderer> a, KeyValuePair<Model, Renderer> b)
                {
                    return Comparer.Default.Compare(a.Value.bounds.size.magnitude, b.Value.bounds.size.magnitude);
                });

                KeyValuePair<Model, Renderer> first = modelRenderers[0];


                pin.Space = Pin.PositionSpace.ObjectSpace;
                pin.Model = first.Key;
                pin.Transform = first.Value.transform;
                // Stored local to the renderer's transform, so PinBehaviour keeps the pin on the
                // object when the object moves.
                pin.Position = pin.Transform.InverseTransformPoint(worldPosition);

                Log.InfoFormat("Pinned model id {0}, GameObject {1}", first.Key.Id, first.Value.name);
            }

            // Cleared so a later release does not try to stop a finished run; a stopped run never
            // reaches this line, but its handle is replaced on the next start.
            calculateWorldPositionCoroutine = null;
        }

        private void HandleSceneChanged(object sender, SceneChangedEventArgs e)
        {
            if (sceneManager.ActiveView != null)
            {
                ShowPin(sceneManager.ActiveView);
            }
        }

        private void HandleViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (sceneManager.ActiveView != null)
            {
                ShowPin(sceneManager.ActiveView);
            }
        }

        private void HandlePinDragEvent(object sender, PinDragEventArgs e)
        {
            // The pin is taken from the sending behaviour rather than from activePin.
            Pin pin = ((IPinBehaviour)sender).Pin;
            GestureState state = e.State;
            Vector2 normalizedScreenPosition = e.NormalizedPosition;

            // Gesture states other than Began, Update and Ended are ignored.
            switch (state)
            {
                case GestureState.Began:
                case GestureState.Update:
                    // While dragging, the pin follows the pointer in viewport space at z 0, drawn
                    // at 1.5 times its size until release.
                    pin.Space = Pin.PositionSpace.ViewSpace;
                    pin.Scale = 1.5f;
                    pin.Position = normalizedScreenPosition;
                    break;

                case GestureState.Ended:
                    pin.Scale = 1.0f;
                    // Only the latest release counts: a lookup still waiting from an earlier one
                    // is stopped first.
                    if(calculateWorldPositionCoroutine != null)
                    {
                        unityProvider.StopCoroutine(calculateWorldPositionCoroutine);
                    }

                    calculateWorldPositionCoroutine = unityProvider.StartCoroutine(CalculatePinPosition(pin, e.NormalizedPosition));
                    break;
            }
        }

    }
}
