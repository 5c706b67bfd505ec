// Stand-in for the Unity engine (UnityEngine.Rendering.GraphicsDeviceType): the devices the project tells apart, Unity's values.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D9 = 1,
        Direct3D11 = 2,
        Null = 4,
        Metal = 16,
        Direct3D12 = 18
    }
}
