// Stand-in for the Unity engine (UnityEngine.UI.IClipper): a component that clips UI graphics each frame.
namespace UnityEngine.UI
{
    public interface IClipper
    {
        void PerformClipping();
    }
}
