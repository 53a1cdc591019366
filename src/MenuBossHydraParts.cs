/*
 * Shows or hides menu objects for the hydra boss from the boss status bits read once in Start.
 * Parts listed in m_forceOn have their bits set first. Each group is then activated when its
 * part's bit is set, while the Body bit drives m_bodyOff the opposite way.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class MenuBossHydraParts : MonoBehaviour
{
    [SerializeField]
    private GameObject[]            m_body;
    [SerializeField]
    private GameObject[]            m_bodyOff;
    [SerializeField]
    private GameObject[]            m_headOnA;
    [SerializeField]
    private GameObject[]            m_headOnB;
    [SerializeField]
    private GameObject[]            m_headOnC;
    [SerializeField]
    private GameObject[]            m_headOffA;
    [SerializeField]
    private GameObject[]            m_headOffB;
    [SerializeField]
    private GameObject[]            m_headOffC;
    
    [SerializeField]
    private eBossHydraParts[]		m_forceOn;
	
	private BitMask					m_bossStatusMask;
	
	
	private void Start()
	{
		m_bossStatusMask = SystemPlayers.GetBossStatusMask();
		if (m_forceOn != null)
		{
			foreach (eBossHydraParts part in m_forceOn)
			{
				// Forced parts count as set for every group below.
				m_bossStatusMask.SetAt((int)part);
			}
		}

        EnableIfSet(m_body, eBossHydraParts.Body);
        DisableIfSet(m_bodyOff, eBossHydraParts.Body);
        EnableIfSet(m_headOnA, eBossHydraParts.HeadOnA);
        EnableIfSet(m_headOnB, eBossHydraParts.HeadOnB);
        EnableIfSet(m_headOnC, eBossHydraParts.HeadOnC);
        EnableIfSet(m_headOffA, eBossHydraParts.HeadOffA);
        EnableIfSet(m_headOffB, eBossHydraParts.HeadOffB);
        EnableIfSet(m_headOffC, eBossHydraParts.HeadOffC);
	}
	private void Update()
	{
	}
	
    private void EnableIfSet(GameObject[] objs, eBossHydraParts part)
    {
        if (objs != null)
        {
            foreach (var o in objs)
            {
                // Null arrays and null entries are skipped; each object's active state follows the
                // bit, so a cleared bit hides it.
                if (o != null) { o.SetActive(m_bossStatusMask.IsSet((int)part)); }
            }
        }
    }
    private void DisableIfSet(GameObject[] objs, eBossHydraParts part)
    {
        if (objs != null)
        {
            foreach (var o in objs)
            {
                // Inverse of EnableIfSet: objects hide when the bit is set and show when it is
                // clear.
                if (o != null) { o.SetActive(!m_bossStatusMask.IsSet((int)part)); }
            }
        }
    }
}
