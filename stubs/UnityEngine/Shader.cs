// Stand-in for the Unity engine (UnityEngine.Shader): headless; Find gives the shader of that name (one object per
// name), PropertyToID gives stable ids for the process, global properties and keywords are kept (cleared by
// EngineHost.Reset). Nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Find never fails: a name with no shader yet gets a new Shader object, where Unity returns
    /// null for a shader it cannot find.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        static Shader()
        {
            EngineHost.Resetting += () =>
            {
                globals.Clear();
                globalKeywords.Clear();
            };
        }

        /// <summary>Blank placeholder for the scene loader.</summary>
        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            lock (shaders)
            {
                Shader shader;
                if (!shaders.TryGetValue(name, out shader) || !shader)
                {
                    shader = new Shader();
                    shader.name = name;
                    shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    id = idNames.Count;
                    ids[name] = id;
                    idNames.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (ids)
            {
                return id >= 0 && id < idNames.Count ? idNames[id] : "";
            }
        }

        public int renderQueue
        {
            // Every shader reports 2000, where Unity reports the queue the shader itself declares.
            get { return 2000; }
        }

        #region Global properties and keywords

        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = (Vector4)value; }
        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = (Vector4)value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { globals[nameID] = value; }

        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }

        #endregion
    }
}
