/*
 * Exposes public hooks that forward to the level camera, time, GUI and input systems: zooms,
 * shakes at four strengths, slow motion, hiding the GUI and controller vibration. The zoom,
 * slow-mo and GUI calls each pass a key built from this object's name. A later stop, end or show
 * call from the same object therefore matches the earlier start.
 */
using UnityEngine;

public class CameraTags : MonoBehaviour
{
	//VARIABLES
	[SerializeField] CameraMain.ZoomParams[] m_zoomParams = null; //set these in the editor.
	
	//EVENT FUNCTIONS
	public void AnimZoom(int id)
	{
		//check id
		if (m_zoomParams.IsIndexValid(id))
		{		
			//grab the data -- no boxing
			var data = m_zoomParams[id];
			
			//votes for who's moved -- hero trumps room trumps this
			if (data.m_zoomOnHero) 
			{
				// The hero check comes first, so hero placement wins over room and own placement.
				// If no hero object exists, m_position is passed on unchanged.
				var hero = SystemPlayers.GetHeroPlayerData().GameObject;
				
				//apply position
				if (hero != null) 
				{
					data.m_position += (Vector2)hero.transform.position;
				}
			}
			else if (data.m_zoomOnRoom)
			{
				// m_position is treated as an offset from the current room's position.
				data.m_position += (Vector2)SystemLevel.GetCurrentRoom().transform.position;
			}
			else 
			{
				data.m_position += (Vector2)transform.position; //primarily for the boss intro.
			}
			
			//zoom!
			SystemLevel.GetCamera().ZoomStart("Anim" + gameObject.name, data);
		}
	}
	/// <summary>
	/// Uses the same key as AnimZoom, so it stops the zoom started from this object.
	/// </summary>
	public void AnimZoomEnd()
	{
		SystemLevel.GetCamera().ZoomStop("Anim" + gameObject.name);
	}
	
	public void AnimShake1(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
	}
	public void AnimShake2(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
	}
	public void AnimShake3(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
	}
	public void AnimShake4(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
	}
	
	/// <summary>
	/// Slow-mo is keyed by this object's name, so AnimSlowMoEnd and AnimSlowMoPause from the same
	/// object apply to this entry.
	/// </summary>
	public void AnimSlowMo(float speed)
	{
		SystemTime.SlowMoBegin(this.name, speed);
	}
	
	public void AnimSlowMoEnd()
	{
		SystemTime.SlowMoEnd(this.name);
	}
	
	public void AnimSlowMoPause(float time)
	{
		SystemTime.SlowMoPause(this.name, time);
	}
	
	public void AnimGuiOff()
	{
		SystemLevel.GetGUI().Hide("Anim" + gameObject.name);
	}
	
	public void AnimGuiOn()
	{
		SystemLevel.GetGUI().Show("Anim" + gameObject.name);
	}
	
	public void AnimGlobalControllerVibration1(float time)
	{
		// Only the vibration name differs between the three strengths. time is passed on as the
		// duration.
		SystemInput.PerformVibrationWithDuration("AnimSmall", time, eController.None);	
	}
	
	public void AnimGlobalControllerVibration2(float time)
	{
		SystemInput.PerformVibrationWithDuration("AnimMedium", time, eController.None);	
	}
	
	public void AnimGlobalControllerVibration3(float time)
	{
		SystemInput.PerformVibrationWithDuration("AnimLarge", time, eController.None);	
	}
}
