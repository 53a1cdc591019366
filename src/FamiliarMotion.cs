/*
 * Moves a follower toward a target using distance-scaled acceleration and drag, optional offset
 * points and a sine wobble. FamiliarMotionData holds the tuning. FamiliarMotion keeps its own
 * simulated position, steps it toward the target plus the current offset each Update, then writes
 * it to the transform with the wobble added. SetTarget takes either a GameObject or an
 * IAttacksOwner, whose spawner object is then followed. With no target, it heads back to its spawn
 * position. GetShouldFlip uses the horizontal speed measured in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class FamiliarMotionData
{
	public bool m_rotateWithPlayer = false;

    public float m_acceleration = 400f;
    public float m_maxSpeed = 80f;
    public float m_dampeningDist = 20f;

    public bool m_flipWithPlayer = true;

    /// <summary>
    /// This is the horizontal speed past which GetShouldFlip asks for a flip. A value of 0 or less
    /// turns flipping off.
    /// </summary>
    public float m_faceMoveDirAtSpeed = 10;

    public MinMaxRange m_sinX = new MinMaxRange();
    public MinMaxRange m_sinDeltaX = new MinMaxRange();
    public MinMaxRange m_sinY = new MinMaxRange();
    public MinMaxRange m_sinDeltaY = new MinMaxRange();

    public List<Vector2> m_offsetPoints = new List<Vector2>();

    public bool m_offsetOrdered = true;
    /// <summary>
    /// Seconds between offset-point changes. If both min and max are 0, the point never changes.
    /// </summary>
    public MinMaxRange m_offsetTime = new MinMaxRange(0f);
}

public class FamiliarMotion : MonoBehaviour {

    //CACHE
    [SerializeField] FamiliarMotionData m_motionData;
    
    Transform m_transform;
    GameObject m_target;
    IAttacksOwner m_owner;
	
    //VARIABLES
    Vector2 m_targetPosition;
    Vector2 m_currPosition;
    Vector2 m_initialPosition;
    Vector2 m_velocity;

    float m_offsetTimer;
    int m_offsetPoint;
    float m_timer;
    float m_finalVelX;
	
	//EVENT FUNCTIONS
	void MsgSetAttacker(IAttacksOwner targetAttackOwner) //messaged by the controller when spawned. It's not 'owner' as that is only filled when used by an attacks object.
	{
		SetTarget(targetAttackOwner);
	}
	
	//FUNCTIONS
    public void SetTarget(GameObject target)
    {
        m_target = target;
    }
	
	public void SetTarget(IAttacksOwner targetAttackOwner)
	{
		m_owner = targetAttackOwner;
		SetTarget(m_owner.GetAttackSpawner(-1));
	}

    public void SetMotionData(FamiliarMotionData data)
    {
        m_motionData = data;
    }
    
    //UNITY FUNCTIONS
    void Awake()
    {
        m_transform = transform;
    }

    void Start()
    {
        OnSpawn();
    }

    void OnSpawn()
    {
        m_initialPosition = m_transform.position;
        m_currPosition = m_transform.position;
    }

    void Recycle(GameObject prefab)
    {
        m_target = null;
        m_owner = null;
        m_targetPosition = Vector2.zero;
        m_currPosition = Vector2.zero;
        m_initialPosition = Vector2.zero;
        m_velocity = Vector2.zero;

        m_offsetTimer = 0.0f;
        m_offsetPoint = 0;
        // Gives each recycled familiar a random wobble phase between 0 and 60 seconds.
        m_timer = UnityEngine.Random.value * 60f;
        m_finalVelX = 0f;
    }
    
    void Update ()
    {
        if (Debug.isDebugBuild && m_target == null)
        {
            Debug.LogWarning("Familiar has no target");
        }

        m_timer += Time.smoothDeltaTime;

        // Update Offset (If Used)
        if (m_motionData.m_offsetPoints.Count > 0)
        {
            if (m_motionData.m_offsetTime.m_min > 0f || m_motionData.m_offsetTime.Max > 0f)
            {
                m_offsetTimer -= Time.deltaTime;

                // When the timer runs out, the next point is picked in order with a wrap, or at
                // random. Example: three ordered points go 0, 1, 2, 0.
                if (m_offsetTimer <= 0f)
                {
                    m_offsetTimer = m_motionData.m_offsetTime.GetRandom();

                    if (m_motionData.m_offsetOrdered)
                    {
                        ++m_offsetPoint;

                        if (m_offsetPoint >= m_motionData.m_offsetPoints.Count)
                        {
                            m_offsetPoint = 0;
                        }
                    }
                    else
                    {
                        m_offsetPoint = UnityEngine.Random.Range(0, m_motionData.m_offsetPoints.Count);
                    }
                }
            }
        }

        Vector2 prevTargetPosition = m_targetPosition;
        m_targetPosition = (m_target != null) ? (Vector2)m_target.transform.position : m_initialPosition;

        // Add in Offset
        if (m_motionData.m_offsetPoints.Count > 0)
        {
            Vector2 curOffset = m_motionData.m_offsetPoints[m_offsetPoint];

            if (m_owner != null && m_target != null)
            {
                // Rotating with the owner's facing takes precedence over mirroring x by the
                // target's scale.
                if (m_motionData.m_rotateWithPlayer)
                {
                    curOffset = (Vector2)(m_owner.GetFaceRotation(-1) * (Vector3)curOffset);
                }
                else if (m_target.transform.localScale.x < 0f && m_motionData.m_flipWithPlayer)
                {
                    curOffset.x = -curOffset.x;
                }
            }

            m_targetPosition += curOffset;
        }

        // If the target jumps more than 100 units in one frame (10000 squared), the simulated
        // position snaps to it instead of travelling there.
        if((prevTargetPosition - m_targetPosition).sqrMagnitude > 10000.0f)
        {
            m_currPosition = m_targetPosition;
        }
		
        Vector2 dir = m_targetPosition - m_currPosition;
        float mag = Utils.NormalizeMag(ref dir);

        // Acceleration grows with distance up to m_dampeningDist. Example: 10 units away with a
        // distance of 20 gives half of m_acceleration; 20 or more gives all of it.
        float frameAccel = Mathf.Lerp(0, m_motionData.m_acceleration, Mathf.Clamp01(mag / m_motionData.m_dampeningDist));

        m_velocity += dir * (frameAccel * Time.smoothDeltaTime);
        // Drag removes acceleration / maxSpeed × dt of the velocity, capped at all of it. Example:
        // 400/80 = 5 per second, so about 8% per frame at 60 fps.
        m_velocity -= m_velocity * Mathf.Clamp01(m_motionData.m_acceleration / m_motionData.m_maxSpeed * Time.smoothDeltaTime);

        m_currPosition += m_velocity * Time.smoothDeltaTime;

        // Keeps the old x so speed can be measured after the move.
        m_finalVelX = m_transform.position.x;

        //use wheels to determine child offset
        if (m_motionData.m_sinX > 0.00001f || m_motionData.m_sinY > 0.00001f)
        {
            // The y wave is shifted a quarter period, so with matching rates the wobble traces an
            // ellipse. The z value is taken from the current transform.
            m_transform.position = (Vector3)m_currPosition + new Vector3(m_motionData.m_sinX * Mathf.Sin(m_motionData.m_sinDeltaX * m_timer), m_motionData.m_sinY * Mathf.Sin((Mathf.PI * 0.5f) + m_motionData.m_sinDeltaY * m_timer), m_transform.position.z);
        }
        else
        {
            m_transform.position = new Vector3(m_currPosition.x, m_currPosition.y, m_transform.position.z);
        }

        if (m_motionData.m_faceMoveDirAtSpeed > 0.0f)
        {
            // This is x speed in units per second, measured on the final transform, so the wobble
            // counts too.
            m_finalVelX = (transform.position.x - m_finalVelX) / Time.smoothDeltaTime;
        }
	}

    public bool GetShouldFlip(bool currentlyFlipped)
    {
        if (m_motionData.m_faceMoveDirAtSpeed > 0.0f)
        {
            // Returns true only when moving against the current facing faster than the threshold.
            // Example: threshold 10, not flipped, x speed -15 gives true.
            if (!currentlyFlipped && m_finalVelX  < -m_motionData.m_faceMoveDirAtSpeed)
            {
                return true;
            }
            else if (currentlyFlipped && m_finalVelX > m_motionData.m_faceMoveDirAtSpeed)
            {
                return true;
            }
        }

        return false;
    }
}
