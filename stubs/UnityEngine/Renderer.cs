// Stand-in for the Unity engine (UnityEngine.Renderer): headless; holds its shared materials (serialized, so
// Instantiate copies them); material/materials give copies owned by this renderer, made once on first use as
// Unity does; bounds are the world box of the mesh on the object (a point at the position without one).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private HashSet<Material> instances = new HashSet<Material>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        /// <summary>The first material as this renderer's own copy.</summary>
        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        /// <summary>All materials as this renderer's own copies.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Own(i);
                }
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        private Material Own(int index)
        {
            Material shared = m_Materials[index];
            if (shared != null && !instances.Contains(shared))
            {
                Material copy = new Material(shared);
                copy.name = shared.name + " (Instance)";
                instances.Add(copy);
                m_Materials[index] = copy;
            }
            return m_Materials[index];
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        /// <summary>World box around a local box's eight corners.</summary>
        internal static Bounds TransformBounds(Bounds local, Matrix4x4 toWorld)
        {
            Bounds world = new Bounds(toWorld.MultiplyPoint3x4(local.center), Vector3.zero);
            Vector3 e = local.extents;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                world.Encapsulate(toWorld.MultiplyPoint3x4(corner));
            }
            return world;
        }
    }
}
