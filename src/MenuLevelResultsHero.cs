/*
 * Sets up a player's hero sprite on the results screen. It gets idle and run animations from the
 * equipped weapon, a fixed 44 by 26 clipping window, and the player's colour ramp shader.
 */
using UnityEngine;

public class MenuLevelResultsHero : MonoBehaviour
{
	// values
	private PlayerData		m_data;
	private exSpriteAnimation	m_anim;
	private exClipping		m_clipper;
    private bool			materialSet;

    public void Initialise( int playerId )
	{
		// get values
		m_data = SystemPlayers.GetPlayer( playerId );
		m_anim = GetComponent<exSpriteAnimation>();

        // set weapon frame
        m_clipper = gameObject.AddComponent<exClipping>();
        m_clipper.isDyanmic = true;
        m_clipper.width = 44.0f;
        m_clipper.height = 26.0f;
		// The offset uses the local position with y negated.
		m_clipper.offset = new Vector2( transform.localPosition.x, -transform.localPosition.y );
        m_clipper.AddPlane(GetComponent<exPlane>());

		// setup sprite
		{
			if (m_data.GameData.GetWeaponData() != null)
			{
				m_anim.AddAnimation("Idle", m_data.GameData.GetWeaponData().GetAnimationIdle());
				m_anim.AddAnimation("Run", m_data.GameData.GetWeaponData().GetAnimationRun());
				m_anim.Play( "Idle" );
			}

			// set colour ramp
			if (this.GetComponent<Renderer>() != null && materialSet==false)
			{
                materialSet = true;

				this.GetComponent<Renderer>().material.shader = m_data.Setup.m_heroClipMaterial.shader;
				this.GetComponent<Renderer>().material.SetTexture( Constants.STR_COLORRAMP, m_data.Setup.m_heroClipMaterial.GetTexture( Constants.STR_COLORRAMP ) );

				GetComponent<ColorTinterBase>().ReapplyTint();
			}
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Run()
	{
		// Needs Initialise first and a weapon, since Run is only added when weapon data exists.
		m_anim.Play( "Run" );
	}

	public void AnimSound()
	{
	}
}
