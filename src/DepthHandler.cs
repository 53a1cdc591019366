using UnityEngine;

/// <summary>
/// Sets z from the object's height relative to the camera, so lower sprites draw in front.
/// </summary>
public class DepthHandler : MonoBehaviour
{
	//Constants
	private static readonly float DEPTH_TOP = 5f; //depth when top of the screen.
	private static readonly float DEPTH_BOTTOM = -5f; //depth when bottom of the screen.
	private static readonly float SCREEN_HEIGHT = 500f; //new screen height used for depth changing logic.
	/// <summary>
	/// For example a y of 0 relative to the camera gives (0 + 250) / 500 = 0.5, so the depth term
	/// is 0 and the initial z stays as it was.
	/// </summary>
	private static readonly float SCREEN_HEIGHT_INV = 1f / SCREEN_HEIGHT; //new screen height used for depth changing logic.
	private static readonly float SCREEN_BOTTOM = -SCREEN_HEIGHT * 0.5f; //new screen height used for depth changing logic.
	
	//VARIABLES
	//adjustables
	public float m_heightOffset = 0f; //allows verticle offset of the depth, so you can change the 'center point' of the screen adjusted for depth, quite a hack, but necessary.
	
	//internal
	private Transform m_transform = null;
	private float m_initialZ = 0f;
	private bool m_setInitial = false;
	private float m_finalHeightOffset = 0f;
    private CameraMain m_cameraMain = null;
    private Transform m_depthReferenceTransform = null;
	private float m_overrideZ = 0f;
	
	//SPAWN FUNCTIONS
    public void SetDepthReferenceTransform(Transform depthReferenceTransform)
    {
        m_depthReferenceTransform = depthReferenceTransform;
    }

	/// <summary>
	/// Pool reset; the initial z is re-captured on the next PreSpawn.
	/// </summary>
	private void Recycle(GameObject prefab)
	{
		//reset
		m_initialZ = 0f;
		m_finalHeightOffset = m_heightOffset;
		m_setInitial = false;
	}
	
	private void Awake()
	{
		m_transform = transform;
		
		PreSpawn();
	}
	
	private void Start()
	{
		OnSpawn();
	}
	
	private void PreSpawn()
	{
		// The authored z is captured only once, so later depth changes don't become the new base.
		if (m_setInitial ==  false)
		{
			m_initialZ = m_transform.position.z;
			m_setInitial = true;	
        }

        if (m_depthReferenceTransform == null)
        {
            // Defaults to measuring its own height.
            m_depthReferenceTransform = m_transform;
        }
    }
	
	private void OnSpawn()
	{
		//just in case.
		if (m_finalHeightOffset == 0)
		{
			m_finalHeightOffset = m_heightOffset;
		}
		
		//reset cache'd references
		m_cameraMain = null;
		
		//apply position
		Update();
	}
	
	//FUNCTIONS
	private void Update()
	{
        if (m_cameraMain == null)
        {
            if (SystemLevel.GetCamera() != null)
            {
                m_cameraMain = SystemLevel.GetCamera();
            }

            //need to return out if we don't have a valid ref.
            if (m_cameraMain == null)
            {
                return;
            }
        }

        // A nonzero override z replaces the computed depth. Because of that, an override of
        // exactly 0 can't be set and means no override.
        float z = (m_overrideZ != 0f ? m_overrideZ : m_initialZ + Mathf.Lerp(DEPTH_BOTTOM, DEPTH_TOP, Mathf.Clamp01((m_depthReferenceTransform.position.y + m_finalHeightOffset - m_cameraMain.GetPosForDepthHandler().y - SCREEN_BOTTOM) * SCREEN_HEIGHT_INV)));
		// Height is read from the reference transform, but z is written to this transform.
		if (!Utils.Approximately(m_depthReferenceTransform.position.z, z, 0.001f))
		{
			int XDiff = (int)(m_cameraMain.GetPosForDepthHandler().x - m_depthReferenceTransform.position.x);

			// Objects more than 250 units off the camera in x, or 180 in y, keep their z.
			if(XDiff < -250 || XDiff > 250)
			{
				return;
			}
			
			int YDiff = (int)(m_cameraMain.GetPosForDepthHandler().y - m_depthReferenceTransform.position.y);
			
			if(YDiff < -180 || YDiff > 180)
			{
				return;
			}


		    // Only z changes; x and y are left as they are.
		    m_transform.position = new Vector3(m_transform.position.x, m_transform.position.y, z);
		}    
	}
	
	//EVENT FUNCTIONS
    private void AnimDepth(float heightOffset)
    {
        m_finalHeightOffset = heightOffset;
	
		Update();
    }

    private void AnimDepthReset()
    {
		m_finalHeightOffset = m_heightOffset;
		
		Update();
	}
	
	private void AnimSetZ(float z)
    {
        m_overrideZ = z;
	
		Update();
    }

    private void AnimResetZ()
    {
		m_overrideZ = 0f;
		
		Update();
	}

    private void MsgAddDepthOverride(float heightOffset)
    {
        // Adds to the current offset rather than replacing it, so repeated messages stack until
        // MsgResetDepth.
        m_finalHeightOffset += heightOffset;

        Update();
    }

    private void MsgResetDepth()
    {
        m_finalHeightOffset = m_heightOffset;

        Update();
    }
}
