/*
 * Spawns a health bar as a child of this object and drives a status manager through its start,
 * per-frame update, damage, kill and destroy hooks. Animation events feed the rest: AnimLoopStart
 * records the current clip and time, and Update replays that clip from that time whenever playback
 * stops, until another clip takes over. SetSpawnPointData must run before the AnimSpawnMask event
 * for a mask effect to spawn, since the effect id stays -1 until then.
 */
using UnityEngine;

public class BossBuriedStatueShaman : MonoBehaviour 
{
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// private variables
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	private AnimStateMachine m_states;
	private GUIHealthBar m_healthbar;
	private exSpriteAnimation m_animComponent;
	private string m_animLoopAnimName;
	[SerializeField]
	private Vector2 m_healthBarOffset = Vector2.zero;
	
	
	private int m_maskEffectId = -1;
	private float m_animLoopStartTime = -1;
	
	// status
	PlayerStatusManager m_statusManager = new PlayerStatusManager();
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour functions
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	void Start()
	{
		m_states = GetComponent<AnimStateMachine>();
		
		// create and setup healthbar
		Vector3 healthbarSpawnPosition = transform.position + m_healthBarOffset.WithZ(-20);
		// The parent is assigned between SpawnBegin and SpawnFinalize, so the bar is already
		// attached to this transform when spawning is finalised.
		GameObject healthBarInst = Constants.Get.m_guiHealthBar.gameObject.SpawnBegin(healthbarSpawnPosition, Quaternion.identity);
		healthBarInst.transform.parent = transform;
		healthBarInst.SpawnFinalize();
		
		m_healthbar = healthBarInst.GetComponent<GUIHealthBar>();
		m_healthbar.SetHealthComponent(GetComponent<Health>());
		
		// get components
		m_animComponent = GetComponent<exSpriteAnimation>();
		
		// Needs EffectSpawner and Health components on the same object; their attacks and health
		// are handed to the status manager.
		m_statusManager.Initialise(gameObject, null, GetComponent<EffectSpawner>().GetAttacks(), null, GetComponent<Health>(), null);
	}
	
	void OnDestroy()
	{
		m_statusManager.OnDestroy();
	}
	
	void Update()
	{
		// animation looping; a different animation taking over ends the loop
		if(m_animLoopStartTime > 0 && m_animComponent != null && m_animComponent.GetCurrentAnimation() != null && m_animComponent.GetCurrentAnimation().name != m_animLoopAnimName)
		{
			m_animLoopStartTime = -1;
		}
		// Restarts from the recorded time, not from zero; a loop point recorded at exactly time 0
		// fails the greater-than-zero test and never loops.
		if(m_animLoopStartTime > 0 && m_animComponent != null && !m_animComponent.IsPlaying(null))
		{
			m_animComponent.Play(m_animLoopAnimName, m_animLoopStartTime);
		}
		
		// update effects
		m_statusManager.Update();
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// public functions
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	public void SetSpawnPointData(BossBuriedStatue.WeakPointSpawnPoint spawnPointData)
	{
		// Rescales only when the wanted flip differs from the sign of the current x scale; for
		// example m_flipX true with scale.x 1 switches to SCALE_FLIPPED, while m_flipX true with
		// scale.x already negative leaves the scale alone.
		if(spawnPointData.m_flipX != transform.localScale.x < 0)
		transform.localScale = (spawnPointData.m_flipX) ? Constants.SCALE_FLIPPED : Vector3.one ;
		
		m_maskEffectId = spawnPointData.m_maskEffectId;
	}
	
	void OnDamaged(DamageInfo info)
	{
		m_statusManager.OnDamaged(info);
	}
	
	void OnKilled(DamageInfo info)
	{
		// Returns early so a repeated kill while already dying or dead neither resets the state
		// nor notifies the status manager again.
		if(m_states != null && (m_states.GetStateName() == "Death" || m_states.GetStateName() == "Dead"))
		return;
	
		if(m_states != null)
			m_states.SetStateIfFound("Death");
		
		m_statusManager.OnKilled();
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// events
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	void AnimRaiseArm()
	{
		// Forwarded to this object and its ancestors so a parent can react to the arm raise.
		SendMessageUpwards("MsgRaiseArm");
	}
	
	void AnimSpawnMask()
	{
		if(m_maskEffectId >= 0)
		{
			GetComponent<EffectSpawner>().SpawnEffect(m_maskEffectId);
		}
	}
	
	void AnimLoopStart()
	{
		if(m_animComponent.GetCurrentAnimation() != null)
		{
			// Both time and name are taken from the same current clip, which Update then compares
			// against to detect a takeover.
			m_animLoopStartTime = m_animComponent.GetCurrentAnimation().time;
			m_animLoopAnimName = m_animComponent.GetCurrentAnimation().name;
		}
	}
}
