// Stand-in for the Unity engine: the host's display (no Unity counterpart), a text dump of what the UI shows.
// Root canvases come topmost first (overlay canvases above camera canvases, higher camera depth first, higher
// sorting order first, then later in the hierarchy first; a camera canvas shows only while its camera is enabled and
// sees its layer), each followed by its visible objects in hierarchy order, indented by depth. An object gets a line
// when it shows something: its Text in quotes, [button] / [button, disabled], [image: <sprite name>], another
// graphic's type and colour ([UILineRenderer #RRGGBB]), [toggle on/off], [input: "text"]; an object that shows nothing
// gets no line, its name prefixes its children's ("Panel/Title"), so every line gives the path to tap.
// Inactive objects, disabled canvases and CanvasGroups with alpha 0 hide their subtree; an object wholly above or
// below the screen (slid away) gets no line.
// The 3D objects that cameras show come among the canvases, by camera depth (EngineHost.Display3D.cs).
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>The visible UI as text; withRects adds each shown object's screen rectangle in pixels
        /// (left,bottom widthxheight).</summary>
        public static string DumpScreen(bool withRects = false)
        {
            List<GameObject> order = new List<GameObject>(SceneObjects());
            List<Canvas> canvases = new List<Canvas>();
            foreach (Canvas canvas in Canvas.enabledCanvases)
            {
                if (canvas.isRootCanvas && CameraShows(canvas))
                {
                    canvases.Add(canvas);
                }
            }
            canvases.Sort((a, b) =>
            {
                Camera cameraA = UIGeometry.CanvasCamera(a.transform);
                Camera cameraB = UIGeometry.CanvasCamera(b.transform);
                if ((cameraA == null) != (cameraB == null))
                {
                    return cameraA == null ? -1 : 1;
                }
                if (cameraA != null && cameraA.depth != cameraB.depth)
                {
                    return cameraB.depth.CompareTo(cameraA.depth);
                }
                return a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                    : order.IndexOf(b.gameObject).CompareTo(order.IndexOf(a.gameObject));
            });
            StringBuilder dump = new StringBuilder();
            List<KeyValuePair<float, GameObject>> roots3D = Shown3DRoots();
            int next3D = 0;
            foreach (Canvas canvas in canvases)
            {
                if (Hidden(canvas.gameObject))
                {
                    continue;
                }
                for (Camera camera = UIGeometry.CanvasCamera(canvas.transform); next3D < roots3D.Count && camera != null && roots3D[next3D].Key > camera.depth; next3D++)
                {
                    Dump3D(roots3D[next3D].Value, dump);
                }
                dump.Append(canvas.name).Append('\n');
                foreach (Transform child in canvas.transform)
                {
                    DumpObject(child, 1, "", withRects, dump);
                }
            }
            for (; next3D < roots3D.Count; next3D++)
            {
                Dump3D(roots3D[next3D].Value, dump);
            }
            return dump.ToString();
        }

        /// <summary>True unless the canvas is drawn by a camera that is off or does not see its layer.</summary>
        public static bool CameraShows(Canvas canvas)
        {
            Camera camera = UIGeometry.CanvasCamera(canvas.transform);
            return camera == null || (camera.isActiveAndEnabled && (camera.cullingMask & (1 << canvas.gameObject.layer)) != 0);
        }

        private static bool Hidden(GameObject gameObject)
        {
            Canvas canvas = gameObject.GetComponent<Canvas>();
            CanvasGroup group = gameObject.GetComponent<CanvasGroup>();
            return !gameObject.activeInHierarchy || (canvas != null && !canvas.enabled) || (group != null && group.enabled && group.alpha <= 0f);
        }

        private static void DumpObject(Transform transform, int depth, string prefix, bool withRects, StringBuilder dump)
        {
            GameObject gameObject = transform.gameObject;
            if (Hidden(gameObject))
            {
                return;
            }
            string shown = OffScreen(transform as RectTransform) ? "" : Describe(gameObject);
            if (shown.Length == 0)
            {
                foreach (Transform child in transform)
                {
                    DumpObject(child, depth, prefix + gameObject.name + "/", withRects, dump);
                }
                return;
            }
            dump.Append(' ', depth * 2).Append(prefix).Append(gameObject.name).Append(shown);
            RectTransform rect = transform as RectTransform;
            if (withRects && rect != null)
            {
                Vector3[] corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                Vector2 min = UIGeometry.WorldToScreen(rect, corners[0]);
                Vector2 max = UIGeometry.WorldToScreen(rect, corners[2]);
                dump.AppendFormat(" @({0},{1} {2}x{3})", Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y),
                    Mathf.RoundToInt(max.x - min.x), Mathf.RoundToInt(max.y - min.y));
            }
            dump.Append('\n');
            foreach (Transform child in transform)
            {
                DumpObject(child, depth + 1, "", withRects, dump);
            }
        }

        /// <summary>True for a UI object whose rectangle lies wholly above or below the screen (slid away, as the
        /// header in full screen); pages side by side in a scroll rect still get their lines.</summary>
        private static bool OffScreen(RectTransform rect)
        {
            if (rect == null)
            {
                return false;
            }
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector2 min = UIGeometry.WorldToScreen(rect, corners[0]);
            Vector2 max = UIGeometry.WorldToScreen(rect, corners[2]);
            return max.y < 0.5f || min.y > Screen.height - 0.5f;
        }

        private static string Describe(GameObject gameObject)
        {
            StringBuilder shown = new StringBuilder();
            Text text = gameObject.GetComponent<Text>();
            InputField parentField = gameObject.GetComponentInParent<InputField>();
            if (text != null && text.isActiveAndEnabled && text.color.a > 0f && text.text.Length > 0
                && (parentField == null || !parentField.isActiveAndEnabled || parentField.textComponent != text))
            {
                shown.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            }
            Image image = gameObject.GetComponent<Image>();
            if (image != null && image.isActiveAndEnabled && image.sprite != null && image.color.a > 0f)
            {
                shown.Append(" [image: ").Append(image.sprite.name).Append(']');
            }
            Graphic graphic = gameObject.GetComponent<Graphic>();
            if (graphic != null && !(graphic is Text || graphic is Image || graphic is RawImage) && graphic.isActiveAndEnabled && graphic.color.a > 0f)
            {
                Color32 color = graphic.color;
                shown.AppendFormat(" [{0} #{1:X2}{2:X2}{3:X2}]", graphic.GetType().Name, color.r, color.g, color.b);
            }
            Button button = gameObject.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled)
            {
                shown.Append(button.IsInteractable() ? " [button]" : " [button, disabled]");
            }
            Toggle toggle = gameObject.GetComponent<Toggle>();
            if (toggle != null && toggle.isActiveAndEnabled)
            {
                shown.Append(toggle.isOn ? " [toggle on]" : " [toggle off]");
            }
            InputField field = gameObject.GetComponent<InputField>();
            if (field != null && field.isActiveAndEnabled)
            {
                shown.Append(" [input: \"").Append(field.text).Append("\"]");
            }
            return shown.ToString();
        }
    }
}
