// Stand-in for the Unity engine (UnityEngine.GUI): the immediate-mode GUI; headless, OnGUI is never called, so
// controls show nothing and are never pressed.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return value;
        }
    }
}
