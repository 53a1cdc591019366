using UnityEngine;

/// <summary>
/// Same depth rule as DepthHandler, but height is read from the grandparent head transform.
/// </summary>
public class DepthHandlerHydraHead : MonoBehaviour
{
    //Constants
    private static readonly float DEPTH_TOP = 5f; //depth when top of the screen.
    private static readonly float DEPTH_BOTTOM = -5f; //depth when bottom of the screen.
    private static readonly float SCREEN_HEIGHT = 500f; //new screen height used for depth changing logic.
    private static readonly float SCREEN_HEIGHT_INV = 1f / SCREEN_HEIGHT; //new screen height used for depth changing logic.
    private static readonly float SCREEN_BOTTOM = -SCREEN_HEIGHT * 0.5f; //new screen height used for depth changing logic.

    //VARIABLES
    //adjustables
    public float m_heightOffset = 0f; //allows verticle offset of the depth, so you can change the 'center point' of the screen adjusted for depth, quite a hack, but necessary.

    //internal
    private float m_initialZ = 0f;
    private bool m_setInitial = false;
    private float m_finalHeightOffset = 0f;
    private CameraMain m_cameraMain = null;

    //SPAWN FUNCTIONS
    private void Recycle(GameObject prefab)
    {
        //reset
        m_initialZ = 0f;
        m_finalHeightOffset = m_heightOffset;
        m_setInitial = false;
    }

    private void Awake()
    {
        PreSpawn();
    }

    private void Start()
    {
        OnSpawn();
    }

    private void PreSpawn()
    {
        if (m_setInitial == false)
        {
            m_initialZ = transform.position.z;
            m_setInitial = true;
        }
    }

    private void OnSpawn()
    {

        // Unlike DepthHandler, the offset is always reset here on spawn.
        m_finalHeightOffset = m_heightOffset;

        //reset cache'd references
        m_cameraMain = null;

        //apply position
        UpdateDepth();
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

        // Needs at least two parent levels above this object.
        Transform hydraHeadTransform = transform.parent.parent;
        float z = m_initialZ + Mathf.Lerp(DEPTH_BOTTOM, DEPTH_TOP, Mathf.Clamp01((hydraHeadTransform.position.y + m_finalHeightOffset - m_cameraMain.GetPosForDepthHandler().y - SCREEN_BOTTOM) * SCREEN_HEIGHT_INV));
        // The grandparent's z is compared, while this transform's z is written.
        if (!Utils.Approximately(hydraHeadTransform.position.z, z, 0.001f))
        {
            int XDiff = (int)(m_cameraMain.GetPosForDepthHandler().x - hydraHeadTransform.position.x);
            int YDiff = (int)(m_cameraMain.GetPosForDepthHandler().y - hydraHeadTransform.position.y);

            // Objects more than 250 units off the camera in x, or 180 in y, keep their z.
            if (XDiff < -250 || XDiff > 250 || YDiff < -180 || YDiff > 180)
            {
                return;
            }

            transform.position = new Vector3(transform.position.x, transform.position.y, z);
        }

    }

    /// <summary>
    /// Gives spawn and the animation events a separate entry point into Update.
    /// </summary>
    private void UpdateDepth()
    {
        Update();
    }

    //EVENT FUNCTIONS
    private void AnimDepth(float heightOffset)
    {
        m_finalHeightOffset = heightOffset;

        UpdateDepth();
    }

    private void AnimDepthReset()
    {
        m_finalHeightOffset = m_heightOffset;

        UpdateDepth();
    }
}
