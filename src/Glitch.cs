using UnityEngine;
using System.Collections;

/// <summary>
/// Builds a child copy of the sprite, clipped to a thin band, and randomly offsets, tints, scales,
/// shears and fades the sprite in short bursts.
/// </summary>
public class Glitch : MonoBehaviour 
{
	exSprite m_baseSprite;
	exSprite m_glitchSprite;
	exClipping m_glitchClip;
	
	// glitch activation vars
    [SerializeField] MinMaxRange m_frequency = new MinMaxRange(0.5f, 3f);    // how often to glitch
	[SerializeField] MinMaxRange m_duration = new MinMaxRange(0.5f, 1f); 	// how long to glitch for
	[SerializeField] MinMaxRange m_frameDuration = new MinMaxRange(0.05f, 0.1f); 	// how long to hold glitch frame for
	float m_glitchTimer;
	
	bool m_glitching = false;
	
	// glitch chances
	[SerializeField] float m_glitchChance = 1f;
	[SerializeField] MinMaxRange m_glitchHeight = new MinMaxRange(1f, 10f);
	
	[SerializeField] float m_alphaChance = 0.6f;  	// how much chance to alpha the sprite for a frame
	[SerializeField] MinMaxRange m_alphaAmount = new MinMaxRange(0.4f, 0.8f); 	// how much to alpha the sprite
	
	[SerializeField] float m_colourChance = 0.1f;  	// how much chance to colour the sprite for a frame
	[SerializeField] float m_glitchColourChance = 0.2f;  	// how much chance to colour the glitch sprite while glitching
	
	[SerializeField] float m_scaleChance = 0.1f;  	// how much chance to scale the sprite for a frame
	[SerializeField] MinMaxRange m_scaleX = new MinMaxRange(0.6f, 0.9f); 	// how much to scale the sprite
	[SerializeField] MinMaxRange m_scaleY = new MinMaxRange(0.6f, 0.9f); 	// how much to scale the sprite
	Vector2 m_originalScale;
	
	[SerializeField] float m_shearChance = 0.1f;  	// how much chance to shear the sprite for a frame
	[SerializeField] MinMaxRange m_shear = new MinMaxRange(-0.2f, 0.2f); 	// how much to shear the sprite
	
	public void StartGlitch() 
	{
		if(gameObject.activeInHierarchy && !m_glitching) 
		{
			StartCoroutine(CoroutineGlitch(m_duration.GetRandom()));
		}
	}
	
	public void StartGlitch(float duration)
	{
		if(gameObject.activeInHierarchy && !m_glitching)
		{
			StartCoroutine(CoroutineGlitch(duration));
		}
	}

    /// <summary>
    /// Both Awake and OnEnable initialise, because OnDisable destroys the glitch child and clears
    /// the references.
    /// </summary>
    private void Awake() 
    {
        if (m_baseSprite == null)
            InitGlitch();
    }

    private void OnEnable() 
    {
        if (m_baseSprite == null)
            InitGlitch();
    }

    void InitGlitch()
    {
		m_baseSprite = GetComponent<exSprite>();
		
		// setup glitch sprite
		if(m_baseSprite != null)
		{
			GameObject glitch = new GameObject("glitch", new System.Type[] { typeof(exSprite), typeof(exClipping) });
			glitch.transform.parent = transform;
			
			// The child is placed slightly toward the camera so it draws over the base sprite.
			glitch.transform.localPosition = Vector3.back * 0.01f;
			
			m_glitchSprite = glitch.GetComponent<exSprite>();
			m_glitchSprite.SetSprite(m_baseSprite.atlas, m_baseSprite.index);
			m_glitchSprite.offset = m_baseSprite.offset;
			m_glitchSprite.scale = m_baseSprite.scale;
			
			m_glitchSprite.useTextureOffset = m_baseSprite.useTextureOffset;
			
			m_glitchSprite.anchor = m_baseSprite.anchor;
			
			// setup clipping
			m_glitchClip = glitch.GetComponent<exClipping>();
			m_glitchClip.isDyanmic = true;
			m_glitchClip.width = 100;
			m_glitchClip.height = 1;
			m_glitchClip.offset = new Vector2(0f, 10f);
			
			m_glitchClip.AddPlane(m_glitchSprite.GetComponent<exPlane>());
			// The child stays hidden until a glitch frame shows it.
			m_glitchSprite.gameObject.SetActive(false);
		}
		
		// MinMaxRange is assigned directly here, so this relies on a conversion that MinMaxRange
		// defines.
		m_glitchTimer = m_frequency;
	}
	
