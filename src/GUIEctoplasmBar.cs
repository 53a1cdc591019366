using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIEctoplasmBar : MonoBehaviour
{
	public exSprite m_total;
    public exSprite m_current;
    public exSprite m_currentAnimated;

    public float m_showTime = 0.5f;
    public float m_animWaitTime = 0.5f;
    public float m_animDecreaseSpeed = 5.0f;
    public float m_animIncreaseSpeed = 5.0f;

    public float m_valueScale = 1.0f;

    private Player m_player = null;
    private PlayerData m_data = null;
    private float m_lastValue = 0;
    private float m_showTimer = 0;
    private float m_animWaitTimer = 0;
    private float m_valueAnimated = 0;

    // when more ecto is gained we might go past the threshold for a fodder so cant just count amount above threshold
    // keep track of how many fodder we have to know when more comes in the gui
    private float m_lastFodderAvailable = 0;

    /// <summary>
    /// Snapshots the current fodder count so that fodder already owned at setup is not reported as
    /// newly gained.
    /// </summary>
    public void SetPlayerData(PlayerData data)
    {
        m_data = data;
        m_lastFodderAvailable = m_data.GetFodderAvailable();
    }

    /// <summary>
    /// The bar is normalised to the 0..1 range. The maximum is fixed at 1 and m_valueScale turns it
    /// into sprite width.
    /// </summary>
    private float GetValue()
    {
        if(m_data.GetFodderAvailable() > m_lastFodderAvailable) return 1.0f;
        // Fraction of the way to the next fodder. With a cost of 100 and 250 ectoplasm this gives
        // 50 / 100 = 0.5. When a new fodder has just become available, 1.0 is returned instead so
        // the bar shows as full rather than wrapping back to a small remainder.
        return (m_data.Ectoplasm % SystemBalance.EctoplasmFodderCost) / SystemBalance.EctoplasmFodderCost;
    }

    private float GetValueMax()
    {
        return 1.0f;
    }

    void Start()
    {
        // hide by default
        m_total.enabled = false;
        m_current.enabled = false;
        m_currentAnimated.enabled = false;
    }

    /// <summary>
    /// Keeps the three bar sprites in step with the player's resource. The bar appears on any
    /// change, animates the ghost segment toward the real value, and hides once m_showTimer runs
    /// out.
    /// </summary>
    void Update()
    {
        // flip lossy scale when 2p
        if (transform.lossyScale.x < 0)
        {
            // The parent is mirrored for the second player. Flipping the local x cancels the
            // mirroring so the bar still reads the same way.
            transform.localScale = new Vector3(-transform.localScale.x, 1.0f, 1.0f);
        }

		if(m_data == null)
		{
            // Data is only looked up lazily when SetPlayerData was never called. This needs a
            // Player component on the root of the hierarchy.
            m_player = transform.root.GetComponent<Player>();
			if(m_player != null)
			{
                m_data = m_player.GetPlayerData();
                m_lastValue = m_data.Ectoplasm;
                m_valueAnimated = m_lastValue;
			}
		}

		if(m_data != null)
		{
			m_showTimer -= Time.deltaTime;

            // The count only ratchets down here, after spending. An increase must stay visible to
            // GetValue so the bar can show as full.
            if (m_data.GetFodderAvailable() < m_lastFodderAvailable)
            {
                m_lastFodderAvailable = m_data.GetFodderAvailable();
            }

            // if in prop for some reason close the gui
            // otherwise the ghost bar appears when popping out of a prop
            if (m_player != null && m_player.GetState() == Player.ePlayerState.InProp)
            {
                m_showTimer = 0;
            }
            // set when soul changes
            else if (!Mathf.Approximately(m_lastValue, GetValue()))
			{
				// Any change restarts the visibility window. GetValue is read again because the
				// ratchet above may have changed its result.
				m_showTimer = m_showTime;
                m_lastValue = GetValue();

                // decreased manually so get rid of delay
                if (m_lastValue < m_valueAnimated && m_animIncreaseSpeed > 0)
                {
                    // Drops straight to the new value and hides at once, so no shrinking animation
                    // plays.
                    m_valueAnimated = m_lastValue;
                    m_showTimer = 0;
                    m_animWaitTimer = 0;
                }

                // increased manually (eg, low skill threshold) so remove animation
                if (m_lastValue > m_valueAnimated && m_animDecreaseSpeed > 0)
                {
                    // Jumps up without a tween when increases are not animated by the decrease
                    // path.
                    m_valueAnimated = m_lastValue;
                }

                // wait before starting anim
                m_animWaitTimer = m_animWaitTime;
			}

			if(m_showTimer <= 0)
			{
				// hide shricking indicator
                m_total.enabled = false;
                m_current.enabled = false;
                m_currentAnimated.enabled = false;
                m_lastFodderAvailable = m_data.Ectoplasm;
			} 
			else
			{
                m_animWaitTimer -= Time.deltaTime;
                // While the pre-animation delay runs, the bar is held on screen so it cannot hide
                // before the tween starts.
                if(m_animWaitTimer > 0)
                {
                    m_showTimer = m_showTime;
                }

                // animate the bar
                if(m_animWaitTimer <= 0 &&
                    m_valueAnimated > GetValue() + 0.001f &&
                    m_animDecreaseSpeed > 0)
                {
                    // Shrinks the ghost segment at m_animDecreaseSpeed units per second, clamped
                    // so it never passes the real value. The 0.001 margin keeps float noise from
                    // re-triggering the tween.
                    m_valueAnimated = Mathf.Max(m_valueAnimated - (m_animDecreaseSpeed * Time.smoothDeltaTime), GetValue());
                }

                if (m_animWaitTimer <= 0 &&
                    m_valueAnimated < GetValue() - 0.001f &&
                    m_animIncreaseSpeed > 0)
                {
                    // Growing keeps the bar visible until the ghost catches up, then it is clamped
                    // at the real value.
                    m_showTimer = m_showTime;
                    m_valueAnimated += m_animIncreaseSpeed * Time.smoothDeltaTime;
                    m_valueAnimated = Mathf.Min(m_valueAnimated, GetValue());
                }

                // show the indicator
                m_total.enabled = true;
                m_current.enabled = true;
                m_currentAnimated.enabled = true;

                m_total.scale = new Vector2(GetValueMax() * m_valueScale, m_total.scale.y);
                m_current.scale = new Vector2(GetValue() * m_valueScale, m_current.scale.y);
                m_currentAnimated.scale = new Vector2(m_valueAnimated * m_valueScale, m_currentAnimated.scale.y);

                // reposition elements so they start from right 
                float newX = -GetValueMax() * m_valueScale;
                m_total.transform.localPosition = new Vector3(newX, 0.0f, m_total.transform.localPosition.z);
                m_current.transform.localPosition = new Vector3(newX, 0.0f, m_current.transform.localPosition.z);
                m_currentAnimated.transform.localPosition = new Vector3(newX, 0.0f, m_currentAnimated.transform.localPosition.z);
			}
        }
	}

    private IEnumerator CoroutineStatUpgrade(GameObject prefab)
    {
        // wait a bit for the two scores to finish tallying
        yield return Wait.WaitForTime(this, 1.0f);

        if (m_data != null &&
            prefab != null &&
            m_data.GameObject != null)
        {
            GameObject stat = prefab.Spawn(m_data.GameObject.transform.position, Quaternion.identity);
        }
    }
}
