// Stand-in for the Unity engine: Renderer and MeshRenderer (materials and bounds; nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_materials = new Material[0];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { m_materials = new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // As the engine: reading material(s) replaces each shared material with this renderer's own copy, once.
        public Material material
        {
            get
            {
                OwnMaterials();
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                OwnMaterials();
                return sharedMaterials;
            }
            set { sharedMaterials = value; }
        }

        // World box: the text's box for a TextMesh, else the MeshFilter's mesh bounds, scaled and moved by the
        // transform (rotation ignored); empty at the position while disabled or without either.
        public Bounds bounds
        {
            get
            {
                Bounds local = new Bounds(Vector3.zero, Vector3.zero);
                if (m_enabled && gameObject.activeInHierarchy)
                {
                    TextMesh text = GetComponent<TextMesh>();
                    MeshFilter filter = GetComponent<MeshFilter>();
                    if (text != null)
                    {
                        local = text.LocalBounds();
                    }
                    else if (filter != null && filter.sharedMesh != null)
                    {
                        local = filter.sharedMesh.bounds;
                    }
                }
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, scale);
                size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
                return new Bounds(transform.position + Vector3.Scale(local.center, scale), size);
            }
        }

        void OwnMaterials()
        {
            int id = GetInstanceID();
            for (int i = 0; i < m_materials.Length; ++i)
            {
                Material shared = m_materials[i];
                if (shared != null && shared.m_instanceOf != id)
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    copy.m_instanceOf = id;
                    m_materials[i] = copy;
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