	void Update() 
	{
        // If we're null, we're not initialized, leave gee.
        if(m_glitchSprite == null || m_baseSprite == null)
            return;

        // clone properties
		if(m_glitchSprite != null && m_baseSprite != null) 
		{
			// The child is re-synced to the base sprite's current frame so animation changes carry
			// into the glitch band.
			m_glitchSprite.SetSprite(m_baseSprite.atlas, m_baseSprite.index);
		}
		
		// A zero frequency range disables automatic glitching. StartGlitch still works.
		if(!m_frequency.IsZero())
		{
			m_glitchTimer -= Time.deltaTime;
			if(m_glitchTimer <= 0f && !m_glitching)
			{
				m_glitching = true;
				
				StartCoroutine(CoroutineGlitch(m_duration.GetRandom()));
				m_glitchTimer = m_frequency.GetRandom();
			}
		}
	}
	
	IEnumerator CoroutineGlitch(float duration)
	{
		m_glitching = true;
		
		bool glitched = false;
		bool coloured = false;
		bool alphaed = false;
		bool scaled = false;
		bool sheared = false;

        // Save the original scale.
		m_originalScale = m_baseSprite.scale;
		
		// Timing uses real time, so glitches still end when timeScale is zero.
		float glitchEnd = Time.realtimeSinceStartup + duration;
		while(Time.realtimeSinceStartup < glitchEnd) 
		{
			// glitch chance
			if(Random.value <= m_glitchChance)
			{
				glitched = true;
				m_glitchSprite.gameObject.SetActive(true);
				// randomise glitch offset
				m_glitchSprite.offset = new Vector2(Random.Range(-m_glitchSprite.width * 0.5f, m_glitchSprite.width * 0.5f), m_glitchSprite.offset.y);
				
				// randomise clipping
				m_glitchClip.offset = new Vector2(0f, Random.Range(0, (int)m_glitchSprite.height));
				
				m_glitchClip.height = Mathf.RoundToInt(m_glitchHeight.GetRandom());
				
				// randomise colour chance
				if(Random.value <= m_glitchColourChance) 
				{
					m_glitchSprite.color = new Color(Random.value, Random.value, Random.value, 1f);
				} 
				else
				{
					m_glitchSprite.color = Color.white;
				}
			}
			
			// colour chance
			if(Random.value <= m_colourChance)
			{
				coloured = true;
				
				m_baseSprite.color = new Color(Random.value, Random.value, Random.value, 1f);
			}
			
			// alpha chance
			if(Random.value <= m_alphaChance)
			{
				alphaed = true;
				
				m_baseSprite.color = m_baseSprite.color.WithAlpha(m_alphaAmount.GetRandom());
			}

            // scale chance
            if (Random.value <= m_scaleChance)
            {
                scaled = true;
                // randomise X/Y being scaled
                
				if(Random.value > 0.5f) 
				{
					m_baseSprite.scale = new Vector2(m_scaleX.GetRandom(), m_originalScale.y);					
				} 
				else 
				{
					m_baseSprite.scale = new Vector2(m_originalScale.x, m_scaleY.GetRandom());
				}
            }	
			
			// shear chance
			if(Random.value <= m_shearChance) 
			{
				sheared = true;
				
				m_baseSprite.shear = Vector2.right * m_shear.GetRandom();
			}
			
			// wait a bit before our randomised changes expire
			yield return Wait.WaitForTime(this, m_frameDuration.GetRandom());
			
			// revert properties
			if(glitched) 
			{
				m_glitchSprite.gameObject.SetActive(false);
			}
			
			if(alphaed) 
			{
				m_baseSprite.color = m_baseSprite.color.WithAlpha(1f);
			}
			 
			// The colour revert runs after the alpha revert and sets white, which also clears any
			// alpha change.
			if(coloured) 
			{
				m_baseSprite.color = Color.white;
			}
			
			if(scaled) 
			{
                m_baseSprite.scale = m_originalScale;
			}
			
			if(sheared) 
			{
				m_baseSprite.shear = Vector2.zero;
			}
			
			// Flags reset each frame so only that frame's effects get reverted.
			glitched = alphaed = coloured = scaled = sheared = false;
		}
		
		m_glitching = false;
	}
	
	void OnDisable() 
	{
		// During unload, nothing is reverted or destroyed.
		if(SystemMain.GetDeloadInProgress()) return;

		StopAllCoroutines();
		
		// If a disable interrupts a coroutine mid-frame, the base sprite is restored by hand.
		if(m_glitching && m_baseSprite != null)
		{
            m_glitching = false;
			m_glitchSprite.gameObject.SetActive(false);
			m_baseSprite.color = m_baseSprite.color.WithAlpha(1f);
			m_baseSprite.color = Color.white;
			m_baseSprite.scale = m_originalScale;
			m_baseSprite.shear = Vector2.zero;
		}
		
		if(m_glitchSprite != null)
		{
			DestroyObject(m_glitchSprite.gameObject);
		}
		
		m_glitchSprite = null;
		m_glitchClip = null;
        m_baseSprite = null;
	}
}
