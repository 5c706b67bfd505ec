// Stand-in for the Unity engine (UnityEngine.Material): headless; a shader plus the property values set on it
// (floats and ints as floats, colors and vectors as Vector4, textures, matrices, texture scale/offset as the
// "<name>_ST" vector as Unity keeps them) and keywords. A property exists (HasProperty) once it holds a value:
// the shader's declared properties are not known, so a material made for a shader property gets it set first.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<int, object> values = new Dictionary<int, object>();
        private HashSet<string> keywords = new HashSet<string>();
        private int customRenderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            customRenderQueue = source.customRenderQueue;
            CopyPropertiesFromMaterial(source);
        }

        /// <summary>Blank placeholder for the scene loader: a Standard material.</summary>
        private Material() : this(Shader.Find("Standard"))
        {
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        /// <summary>The queue set on the material, else the shader's.</summary>
        public int renderQueue
        {
            get { return customRenderQueue >= 0 || shader == null ? customRenderQueue : shader.renderQueue; }
            set { customRenderQueue = value; }
        }

        internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.values = new Dictionary<int, object>(values);
            copy.keywords = new HashSet<string>(keywords);
            return copy;
        }

        public void CopyPropertiesFromMaterial(Material source)
        {
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        #region Properties

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return values.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetColor(string name, Color value) { SetVector(name, value); }
        public void SetColor(int nameID, Color value) { SetVector(nameID, value); }
        public Color GetColor(string name) { return GetVector(name); }
        public Color GetColor(int nameID) { return GetVector(nameID); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        public void SetMatrix(string name, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { values[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return GetMatrix(Shader.PropertyToID(name)); }
        public Matrix4x4 GetMatrix(int nameID) { return Get(nameID, Matrix4x4.identity); }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { Vector4 st = ST(nameID); SetST(nameID, new Vector4(st.x, st.y, value.x, value.y)); }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector4 st = ST(nameID); return new Vector2(st.z, st.w); }

        public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
        public void SetTextureScale(int nameID, Vector2 value) { Vector4 st = ST(nameID); SetST(nameID, new Vector4(value.x, value.y, st.z, st.w)); }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { return ST(nameID); }

        private Vector4 ST(int textureID)
        {
            return Get(Shader.PropertyToID(Shader.IDToName(textureID) + "_ST"), new Vector4(1f, 1f, 0f, 0f));
        }

        private void SetST(int textureID, Vector4 value)
        {
            values[Shader.PropertyToID(Shader.IDToName(textureID) + "_ST")] = value;
        }

        private T Get<T>(int nameID, T fallback)
        {
            object value;
            return values.TryGetValue(nameID, out value) && value is T ? (T)value : fallback;
        }

        #endregion

        #region Keywords

        /// <summary>
        /// A keyword is only recorded in this set and read back by IsKeywordEnabled; unlike Unity,
        /// enabling or disabling one selects no shader variant.
        /// </summary>
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        #endregion
    }
}
