// Stand-in for the Unity engine: BoxCollider (a box around center, of size, in the object's space).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        Vector3 m_center = Vector3.zero;
        Vector3 m_size = Vector3.one;

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 size { get { return m_size; } set { m_size = value; } }

        internal override PhysicsShape GetShape()
        {
            return WorldBox(m_center, m_size * 0.5f);
        }
    }
}
