// Stand-in for the Unity engine: Mesh (only its local bounds, set by whoever builds it) and MeshFilter.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        // Instance id of the filter whose own copy m_mesh is (MeshFilter.mesh), 0 while shared.
        int m_meshOwner;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; m_meshOwner = 0; }
        }

        // As the engine: the first read gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null || m_meshOwner != GetInstanceID())
                {
                    Mesh copy = new Mesh();
                    if (m_mesh != null)
                    {
                        copy.name = m_mesh.name + " Instance";
                        copy.bounds = m_mesh.bounds;
                    }
                    m_mesh = copy;
                    m_meshOwner = GetInstanceID();
                }
                return m_mesh;
            }
            set { m_mesh = value; m_meshOwner = GetInstanceID(); }
        }
    }
}
