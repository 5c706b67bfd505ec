// Stand-in for the Unity engine: the host's display of 3D objects (no Unity counterpart), part of the text dump of
// what is visible. Under each root object that holds any, the active objects outside canvases that an enabled
// camera of that root sees (their layer in its culling mask: a layer's objects are drawn by its own cameras) and
// that show something: a TextMesh's text in quotes,
// [image: <texture name>] for a renderer whose material has a texture, [button] for a collider with a click
// handler. Laid out as the UI dump (paths from the root object), placed among the root canvases by the depth of
// the topmost camera that sees them.
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>The root objects holding shown 3D objects, with the depth of the topmost camera that sees one
        /// of them, topmost first.</summary>
        private static List<KeyValuePair<float, GameObject>> Shown3DRoots()
        {
            List<KeyValuePair<float, GameObject>> roots = new List<KeyValuePair<float, GameObject>>();
            foreach (GameObject root in RootObjects)
            {
                float depth = float.NegativeInfinity;
                foreach (Transform transform in root.GetComponentsInChildren<Transform>())
                {
                    if (Describe3D(transform.gameObject).Length > 0)
                    {
                        depth = Mathf.Max(depth, RootCamera(transform.gameObject).depth);
                    }
                }
                if (!float.IsNegativeInfinity(depth))
                {
                    roots.Add(new KeyValuePair<float, GameObject>(depth, root));
                }
            }
            roots.Sort((a, b) => b.Key.CompareTo(a.Key));
            return roots;
        }

        private static void Dump3D(GameObject root, StringBuilder dump)
        {
            dump.Append(root.name).Append('\n');
            foreach (Transform child in root.transform)
            {
                DumpObject3D(child, 1, "", dump);
            }
        }

        private static void DumpObject3D(Transform transform, int depth, string prefix, StringBuilder dump)
        {
            GameObject gameObject = transform.gameObject;
            if (!gameObject.activeInHierarchy || gameObject.GetComponent<Canvas>() != null)
            {
                return;
            }
            string shown = Describe3D(gameObject);
            if (shown.Length > 0)
            {
                dump.Append(' ', depth * 2).Append(prefix).Append(gameObject.name).Append(shown).Append('\n');
            }
            foreach (Transform child in transform)
            {
                DumpObject3D(child, shown.Length > 0 ? depth + 1 : depth, shown.Length > 0 ? "" : prefix + gameObject.name + "/", dump);
            }
        }

        /// <summary>The topmost enabled camera under the object's root object that sees the object's layer.</summary>
        private static Camera RootCamera(GameObject gameObject)
        {
            Camera seeing = null;
            foreach (Camera camera in gameObject.transform.root.GetComponentsInChildren<Camera>())
            {
                if (camera.enabled && (camera.cullingMask & (1 << gameObject.layer)) != 0 && (seeing == null || camera.depth > seeing.depth))
                {
                    seeing = camera;
                }
            }
            return seeing;
        }

        private static string Describe3D(GameObject gameObject)
        {
            if (RootCamera(gameObject) == null || gameObject.GetComponentInParent<Canvas>() != null)
            {
                return "";
            }
            StringBuilder shown = new StringBuilder();
            TextMesh textMesh = gameObject.GetComponent<TextMesh>();
            if (textMesh != null && textMesh.text.Length > 0)
            {
                shown.Append(" \"").Append(textMesh.text.Replace("\n", "\\n")).Append('"');
            }
            Renderer renderer = gameObject.GetComponent<Renderer>();
            Texture texture = renderer != null && renderer.enabled && renderer.sharedMaterial != null ? renderer.sharedMaterial.mainTexture : null;
            if (texture != null)
            {
                shown.Append(" [image: ").Append(texture.name).Append(']');
            }
            Collider collider = gameObject.GetComponent<Collider>();
            if (collider != null && collider.enabled && gameObject.GetComponent<IPointerClickHandler>() != null)
            {
                shown.Append(" [button]");
            }
            return shown.ToString();
        }
    }
}
