/*
 * Draws a segmented health bar for an object with Health: health is split into equal bars no
 * longer than m_maxBarLength. The current bar is drawn by stretching four layered sprites, and
 * every other bar is a small spawned copy of m_barHealth. Update hides everything during hero
 * battles, forced hiding, zoomed cutscenes, at zero health, or once the show timer runs out; any
 * health change restarts that timer. Changes within the current bar build up in m_healthGained and
 * m_healthLost, which drain after m_animWaitTime to animate the heal and damage layers.
 * CalcExtraBarVars supplies the shared bar maths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIHealthBar : MonoBehaviour
{
	public GameObject m_container;
	public exSprite m_total;
	public exSprite m_barHealth;
	public exSprite m_barDamage;
	public exSprite m_barHeal;
	public exSprite m_barBossProtection;

	public float m_showTime = 0.5f;
	public float m_animWaitTime = 0.5f;
	public float m_animDecreaseSpeed = 5f;
	public float m_maxBarLength = 10f;
	public float m_maxBarLengthScale;
	public float m_healthScale = 1f;
	
	public Health m_health;

    public Color m_colourBackground = Color.black;

	List< exSprite > m_extraHealthBars = new List< exSprite >();

	float m_lastHealth;
	float m_lastBarHealth;
	int m_lastExtraBars;
	int m_cachedExtraBars;
	float m_showTimer;
	float m_animWaitTimer;
	float m_healthGained;
	float m_healthLost;

	bool m_isHero;

	bool m_forceHidden;

	public void SetHealthComponent( Health health )
	{
		m_health = health;
		UpdateLastHealth();
	}

	public void Show( bool snapValues )
	{
		m_showTimer = m_showTime;
		m_animWaitTimer = m_animWaitTime;
		if( snapValues )
		{
			Snap();
		}
	}

	public void SetForceHidden( bool forceHidden )
	{
		m_forceHidden = forceHidden;
	}

	public void Snap()
	{
		UpdateLastHealth();
	}

	void Start()
	{
		m_container.SetActive( false );

		UpdateLastHealth();

		// True only when this bar's root object is the hero player's object; it gates the boss
		// protection sprite.
		m_isHero = SystemPlayers.GetHeroPlayerData().GameObject == transform.root.gameObject;
	}

	void UpdateLastHealth()
	{
		if( m_health != null )
		{
			int extraBarsDummy;
			float barHealthDummy;
			// Only the current-state outputs are kept here; the maximum extra bar count and bar
			// health are discarded.
			CalcExtraBarVars( m_health.GetHealthCurrent(), m_health.GetHealthMax(), out m_lastExtraBars, out extraBarsDummy, out m_lastBarHealth, out barHealthDummy );
			m_lastHealth = m_health.GetHealthCurrent();
			m_healthGained = 0f;
			m_healthLost = 0f;
		}
	}

	void Update()
	{
		if( SystemLevel.GetHeroBattleActive() || m_forceHidden  )
        {
			if( m_container.activeSelf )
				m_container.SetActive( false );
            return;
        }

		if( SystemLevel.GetCamera().GetZoomedCutscene() )
		{
			m_container.SetActive( false );
			return;
		}

		// Flip it if necessary
		if( transform.lossyScale.x < 0 )
		{
			// A mirrored parent would flip the bar, so the local x is negated to cancel it; y and
			// z are forced to 1.
			transform.localScale = new Vector3( -transform.localScale.x, 1, 1 );
		}

		if( m_health == null )
		{
			// Health is looked up lazily on the root. The zeroed timer keeps the bar hidden until
			// health actually changes.
			m_health = transform.root.GetComponent<Health>();
			UpdateLastHealth();
			m_showTimer = 0f;
		}

		if( m_health )
		{
			// timer
			m_showTimer -= Time.deltaTime;
			if( m_lastHealth != m_health.GetHealthCurrent() )
				m_showTimer = m_showTime;
			m_lastHealth = m_health.GetHealthCurrent();


			if( m_health.GetHealthCurrent() <= 0 || m_showTimer <= 0f )
			{
				m_container.SetActive( false );
				return;
			}
			else
			{
				m_container.SetActive( true );
			}

			float barHealth;
			float barHealthMax;
			int numExtraBarsCurr;
			int numExtraBarsMax;
			CalcExtraBarVars( m_health.GetHealthCurrent(), m_health.GetHealthMax(), out numExtraBarsCurr, out numExtraBarsMax, out barHealth, out barHealthMax );

			// do we need to spawn or despawn 'extra' health bars?
			bool updateBarsAndAnim = false;
			// add
			while( m_extraHealthBars.Count < numExtraBarsMax )
			{
				// Extra bars are anchored mid-right and step 3 units left from -2, so index 0 sits
				// at -2 and index 1 at -5.
				GameObject barObject = m_barHealth.gameObject.Spawn( transform.position, Quaternion.identity, m_container.transform );
				exSprite bar = barObject.GetComponent<exSprite>();
				bar.scale = new Vector2( 1f, 1f );
				bar.anchor = exPlane.Anchor.MidRight;
				barObject.transform.localScale = Vector3.one;
				barObject.transform.localPosition = new Vector3( -( 2f + m_extraHealthBars.Count * 3f ), 0, 0);
				m_extraHealthBars.Add( bar );
				updateBarsAndAnim = true;
			}
			// remove
			while( m_extraHealthBars.Count > numExtraBarsMax )
			{
				// A destroyed sprite is skipped for despawning, but its entry is still removed.
				exSprite lastBar = m_extraHealthBars[ m_extraHealthBars.Count - 1 ];
				if( lastBar != null )
					lastBar.gameObject.Despawn();
				m_extraHealthBars.RemoveAt( m_extraHealthBars.Count - 1 );
				updateBarsAndAnim = true;
			}
			// update?
			if( updateBarsAndAnim || m_cachedExtraBars != numExtraBarsCurr )
			{
				CalcExtraBarVars( m_health.GetHealthCurrent(), m_health.GetHealthMax(), out numExtraBarsCurr, out numExtraBarsMax, out barHealth, out barHealthMax );
				// Spawning resets the baseline so nothing animates. Otherwise, one fewer full
				// extra bar treats the current bar as previously full, so the drop animates as a
				// loss, and one more treats it as previously empty, so the rise animates as a
				// gain.
				if( updateBarsAndAnim )
				{
					// reset last values to current - so we don't have a reveal animation for ALL the bars!
					m_lastExtraBars = numExtraBarsCurr;
					m_lastBarHealth = barHealth;
				}
				else if( numExtraBarsCurr < m_cachedExtraBars )
				{
					// last bar recovered
					m_lastBarHealth = barHealthMax;
				}
				else if( numExtraBarsCurr > m_cachedExtraBars )
				{
					// last bar lost
					m_lastBarHealth = 0;
				}

				m_healthGained = 0f;
				m_healthLost = 0f;
			}
			m_cachedExtraBars = numExtraBarsCurr;


			// update extra bars
			for( int ii = 0; ii < m_extraHealthBars.Count; ++ii )
			{
				exSprite bar = m_extraHealthBars[ ii ];
				if( bar != null )
				{
					bool isLast = false;
					// Full bars take the health colour and a fixed slot. Bars just lost, still
					// below m_lastExtraBars, show damage until the animation settles. Non-full
					// bars are placed to the right of the main bar, 3 units apart.
					if( ii < numExtraBarsCurr )
					{
						bar.color = m_barHealth.color;
						isLast = true;
					}
					else if( ii < m_lastExtraBars ) // damage taken
					{
						bar.color = m_barDamage.color;
					}
					else
					{
						bar.color = m_colourBackground;
					}
					
					if( isLast )
					{
						bar.transform.localPosition = new Vector3( -( 2f + ii * 3f ), 0, 0); // static
					}
					else
					{
						bar.transform.localPosition = new Vector3( barHealthMax * m_healthScale * 2f + 3f + ( ii - numExtraBarsCurr ) * 3f, 0, 0); // move with health
					}
				}
			}


			if( m_barBossProtection != null && m_isHero )
			{
				// Shown only during a boss encounter while the total attempts are still below the
				// allowed count.
				if( Singleton<SystemLevel>.HasInstance() && SystemLevel.GetBossEncounterActive() && ( SystemPlayers.GetTotalBossAttempts() < SystemMenu.GetBossAttemptsAllowed() ) )
				{
					m_barBossProtection.enabled = true; 

					if( m_maxBarLengthScale > 0 )
						m_barBossProtection.transform.localPosition = new Vector3( 0, 0, -1.25f );
					else
						m_barBossProtection.transform.localPosition = new Vector3( -( 2f + numExtraBarsCurr * 3f ), 0, -1.25f );		
				}
				else
				{
					m_barBossProtection.enabled = false; 
				}
			}



			// health loss and gain animations
			if( m_lastBarHealth != barHealth )
			{
				// Example: a bar going from 6 to 4 gives a diff of -2, adding 2 to m_healthLost.
				float diff = barHealth - m_lastBarHealth;
				if( diff > 0 )
				{
					m_healthGained += diff;
				}
				else
				{
					m_healthLost -= diff;
				}
				m_lastBarHealth = barHealth;
				m_animWaitTimer = m_animWaitTime;
			}
			// update transitions
			m_animWaitTimer -= Time.deltaTime;
			if( m_animWaitTimer <= 0 && m_healthGained > 0 )
			{
				// After the wait, each pending amount drains at m_animDecreaseSpeed; at speed 5, 2
				// units take about 0.4 s.
				m_healthGained = Mathf.Max( m_healthGained - m_animDecreaseSpeed * Time.smoothDeltaTime, 0 );
			}
			if( m_animWaitTimer <= 0 && m_healthLost > 0 )
			{
				m_healthLost = Mathf.Max( m_healthLost - m_animDecreaseSpeed * Time.smoothDeltaTime, 0 );
			}
			if( m_animWaitTimer <= 0 && Mathf.Approximately( m_healthGained, 0f ) && Mathf.Approximately( m_healthLost, 0f ) )
			{
				// Once both animations settle, lost extra bars drop from the damage colour to the
				// background colour.
				m_lastExtraBars = numExtraBarsCurr;
			}

			// update width and position
			float barLengthScale = m_healthScale;

			if( m_maxBarLengthScale > 0f && barHealthMax * m_healthScale > m_maxBarLengthScale )
			{
				// Example: barHealthMax 10, m_healthScale 1 and m_maxBarLengthScale 5 give a scale
				// of 0.5, capping the full width at 5.
				barLengthScale = m_healthScale * m_maxBarLengthScale / ( barHealthMax * m_healthScale );
			}

			m_total.scale = new Vector3( barHealthMax * barLengthScale, 1f, 1 );
			// Health shows the value minus any pending gain, damage adds the pending loss, and
			// heal shows the true value. After a loss from 6 to 4 these are 4, 6 and 4.
			m_barHealth.scale = new Vector3( Mathf.Clamp( barHealth - m_healthGained, 0, barHealthMax ) * barLengthScale, 1f, 1 );
			m_barDamage.scale = new Vector3( Mathf.Clamp( barHealth - m_healthGained + m_healthLost, 0, barHealthMax ) * barLengthScale, 1f, 1 );
			m_barHeal.scale = new Vector3( Mathf.Clamp( barHealth, 0, barHealthMax ) * barLengthScale, 1f, 1 );

			m_container.transform.localPosition = new Vector3( -barHealthMax * barLengthScale, 0, 0 );
		}
	}

	private void CalcExtraBarVars( float currHealth, float maxHealth, out int extraBarsCurr, out int extraBarsMax, out float barHealthCurr, out float barHealthMax )
	{
		// how many max bars - max health / max bar length
		float totalBars = Mathf.Ceil( maxHealth / m_maxBarLength );

		// the health per bar
		barHealthMax = maxHealth / totalBars;

		extraBarsMax = (int)totalBars - 1;

		barHealthCurr = Mathf.Clamp( currHealth % barHealthMax, 0f, barHealthMax );
		// at end of a 'bar' - should be full
		if( barHealthCurr == 0 && currHealth > 0 ){
			barHealthCurr = barHealthMax;
		}
		extraBarsCurr = Mathf.Max( 0, ( Mathf.CeilToInt( currHealth / barHealthMax ) ) - 1 );
	}
}
