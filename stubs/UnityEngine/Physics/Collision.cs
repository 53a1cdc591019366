// Stand-in for the Unity engine: Collision (what OnCollisionEnter/Stay/Exit receive: the other collider and the contacts).
namespace UnityEngine
{
    public class Collision
    {
        Collider m_Collider;
        ContactPoint[] m_Contacts;
        Vector3 m_RelativeVelocity;

        internal Collision(Collider other, ContactPoint[] contacts, Vector3 relativeVelocity)
        {
            m_Collider = other;
            m_Contacts = contacts;
            m_RelativeVelocity = relativeVelocity;
        }

        public Collider collider { get { return m_Collider; } }
        /// <summary>
        /// Returns the same array on every read; Unity's contacts builds a new array for each call.
        /// </summary>
        public ContactPoint[] contacts { get { return m_Contacts; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }
}
