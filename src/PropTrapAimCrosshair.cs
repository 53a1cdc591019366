/*
 * Replaces the trap's angle aim with a crosshair that the inhabiting player steers. After a start
 * delay, movement input accelerates a damped velocity that moves an offset from the trap. That
 * offset becomes the attack spawn node and the indicator position, and the inhabiting player is
 * moved onto it. Clear resets the offset, velocity, timer and indicator state on entry and on
 * release.
 */
using UnityEngine;

public class PropTrapAimCrosshair : PropTrapPlayerColour
{
	//----------------------------------------------
	//				Inspector Variables
	//----------------------------------------------

	[SerializeField]
	private Vector2 m_crosshairInitialOffset = Vector2.zero;

	[SerializeField]
	private float m_crosshairAccel = 1000;

	[SerializeField]
	private float m_crosshairMaxSpeed = 140;

	[SerializeField]
	private float m_enableMovementAfterTime = 1;
	
	//----------------------------------------------
	//					Member Variables
	//----------------------------------------------

	Vector2 m_indicatorPositionOffset = Vector2.zero;
    Vector2 m_crosshairVelocity = Vector2.zero;
	float m_timer;

	//----------------------------------------------
	//				Member Functions
	//----------------------------------------------

	void Clear()
    {
        m_indicatorPositionOffset = m_crosshairInitialOffset;
        m_crosshairVelocity = Vector2.zero;

        // Clear direction indicator.
        GameObject directionIndicator = GetDirectionIndicator();
        if (directionIndicator != null)
        {
            directionIndicator.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "Spawn", SendMessageOptions.DontRequireReceiver);
        }

		m_timer = 0;
    }

	protected override Vector3 GetIndicatorPosition()
	{
		Vector3 position = this.transform.position.WithZ(0) + m_indicatorPositionOffset.WithZ(0);
		return position;
	}

	protected override void OnPlayerReleased()
	{
		Clear();
		base.OnPlayerReleased();
	}

	public override bool OnAction( Player actioner, bool altButton )
	{
		// Reset before entry so the crosshair starts at its initial offset.
		Clear();
		return base.OnAction(actioner, altButton);
	}

	protected override void UpdatePlayerAim()
	{
		m_timer += Time.deltaTime;
		
		if (m_timer > m_enableMovementAfterTime)
		{
			// Player input control
			Vector2 inputDir = GetInhabitingPlayerData().GetInputMove();

			Vector2 inputDirNorm = inputDir;
			float inputMag = Utils.NormalizeMag(ref inputDirNorm);
			if (inputMag > 1.0f)
			{
				inputDir = inputDirNorm;
				inputMag = 1.0f;
			}

			// The damping rate is accel/maxSpeed, so full input settles where damping matches
			// acceleration, at m_crosshairMaxSpeed; 1000/140 gives about 7.1 per second and a top
			// speed of 140.
			float maxSpeedInputResponse = m_crosshairAccel / m_crosshairMaxSpeed;
			m_crosshairVelocity -= m_crosshairVelocity * Mathf.Min(1, maxSpeedInputResponse * Time.smoothDeltaTime);
			m_crosshairVelocity += inputDir * m_crosshairAccel * Time.smoothDeltaTime;
			PlayerMovement.ConstrainVelocityToViewport(transform.position + (Vector3)m_indicatorPositionOffset, ref m_crosshairVelocity, Time.smoothDeltaTime);
		}

		// Runs even before the delay ends, but velocity is zero after Clear, so the crosshair
		// stays still until then.
		m_indicatorPositionOffset += m_crosshairVelocity * Time.smoothDeltaTime;

		SetAttackSpawnNode(m_indicatorPositionOffset);

		GetActioner().transform.position = ((Vector2)transform.position + m_indicatorPositionOffset).WithZ(GetActioner().transform.position.z);
	}
}
