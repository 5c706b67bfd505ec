// Stand-in for the Unity engine (UnityEngine.Video.VideoSource): Unity's values.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }
}
