// Stand-in for the Unity engine (UnityEngine.Video.VideoPlayer): headless; nothing is decoded or shown. A video
// is prepared at the next frame (its length from the host: EngineHost.SetVideoLength / DefaultVideoLength; a
// missing local file is an error), plays by the frame clock at 30 frames a second, and at its end wraps when
// looping or stops, then raises loopPointReached. Its texture is a blank render texture of its size.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        [SerializeField] private string m_Url = "";
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private float m_PlaybackSpeed = 1f;

        private bool preparing;
        private bool playRequested;
        private RenderTexture ownTexture;

        static VideoPlayer()
        {
            EngineHost.FrameStarted += AdvanceAll;
        }

        public event EventHandler prepareCompleted;

        public new event EventHandler started;

        public event EventHandler loopPointReached;

        public event ErrorEventHandler errorReceived;

        #region Settings

        /// <summary>
        /// Only a URL source exists in this stub, whereas Unity's player can also play an assigned
        /// VideoClip.
        /// </summary>
        public string url
        {
            get { return m_Url; }
            set
            {
                Stop();
                m_Url = value;
            }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool isLooping
        {
            get { return m_Looping; }
            set { m_Looping = value; }
        }

        public VideoRenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public float playbackSpeed
        {
            get { return m_PlaybackSpeed; }
            set { m_PlaybackSpeed = value; }
        }

        public RenderTexture targetTexture { get; set; }

        #endregion

        #region State

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        public bool isPaused { get; private set; }

        /// <summary>
        /// Setting time or frame only stores the value. Unlike Unity, no seek happens and no
        /// seekCompleted event is raised.
        /// </summary>
        public double time { get; set; }

        public double length { get; private set; }

        public float frameRate
        {
            get { return 30f; }
        }

        public long frame
        {
            get { return (long)(time * frameRate); }
            set { time = value / (double)frameRate; }
        }

        public ulong frameCount
        {
            get { return (ulong)(length * frameRate); }
        }

        /// <summary>
        /// Once prepared, the size is fixed at 1280 by 720 for every video, whereas Unity reports
        /// the video's own dimensions.
        /// </summary>
        public uint width
        {
            get { return isPrepared ? 1280u : 0u; }
        }

        public uint height
        {
            get { return isPrepared ? 720u : 0u; }
        }

        /// <summary>The picture: the target texture when rendering to one, else a blank texture of the video's size.</summary>
        public Texture texture
        {
            get
            {
                if (!isPrepared)
                {
                    return null;
                }
                if (m_RenderMode == VideoRenderMode.RenderTexture && targetTexture != null)
                {
                    return targetTexture;
                }
                return ownTexture ?? (ownTexture = new RenderTexture((int)width, (int)height, 0));
            }
        }

        #endregion

        #region Control

        public void Prepare()
        {
            if (!isPrepared)
            {
                preparing = true;
            }
        }

        public void Play()
        {
            playRequested = true;
            isPaused = false;
            if (isPrepared)
            {
                StartPlaying();
            }
            else
            {
                Prepare();
            }
        }

        public void Pause()
        {
            playRequested = false;
            isPlaying = false;
            isPaused = true;
            Prepare();
        }

        /// <summary>Stops and frees the video: not prepared any more, time 0.</summary>
        public void Stop()
        {
            playRequested = false;
            preparing = false;
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0;
        }

        internal override void EngineEnable()
        {
            if (m_PlayOnAwake && !string.IsNullOrEmpty(m_Url))
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        private void StartPlaying()
        {
            if (!isPlaying)
            {
                isPlaying = true;
                Raise(started);
            }
        }

        #endregion

        #region Frame clock

        private static void AdvanceAll()
        {
            foreach (Behaviour behaviour in EngineHost.behaviours.ToArray())
            {
                VideoPlayer player = behaviour as VideoPlayer;
                if (player != null && player.isActiveAndEnabled)
                {
                    player.Advance();
                }
            }
        }

        private void Advance()
        {
            if (isPlaying)
            {
                time += Time.deltaTime * m_PlaybackSpeed;
                if (time >= length)
                {
                    if (m_Looping)
                    {
                        time = length > 0 ? time % length : 0;
                    }
                    else
                    {
                        time = length;
                        isPlaying = false;
                        playRequested = false;
                    }
                    Raise(loopPointReached);
                }
            }
            else if (preparing)
            {
                preparing = false;
                bool local = !m_Url.Contains("://") || m_Url.StartsWith("file://");
                if (local && !File.Exists(m_Url.StartsWith("file://") ? new Uri(m_Url).LocalPath : m_Url))
                {
                    playRequested = false;
                    ErrorEventHandler handler = errorReceived;
                    if (handler != null)
                    {
                        EngineHost.Call(() => handler(this, "Cannot read file " + m_Url));
                    }
                    return;
                }
                length = EngineHost.VideoLength(m_Url);
                isPrepared = true;
                Raise(prepareCompleted);
                if (playRequested)
                {
                    StartPlaying();
                }
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                EngineHost.Call(() => handler(this));
            }
        }

        #endregion
    }
}
