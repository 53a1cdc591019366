/*
 * Shakes the menu camera with serialized shake presets, and cuts their intensity once if this
 * object's player is a bot. The camera is found by name on first use and then cached.
 */
using UnityEngine;

public class CameraTagsMenu : MonoBehaviour
{
	//VARIABLES
	[SerializeField] private CameraShakeData[] m_cameraShakeData = new CameraShakeData[] {new CameraShakeData()};
	
	[SerializeField] private float m_botMultiplier = 0.1f;
	
	private bool m_checkedBot = false;
	
	private MenuCamera m_camera = null;
	
	//EVENT FUNCTIONS
	public void AnimShake()
	{		
		// With no argument, preset 0 is used.
		AnimShake(0);
	}
	
	public void AnimShake(int dataId)
	{
		if (m_cameraShakeData == null || !m_cameraShakeData.IsIndexValid(dataId))
		{
			return;
		}
		
		// The check repeats on each call until a bot player is found. After that the flag stays
		// set, so the intensities are scaled only once. Example: with a multiplier of 0.1, an
		// intensity of 1 becomes 0.1.
		if (false == m_checkedBot)
		{
			int playerNumber = MenuPlayerNumber.GetPlayerNumber(gameObject);
					
			PlayerData data = SystemPlayers.GetPlayer(playerNumber);

			//nullcheck for potential player destruction
			if (null != data && data.IsBot)
			{
				for (int i = 0; i < m_cameraShakeData.Length; ++i)
				{
					m_cameraShakeData[i].m_intensity *= m_botMultiplier;
				}

				m_checkedBot = true;
			}
		}

		if (m_camera == null)
		{
			GameObject cameraObject = GameObject.Find("CameraMenu");
			
			if (cameraObject != null)
			{
				m_camera = cameraObject.GetComponent<MenuCamera>();
			}
		}
		
		if (m_camera != null)
		{
			 m_camera.Shake(m_cameraShakeData[dataId]);
		}
	}
}
