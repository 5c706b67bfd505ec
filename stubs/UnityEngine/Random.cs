// Stand-in for the Unity engine (UnityEngine.Random).
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static float value
        {
            get { return (float)Generator.NextDouble(); }
        }
    }
}
