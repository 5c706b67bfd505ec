// Stand-in for the Unity engine: the host's touch screen (no Unity counterpart). A gesture aims at an active object
// named by its path from a scene root ("Root/Child/Grandchild") and runs through the player loop, one frame per step
// (press, moves, release): the fingers appear in Input.touches (fingerId from 0, positions in screen pixels) and the
// EventSystem hits the named object with them. The pointer starts at the centre of the object's screen rectangle
// (UI under a canvas) or at its screen point in the camera that shows it.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Distance of each pinch finger from the centre at the start, in pixels.</summary>
        private const float PinchRadius = 100f;

        private static readonly Dictionary<int, GameObject> touchTargets = new Dictionary<int, GameObject>();
        private static Touch[] pendingTouches;
        private static GameObject scrollTarget;
        private static Vector2 scrollDelta;
        private static bool inputHooked;

        #region Gestures

        /// <summary>One finger down in one frame and up in the next, on the object.</summary>
        public static bool Tap(string path)
        {
            return Tap(FindTarget(path));
        }

        public static bool Tap(GameObject target)
        {
            return Tap(target, 1);
        }

        /// <summary>One finger down and up on a UI object at a point of its screen rectangle (0/0 its bottom left
        /// corner, 1/1 its top right one); elsewhere on other objects.</summary>
        public static bool Tap(GameObject target, Vector2 pointInRect)
        {
            RectTransform rect = target == null ? null : target.transform as RectTransform;
            if (rect == null || target.GetComponentInParent<Canvas>() == null)
            {
                return Tap(target);
            }
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector2 min = UIGeometry.WorldToScreen(rect, corners[0]);
            Vector2 point = min + Vector2.Scale(UIGeometry.WorldToScreen(rect, corners[2]) - min, pointInRect);
            RunTouches(target, 1, new[] { new[] { point, point } });
            return true;
        }

        /// <summary>One finger down and up at a screen point (pixels from the bottom left) aimed at no object: the
        /// EventSystem hits nothing, the immediate-mode GUI (OnGUI) sees it.</summary>
        public static void Tap(Vector2 screenPosition)
        {
            RunTouches(null, 1, new[] { new[] { screenPosition, screenPosition } });
        }

        /// <summary>Two taps with a frame between them; the second has tapCount 2.</summary>
        public static bool DoubleTap(string path)
        {
            return DoubleTap(FindTarget(path));
        }

        public static bool DoubleTap(GameObject target)
        {
            if (!Tap(target, 1))
            {
                return false;
            }
            Step();
            return Tap(target, 2);
        }

        /// <summary>One finger down on the object, moved by screenDelta in equal steps over the frames, then up.</summary>
        public static bool Drag(string path, Vector2 screenDelta, int frames)
        {
            return Drag(FindTarget(path), screenDelta, frames);
        }

        public static bool Drag(GameObject target, Vector2 screenDelta, int frames)
        {
            if (target == null)
            {
                return false;
            }
            Vector2 start = ScreenPoint(target);
            RunTouches(target, 1, new[] { Line(start, start + screenDelta, frames) });
            return true;
        }

        /// <summary>Two fingers on either side of the object's screen point, moving apart (factor above 1) or
        /// together (below 1) in equal steps over the frames until their distance is factor times the start one.</summary>
        public static bool Pinch(string path, float factor, int frames)
        {
            return Pinch(FindTarget(path), factor, frames);
        }

        public static bool Pinch(GameObject target, float factor, int frames)
        {
            if (target == null)
            {
                return false;
            }
            Vector2 center = ScreenPoint(target);
            Vector2 start = new Vector2(PinchRadius, 0f);
            Vector2 end = start * factor;
            RunTouches(target, 1, new[] { Line(center - start, center - end, frames), Line(center + start, center + end, frames) });
            return true;
        }

        /// <summary>A scroll (mouse wheel) over the object during the next frame.</summary>
        public static bool Scroll(string path, Vector2 delta)
        {
            GameObject target = FindTarget(path);
            if (target == null)
            {
                return false;
            }
            scrollTarget = target;
            scrollDelta = delta;
            Step();
            scrollTarget = null;
            return true;
        }

        /// <summary>Types into the InputField of the object: its text becomes the given text, then editing ends
        /// (onValueChanged, then onEndEdit); then one frame runs. False if there is no active, interactable field.</summary>
        public static bool EnterText(string path, string text)
        {
            return EnterText(FindTarget(path), text);
        }

        public static bool EnterText(GameObject target, string text)
        {
            InputField field = target == null ? null : target.GetComponent<InputField>();
            if (field == null || !field.IsActive() || !field.IsInteractable())
            {
                return false;
            }
            Call(() => field.Type(text));
            Step();
            return true;
        }

        #endregion

        #region Engine side

        /// <summary>An active object by its path from a scene root, or null.</summary>
        internal static GameObject FindTarget(string path)
        {
            return GameObject.Find("/" + path.Trim('/'));
        }

        /// <summary>The object the finger's gesture aims at (null when no gesture uses that finger).</summary>
        internal static GameObject TouchTarget(int fingerId)
        {
            GameObject target;
            return touchTargets.TryGetValue(fingerId, out target) ? target : null;
        }

        internal static bool TakeScroll(out GameObject target, out Vector2 delta)
        {
            target = scrollTarget;
            delta = scrollDelta;
            scrollTarget = null;
            return target != null;
        }

        /// <summary>Where a pointer on the object starts: the centre of its rectangle (UI under a canvas), else its
        /// screen point in the highest camera that shows its layer, else the screen centre.</summary>
        internal static Vector2 ScreenPoint(GameObject target)
        {
            RectTransform rect = target.transform as RectTransform;
            if (rect != null && target.GetComponentInParent<Canvas>() != null)
            {
                return UIGeometry.ScreenCenter(rect);
            }
            Camera camera = UIGeometry.SeeingCamera(target);
            if (camera != null)
            {
                return camera.WorldToScreenPoint(target.transform.position);
            }
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }

        /// <summary>Points of a straight move: start, then frames equal steps to end, then end again (release).</summary>
        private static Vector2[] Line(Vector2 start, Vector2 end, int frames)
        {
            frames = Math.Max(1, frames);
            Vector2[] points = new Vector2[frames + 2];
            for (int i = 0; i <= frames; i++)
            {
                points[i] = Vector2.Lerp(start, end, i / (float)frames);
            }
            points[frames + 1] = end;
            return points;
        }

        private static bool Tap(GameObject target, int tapCount)
        {
            if (target == null)
            {
                return false;
            }
            Vector2 point = ScreenPoint(target);
            RunTouches(target, tapCount, new[] { new[] { point, point } });
            return true;
        }

        /// <summary>Runs one frame per point: each finger begins at its first point, moves through the middle
        /// ones and ends at its last.</summary>
        private static void RunTouches(GameObject target, int tapCount, Vector2[][] fingers)
        {
            if (!inputHooked)
            {
                inputHooked = true;
                FrameStarted += PublishTouches;
                Resetting += () =>
                {
                    touchTargets.Clear();
                    pendingTouches = null;
                    scrollTarget = null;
                    Input.SetTouches(new Touch[0]);
                };
            }
            for (int finger = 0; finger < fingers.Length; finger++)
            {
                touchTargets[finger] = target;
            }
            int frames = fingers[0].Length;
            for (int i = 0; i < frames; i++)
            {
                Touch[] touches = new Touch[fingers.Length];
                for (int finger = 0; finger < fingers.Length; finger++)
                {
                    Vector2 position = fingers[finger][i];
                    Vector2 previous = i == 0 ? position : fingers[finger][i - 1];
                    Touch touch = new Touch();
                    touch.fingerId = finger;
                    touch.position = position;
                    touch.rawPosition = fingers[finger][0];
                    touch.deltaPosition = position - previous;
                    touch.deltaTime = i == 0 ? 0f : FrameDuration;
                    touch.tapCount = tapCount;
                    touch.phase = i == 0 ? TouchPhase.Began : i == frames - 1 ? TouchPhase.Ended
                        : position == previous ? TouchPhase.Stationary : TouchPhase.Moved;
                    touches[finger] = touch;
                }
                pendingTouches = touches;
                Step();
            }
            touchTargets.Clear();
        }

        private static void PublishTouches()
        {
            Input.SetTouches(pendingTouches ?? new Touch[0]);
            pendingTouches = null;
        }

        #endregion
    }
}
