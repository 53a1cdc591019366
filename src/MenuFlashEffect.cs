/*
 * Temporarily recolours every sprite, sprite font, text mesh and colour tinter under this object,
 * and can scale the object about the centre of its renderers' bounds, then puts both back.
 * StartFlash records each component's previous colours in a shared list, and EndFlash replays that
 * list and clears it. While a flash is showing, further starts are ignored. Flash wraps the pair
 * in a coroutine timed on unscaled time, and Update reuses Flash to produce repeating flashes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MenuFlashEffect : MonoBehaviour
{
	/// <summary>
	/// Only one component field is set per entry, and EndFlash restores through whichever one is
	/// non-null. For tinters, m_color holds the tint that was added, because RemoveTint takes that
	/// colour.
	/// </summary>
	struct FlashableState
	{
		// idk what to call this, just mashing together any member data that will have to be reverted after flash
		public TextMesh m_mesh;
		public exSprite m_sprite;
		public exSpriteFont m_spriteFont;
		public ColorTinter m_tinter;
		public Color m_color;
		public Color m_color2;
		public Color m_color3;
	}
	List<FlashableState> m_oldStates = new List<FlashableState>();
	
	bool m_flashing;
	bool m_inCoroutine;
	
	float m_scale = 1f;
	
	
	bool m_repeatFlashOn = false;
	float m_repeatFlashTimer = 0f;
	float m_repeatFlashTimerPrev = -1f;
	float m_repeatFlashTimeOn = 0f;
	float m_repeatFlashTimeOff = 0f;
	float m_repeatFlashScale = 1f;
	Color m_repeatFlashColour = Color.white;
	
	
	Transform m_transform;
	Vector3 m_centerOffset;
	
	
	void Awake()
	{
		m_transform = this.transform;
	}
	
	// flash timer based on unscaled time
	public void Flash(Color col, float scale = 1f, float time = 0.15f)
	{
		if( this.enabled && this.gameObject.activeInHierarchy )
		{
			StartCoroutine(CoroutineFlash(col, scale, time));
		}
	}
	
	public void StartFlashRepeating(Color col, float scale, float timeOn, float timeOff)
	{
		m_repeatFlashOn = true;
		m_repeatFlashTimer = 0f;
		m_repeatFlashTimerPrev = -1f;
		m_repeatFlashTimeOn = timeOn;
		m_repeatFlashTimeOff = timeOff;
		m_repeatFlashScale = scale;
		m_repeatFlashColour = col;
	}
	
	/// <summary>
	/// A positive duration counts down on unscaled delta time in Update and stops repeating at
	/// zero. The other overload sets it to 0, so repeating runs until it is stopped.
	/// </summary>
	public void StartFlashRepeating(Color col, float scale, float timeOn, float timeOff, float duration)
	{
		m_repeatFlashOn = true;
		m_repeatFlashTimer = duration;
		m_repeatFlashTimerPrev = -1f;
		m_repeatFlashTimeOn = timeOn;
		m_repeatFlashTimeOff = timeOff;
		m_repeatFlashScale = scale;
		m_repeatFlashColour = col;
	}
	
	public void StopFlashRepeating()
	{
		m_repeatFlashOn = false;
	}
	
	void OnDisable()
	{
		StopFlashRepeating();
		// Ends a flash the coroutine left unfinished, so colours and scale revert and
		// m_inCoroutine stops blocking later flashes.
		if( m_inCoroutine )
		{
			EndFlash();
			m_inCoroutine = false;
		}
	}
	
	void Update()
	{
		if( m_repeatFlashOn )
		{
			// decrease count
			if( m_repeatFlashTimer > 0f )
			{
				m_repeatFlashTimer -= SystemTime.GetUnscaledDeltaTime();
				if( m_repeatFlashTimer <= 0f )
				{
					StopFlashRepeating();
				}
			}
			
			// The phase comes from global unscaled time rather than from the start call. For
			// example, with on 0.2 and off 0.3 the period is 0.5; at time 1.1 the timer is 0.1,
			// which falls in the on phase.
			float timer = Time.unscaledTime % (m_repeatFlashTimeOn + m_repeatFlashTimeOff);
			if( timer < m_repeatFlashTimeOn )
			{
				// Fires only on entering the on phase, or on the first frame after a start (prev
				// is -1). The flash lasts the rest of the on window: 0.2 - 0.1 = 0.1 in the
				// example.
				if( m_repeatFlashTimerPrev >= m_repeatFlashTimeOn || m_repeatFlashTimerPrev < 0f )
				{
					this.Flash(m_repeatFlashColour, m_repeatFlashScale, m_repeatFlashTimeOn-timer);
				}
			}
			m_repeatFlashTimerPrev = timer;
		}
	}
	
	
	public void StartFlash(Color col, float scale = 1f)
	{
		if( m_flashing )
		{
			return;
		}
		m_flashing = true;
		
		exSprite[] sprites = this.GetComponentsInChildren<exSprite>(true);
		exSpriteFont[] spritesFont = this.GetComponentsInChildren<exSpriteFont>(true);
		ColorTinter[] tinters = this.GetComponentsInChildren<ColorTinter>(true);
		TextMesh[] textMeshes = this.GetComponentsInChildren<TextMesh>(true);
		
		// scale
		m_scale = scale;
		if( m_scale != 1f )
		{
			// deal with scale about pivot centre, not game object origin
			Vector2 scaleVec = Vector2.one * m_scale;
			// Worked example: scale 2 with the bounds centre 3 units right gives diff (3,0) and
			// diffNew (6,0), so the offset is (-3,0). This keeps the visual centre in place once
			// the object is doubled. EndFlash undoes the offset, including its z of -0.1.
			Vector2 diff = FindBoundsCenter() - (Vector2) m_transform.position;
			Vector2 diffNew = diff;
			diffNew.Scale(scaleVec);
			m_centerOffset = (diff - diffNew).WithZ(-0.1f);
			// move center to origin
			m_transform.Translate(m_centerOffset);
			
			// Only x and y are multiplied; z is kept. EndFlash divides by the same m_scale.
			m_transform.localScale = (m_transform.localScale * m_scale).WithZ(m_transform.localScale.z);
		}
		
		// flash
		foreach( exSprite sprite in sprites )
		{
			m_oldStates.Add(new FlashableState() { m_sprite = sprite, m_color = sprite.color });
			sprite.color = col;
		}
		foreach( exSpriteFont sprite in spritesFont )
		{
			m_oldStates.Add(new FlashableState() { m_spriteFont = sprite, m_color = sprite.topColor, m_color2 = sprite.botColor, m_color3 = sprite.shadowColor });
			sprite.topColor = col;
			sprite.botColor = col;
			// use the same colour as the character colour for the shadow in this effect
			sprite.shadowColor = col;
		}
		foreach( TextMesh textMesh in textMeshes )
		{
			m_oldStates.Add(new FlashableState() { m_mesh = textMesh, m_color = textMesh.color });
			textMesh.color = col;
		}
		foreach( ColorTinter colorTint in tinters )
		{
			m_oldStates.Add(new FlashableState() { m_tinter = colorTint, m_color = col });
			colorTint.AddTint(col);
		}
	}
	
	public void EndFlash()
	{
		if( !m_flashing )
		{
			return;
		}
		m_flashing = false;
		
		foreach( FlashableState thing in m_oldStates )
		{
			// flash
			if( thing.m_tinter != null )
			{
				thing.m_tinter.RemoveTint(thing.m_color);
			}
			if( thing.m_mesh != null )
			{
				thing.m_mesh.color = thing.m_color;
			}
			if( thing.m_sprite != null )
			{
				thing.m_sprite.color = thing.m_color;
			}
			if( thing.m_spriteFont != null )
			{
				thing.m_spriteFont.topColor = thing.m_color;
				thing.m_spriteFont.botColor = thing.m_color2;
				thing.m_spriteFont.shadowColor = thing.m_color3;
			}
		}
		// Cleared so the next StartFlash does not restore stale entries.
		m_oldStates.Clear();
		
		// scale
		if( m_scale != 1f )
		{
			m_transform.Translate(-m_centerOffset, Space.Self);
			float oldZ = m_transform.localScale.z;
			m_transform.localScale = (m_transform.localScale / m_scale).WithZ(oldZ);
		}
	}
	
	private IEnumerator CoroutineFlash(Color col, float scale, float time)
	{
		// The request is dropped, not queued, while another flash is active.
		if( m_flashing || m_inCoroutine )
		{
			yield break;
		}
		m_inCoroutine = true;
		
		StartFlash(col, scale);
		yield return Wait.WaitForTimeUnscaled(this, time, false);
		EndFlash();
		
		m_inCoroutine = false;
	}
	
	
	Vector2 FindBoundsCenter()
	{
		// Starts as a unit box at the object's position, so the origin always counts toward the
		// centre. Only the object's own renderer and its direct, active children are added.
		Bounds b = new Bounds(m_transform.position, Vector3.one);
		if( this.GetComponent<Renderer>() != null )
		{
			b.Encapsulate( this.GetComponent<Renderer>().bounds );
		}
		
		for( int i = 0; i < m_transform.childCount; ++i )
		{
			Transform t = m_transform.GetChild(i);
			if( t != null && t.GetComponent<Renderer>() != null && t.gameObject.activeSelf )
			{
				b.Encapsulate( t.GetComponent<Renderer>().bounds );
			}
		}
		
		return b.center;
	}
}
