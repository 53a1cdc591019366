using UnityEngine;

/// <summary>
/// A chain of animated node transforms; a boss places its body parts on them, part i on node i.
/// </summary>
public class AnimNodes : MonoBehaviour
{
    [SerializeField] Transform[] m_nodes = new Transform[0];

    // Interface
    public int GetNumNodes()
    {
        return m_nodes.Length;
    }

    public Vector3 GetPosition(int index)
    {
        return m_nodes[index].position;
    }
}
