// Stand-in for the Unity engine (UnityEngine.AssetBundle): headless; any file loads as a bundle whose assets are
// blank placeholder GameObjects (outside the scene) named after the asset. Which assets a bundle holds:
// - a zip archive: one asset per file entry, named by the entry's path;
// - a text file (UTF-8, no NUL byte): one asset per non-empty line, "<name> [box=<x>/<y>/<z>] [clips=<a>,<b>]
//   [component=<type>]", the words after the name standing in for the art: box gives the placeholder a MeshRenderer
//   (a Standard material) over a mesh of that size standing on its origin; clips an Animation with those clips, each
//   taking 1 s (it moves the material's float of the clip's name from 0 to 1); component adds the script of that
//   full type name, its empty references to components of the placeholder set to those;
// - anything else (a real Unity bundle included): one asset named after the file (without extension), or
//   "asset" when loaded from memory.
// GetAllAssetNames gives the names in lower case, as Unity does; LoadAsset finds an asset by its full name or
// its file name without extension, ignoring case, and gives the same object each time until Unload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<string> assetNames;
        private readonly Dictionary<string, string[]> placeholders;
        private readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        private AssetBundle(List<string> assetNames, Dictionary<string, string[]> placeholders)
        {
            this.assetNames = assetNames;
            this.placeholders = placeholders;
        }

        #region Loading bundles

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle bundle = FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return FromBytes(binary, "asset");
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(LoadFromMemory(binary));
        }

        private static AssetBundle FromBytes(byte[] data, string fallbackName)
        {
            List<string> names = new List<string>();
            Dictionary<string, string[]> placeholders = new Dictionary<string, string[]>();
            if (data.Length > 4 && data[0] == 'P' && data[1] == 'K' && data[2] == 3 && data[3] == 4)
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (!entry.FullName.EndsWith("/"))
                        {
                            names.Add(entry.FullName);
                        }
                    }
                }
            }
            else if (Array.IndexOf(data, (byte)0) < 0 && IsUtf8(data))
            {
                foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
                {
                    string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 0)
                    {
                        names.Add(words[0]);
                        placeholders[words[0]] = words;
                    }
                }
            }
            else
            {
                names.Add(fallbackName);
            }
            return new AssetBundle(names, placeholders);
        }

        private static bool IsUtf8(byte[] data)
        {
            try
            {
                new UTF8Encoding(false, true).GetString(data);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion

        #region Assets

        public string[] GetAllAssetNames()
        {
            return assetNames.ConvertAll(n => n.ToLowerInvariant()).ToArray();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        /// <summary>The asset of that name as the type (a component of the placeholder for component types), or null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            foreach (string assetName in assetNames)
            {
                if (string.Equals(assetName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(assetName), name, StringComparison.OrdinalIgnoreCase))
                {
                    return As(Asset(assetName), type);
                }
            }
            return null;
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets(typeof(Object));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o);
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> assets = new List<Object>();
            foreach (string assetName in assetNames)
            {
                Object asset = As(Asset(assetName), type);
                if (asset != null)
                {
                    assets.Add(asset);
                }
            }
            return assets.ToArray();
        }

        private GameObject Asset(string assetName)
        {
            GameObject asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = new GameObject(Path.GetFileNameWithoutExtension(assetName), true);
                string[] words;
                if (placeholders.TryGetValue(assetName, out words))
                {
                    StandIn(asset, words);
                }
                loaded[assetName] = asset;
            }
            return asset;
        }

        /// <summary>Gives a placeholder the parts the words of its line name (see the top of the file).</summary>
        private static void StandIn(GameObject asset, string[] words)
        {
            foreach (string word in words)
            {
                string[] pair = word.Split('=');
                if (pair[0] == "box" && pair.Length == 2)
                {
                    string[] size = pair[1].Split('/');
                    Vector3 extent = new Vector3(Number(size[0]), Number(size[1]), Number(size[2]));
                    Mesh mesh = new Mesh();
                    mesh.name = asset.name;
                    mesh.bounds = new Bounds(new Vector3(0f, extent.y / 2f, 0f), extent);
                    asset.AddComponent<MeshFilter>().sharedMesh = mesh;
                    asset.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                }
                else if (pair[0] == "clips" && pair.Length == 2)
                {
                    Animation animation = asset.AddComponent<Animation>();
                    foreach (string clipName in pair[1].Split(','))
                    {
                        AnimationClip clip = new AnimationClip();
                        clip.name = clipName;
                        clip.legacy = true;
                        clip.SetCurve("", typeof(Renderer), "material." + clipName, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                        animation.AddClip(clip, clipName);
                    }
                }
                else if (pair[0] == "component" && pair.Length == 2)
                {
                    Component script = asset.AddComponent(ScriptType(pair[1]));
                    foreach (FieldInfo field in SerializedData.Fields(script.GetType()))
                    {
                        if (typeof(Component).IsAssignableFrom(field.FieldType) && field.GetValue(script) == null)
                        {
                            field.SetValue(script, asset.GetComponent(field.FieldType));
                        }
                    }
                }
            }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static Type ScriptType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException("The asset bundle names an unknown script: " + fullName);
        }

        private static Object As(GameObject asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            return typeof(Component).IsAssignableFrom(type) ? asset.GetComponent(type) : null;
        }

        /// <summary>Frees the bundle; with true, the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (GameObject asset in loaded.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            loaded.Clear();
            destroyed = true;
        }

        #endregion
    }
}
