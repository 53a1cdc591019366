using UnityEngine;

/// <summary>
/// Forces z to a fixed depth each frame.
/// </summary>
public class DepthOverride : MonoBehaviour
{
	//VARIABLES
	[SerializeField] float m_depth = 0f; //values less than 0 should be the expected result (further back)
	
	//CACHE
    Transform m_transform = null;
    
    //SPAWN FUNCTIONS
    void OnSpawn()
    {
        // m_transform is set in Start before this call, so OnSpawn must not run earlier.
        m_transform.position = ExtentionMethods.WithZ((Vector2)transform.position, m_depth);
    }
    
    //UNITY FUNCTIONS
    void Start()
    {
        m_transform = transform;
        OnSpawn();
    }

    void Update()
    {
        //check I haven't been messed up
        if (!Utils.Approximately(m_transform.position.z, m_depth, 0.001f))
        {
            m_transform.position = ExtentionMethods.WithZ((Vector2)m_transform.position, m_depth);
        }
    }
}
