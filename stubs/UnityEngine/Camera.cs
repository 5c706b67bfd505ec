// Stand-in for the Unity engine (UnityEngine.Camera): headless; keeps its settings, computes its matrices (view
// space looks down -z, projection as Unity's from field of view, aspect and clip planes until one is set) and
// converts points between world, viewport and screen. Every enabled camera renders once a frame after LateUpdate
// (by depth): rendering draws nothing, it sends OnPreCull, OnPreRender and OnPostRender to the enabled behaviours
// on the camera's object, OnWillRenderObject between the first two to those on each object it renders (an active,
// enabled renderer on a layer in its culling mask) and OnRenderObject before OnPostRender to every enabled
// behaviour. Command buffers and replacement shaders are kept, not run.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Depth;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackGroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);

        private float awakeFieldOfView = 60f;
        private float? customAspect;
        private Matrix4x4? customProjection;
        private readonly List<KeyValuePair<CameraEvent, CommandBuffer>> commandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();
        private Shader replacementShader;
        private string replacementTag;

        static Camera()
        {
            EngineHost.AfterLateUpdate += RenderAll;
        }

        internal override void EngineAwake()
        {
            awakeFieldOfView = m_FieldOfView;
        }

        #region Cameras

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Enabled())
                {
                    if (camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get { return Enabled().ToArray(); }
        }

        private static List<Camera> Enabled()
        {
            List<Camera> cameras = new List<Camera>();
            foreach (Behaviour behaviour in EngineHost.behaviours)
            {
                Camera camera = behaviour as Camera;
                if (camera != null && camera.isActiveAndEnabled)
                {
                    cameras.Add(camera);
                }
            }
            return cameras;
        }

        private static void RenderAll()
        {
            List<Camera> cameras = Enabled();
            cameras.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
            foreach (Camera camera in cameras)
            {
                if (camera.isActiveAndEnabled)
                {
                    camera.Render();
                }
            }
        }

        /// <summary>Renders the camera: draws nothing, sends OnPreCull, OnPreRender and OnPostRender (each to every
        /// enabled behaviour on its object, in that order), OnWillRenderObject and OnRenderObject as Unity does.</summary>
        public void Render()
        {
            foreach (string message in new[] { "OnPreCull", "OnWillRenderObject", "OnPreRender", "OnRenderObject", "OnPostRender" })
            {
                foreach (Component component in Receivers(message))
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.isActiveAndEnabled)
                    {
                        behaviour.SendEngineMessage(message);
                    }
                }
            }
        }

        /// <summary>Who gets a render message: OnWillRenderObject the components on each object the camera renders
        /// (an active, enabled renderer on a layer in its culling mask), OnRenderObject every behaviour, the others
        /// the components on the camera's object.</summary>
        private List<Component> Receivers(string message)
        {
            if (message == "OnRenderObject")
            {
                return new List<Component>(EngineHost.behaviours.ToArray());
            }
            if (message != "OnWillRenderObject")
            {
                return new List<Component>(gameObject.components);
            }
            List<Component> receivers = new List<Component>();
            foreach (Behaviour behaviour in EngineHost.behaviours)
            {
                Renderer renderer = behaviour.isActiveAndEnabled ? behaviour.GetComponent<Renderer>() : null;
                if (renderer != null && renderer.enabled && (m_CullingMask & (1 << behaviour.gameObject.layer)) != 0)
                {
                    receivers.Add(behaviour);
                }
            }
            return receivers;
        }

        #endregion

        #region Settings

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        /// <summary>Back to the field of view the camera had when it awoke.</summary>
        public void ResetFieldOfView()
        {
            m_FieldOfView = awakeFieldOfView;
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackGroundColor; }
            set { m_BackGroundColor = value; }
        }

        /// <summary>Viewport rectangle in normalized coordinates.</summary>
        public Rect rect
        {
            get { return m_NormalizedViewPortRect; }
            set { m_NormalizedViewPortRect = value; }
        }

        public RenderTexture targetTexture { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = m_NormalizedViewPortRect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        /// <summary>Width over height: the one set, else the pixel rectangle's.</summary>
        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return customAspect ?? (r.height > 0f ? r.width / r.height : 1f);
            }
            set { customAspect = value; }
        }

        public void ResetAspect()
        {
            customAspect = null;
        }

        /// <summary>Copies the other camera's settings, its position, rotation and layer.</summary>
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_Depth = other.m_Depth;
            m_CullingMask = other.m_CullingMask;
            m_ClearFlags = other.m_ClearFlags;
            m_BackGroundColor = other.m_BackGroundColor;
            m_NormalizedViewPortRect = other.m_NormalizedViewPortRect;
            customAspect = other.customAspect;
            customProjection = other.customProjection;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.RemoveAll(pair => pair.Key == evt && pair.Value == buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return commandBuffers.FindAll(pair => pair.Key == evt).ConvertAll(pair => pair.Value).ToArray();
        }

        #endregion

        #region Matrices and conversions

        /// <summary>The projection set, else computed from the field of view (or orthographic size), aspect and
        /// clip planes (OpenGL convention, as Unity's).</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue)
                {
                    return customProjection.Value;
                }
                if (!m_Orthographic)
                {
                    return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
                }
                float top = m_OrthographicSize;
                float right = top * aspect;
                float deltaZ = m_FarClipPlane - m_NearClipPlane;
                return new Matrix4x4
                {
                    m00 = 1f / right,
                    m11 = 1f / top,
                    m22 = -2f / deltaZ,
                    m23 = -(m_FarClipPlane + m_NearClipPlane) / deltaZ,
                    m33 = 1f
                };
            }
            set { customProjection = value; }
        }

        public void ResetProjectionMatrix()
        {
            customProjection = null;
        }

        /// <summary>World to view space: the camera's position and rotation, with z negated (view space looks down -z).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        /// <summary>Viewport x and y in 0..1, z the distance in front of the camera in world units.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + viewport.x * r.width, r.y + viewport.y * r.height, viewport.z);
        }

        /// <summary>The world point at the viewport position, position.z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 near;
            Vector3 far;
            Unproject(position, out near, out far);
            float t = far.z == near.z ? 0f : (-position.z - near.z) / (far.z - near.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        /// <summary>Ray from the near plane through the viewport position.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near;
            Vector3 far;
            Unproject(position, out near, out far);
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 origin = toWorld.MultiplyPoint3x4(near);
            return new Ray(origin, toWorld.MultiplyPoint3x4(far) - origin);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewport(position));
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>View-space points on the near and far planes under a viewport position.</summary>
        private void Unproject(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 inverse = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f;
            float y = viewport.y * 2f - 1f;
            near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
            far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
        }

        #endregion
    }
}
