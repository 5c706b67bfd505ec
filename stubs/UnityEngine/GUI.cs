// Stand-in for the Unity engine (UnityEngine.GUI): the immediate-mode GUI, headless. The player loop calls OnGUI
// once a frame, after the cameras have rendered; controls draw nothing and read the frame's touches (GUI rects in
// pixels from the top left): a button is pressed in the frame a finger that went down inside it is lifted inside
// it, a slider takes the value under a finger that went down inside it.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Ended && position.Contains(ToGui(touch.rawPosition)) && position.Contains(ToGui(touch.position)))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            foreach (Touch touch in Input.touches)
            {
                if (position.Contains(ToGui(touch.rawPosition)))
                {
                    value = Mathf.Lerp(leftValue, rightValue, Mathf.InverseLerp(position.xMin, position.xMax, touch.position.x));
                }
            }
            return value;
        }

        /// <summary>Calls OnGUI on every started, active and enabled script.</summary>
        internal static void CallOnGUI()
        {
            foreach (Behaviour behaviour in EngineHost.behaviours.ToArray())
            {
                MonoBehaviour script = behaviour as MonoBehaviour;
                if (script != null && script.started && script.isActiveAndEnabled)
                {
                    script.SendEngineMessage("OnGUI");
                }
            }
        }

        /// <summary>A screen point (pixels from the bottom left) in GUI coordinates.</summary>
        private static Vector2 ToGui(Vector2 screenPosition)
        {
            return new Vector2(screenPosition.x, Screen.height - screenPosition.y);
        }
    }
}
