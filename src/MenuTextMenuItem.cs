/*
 * A selectable menu text entry: it recolours and rescales its GUIText for the normal, selected,
 * disabled and actioned states, and plays optional sounds, animation clips and an effect. After an
 * action it waits m_actionWaitTime, then sends a configured message to a target object. An owning
 * menu calls Initialise first to supply the target, message, text and flags, then drives OnSelect,
 * OnDeselect, OnAction and SetMenuActive. Awake caches the GUIText, and Start registers the
 * optional clips on the Animation component so they can be played by name. Each time the item is
 * enabled, a spawn coroutine hides it briefly, optionally flashes a stretched pixel sprite, then
 * reveals it. Update keeps the active clip running while the item is selected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuTextMenuItem : MonoBehaviour
{
	/// <summary>
	/// An item counts as enabled only when both the enabled and visible flags are set, so hiding an
	/// item makes it unusable without clearing m_enabled.
	/// </summary>
	public bool GetEnabled()
	{
		return m_enabled && m_visible;
	}
	
	public bool GetVisible()
	{
		return m_visible;
	}
	
	public string GetText()
	{
		return m_text;
	}

	/// <summary>
	/// Looks the GUIText up again if it is still unset; when the object has none, the text is only
	/// stored and GetText still returns it.
	/// </summary>
	public void SetText(string text)
	{
		m_text = text;
		if (m_textComponent == null)
		{
			m_textComponent = GetComponent<GUIText>();
		}
		
		if (m_textComponent != null)
		{
			m_textComponent.SetText(m_text);
		}
	}

	public Color GetColor()
	{
		return m_textColor;
	}

	public Color GetColorSelected()
	{
		return m_textColorSelected;
	}

	public eController GetLastActionController()
	{
		return m_actionedControllerId;
	}
	
	public virtual Vector3 GetOffset()
	{
		return Vector3.zero;
	}
	
	/// <summary>
	/// Stores the message target and name that CoroutineOnAction uses later, and applies the normal
	/// colour and size. SetEnabled runs last, so a disabled item ends up in the disabled colour
	/// rather than m_textColor.
	/// </summary>
	public virtual void Initialise(GameObject messageObject, MenuTextMenuItemData data, int playerId)
	{
		m_messageObject = messageObject;
		m_message = data.m_message;
		m_text = data.m_text;
		
		if (m_textComponent == null)
		{
			m_textComponent = GetComponent<GUIText>();
		}
		
		if (m_textComponent != null)
		{
			m_textComponent.SetText(m_text);
			m_textComponent.SetColour(m_textColor);
			m_textComponent.SetFontScale(m_textSize);
		}
		
		SetPlayerId(playerId);
		SetEnabled(data.m_enabled);
		SetVisible(data.m_visible);
	}
	
	public void SetPlayerId(int playerId)
	{
		m_playerId = playerId;
	}

	/// <summary>
	/// Enabled items take the selected or normal colour according to m_selected, and disabled items
	/// take the disabled colour; both branches reset the font scale to m_textSize.
	/// </summary>
	public virtual void SetEnabled(bool enabled)
	{
		m_enabled = enabled;
		if (m_textComponent != null)
		{
			if (enabled)
			{
				m_textComponent.SetColour(m_selected ? m_textColorSelected : m_textColor);
				m_textComponent.SetFontScale(m_textSize);
			}
			else
			{
				m_textComponent.SetColour(m_textColorDisabled);
				m_textComponent.SetFontScale(m_textSize);
			}
		}
	}
	
	/// <summary>
	/// Only stores the flag, which feeds GetVisible and GetEnabled; nothing here hides a renderer.
	/// </summary>
	public virtual void SetVisible(bool visible)
	{
		m_visible = visible;
	}
	
	/// <summary>
	/// With instant set, the sound and select clip are skipped, but the selected colour and size
	/// are still applied so the look matches the state.
	/// </summary>
	public virtual void OnSelect(bool instant)
	{
		m_selected = true;
		
		if (!instant)
		{
			if (m_soundOnSelect)
			{
				m_soundOnSelect.Play();
			}
			
			if (m_anim && m_animationOnSelect != null)
			{
				// Scale is reset to one before each clip, so a clip interrupted earlier cannot
				// leave the item at a leftover scale.
				transform.localScale = Vector3.one;
				m_anim.Play(m_animationOnSelect.name);
			}
		}
		
		if (m_textComponent != null)
		{
			m_textComponent.SetColour(m_textColorSelected);
			m_textComponent.SetFontScale(m_textSizeSelected);
		}
	}
	
	public virtual void OnDeselect()
	{
		m_selected = false;
		
		if (m_textComponent != null)
		{
			m_textComponent.SetColour(m_textColor);
			m_textComponent.SetFontScale(m_textSize);
		}
		
		// A deselect clip takes priority; without one, a looping active clip is stopped and the
		// scale restored.
		if (m_anim && m_animationOnDeselect != null)
		{
			transform.localScale = Vector3.one;
			m_anim.Play(m_animationOnDeselect.name);
		}
		else if (m_anim && m_animationActive != null)
		{
			m_anim.Stop();
			transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// Ignored unless the item is selected. It records the controller for GetLastActionController,
	/// plays feedback, and leaves the message to CoroutineOnAction after the delay.
	/// </summary>
	public virtual void OnAction(eController controllerId)
	{
		if (m_selected)
		{
			m_actionedControllerId = controllerId;

			if (m_soundOnAction)
			{
				m_soundOnAction.Play();
			}
			
			if (m_effectOnAction)
			{
				// The effect is spawned 0.1 units along negative z from the item's position.
				Instantiate(m_effectOnAction, transform.position + Vector3.back * 0.1f, Quaternion.identity);
			}
			
			if (m_anim && m_animationOnAction != null)
			{
				transform.localScale = Vector3.one;
				m_anim.Play(m_animationOnAction.name);
			}
			
			if (m_textComponent != null)
			{
				m_textComponent.SetColour(m_textColorAction);
			}

			StartCoroutine(CoroutineOnAction());
		}
	}
	
	public virtual void OnMouseOver(Vector2 offset)
	{

	}
	
	/// <summary>
	/// For text items the half-width is the world extent divided by local scale, so the item's own
	/// scaling does not grow the hotspot, and the height is trimmed to 60 percent. Example: extents
	/// (2,1) at scale (2,2) give ±1 in x and ±0.3 in y around the centre. Without a renderer, an
	/// empty rect at the origin is returned.
	/// </summary>
	public virtual Rect GetHotspot()
	{
		if (GetComponent<Renderer>() != null)
		{
			if (m_textComponent != null)
			{
				Vector2 extents = new Vector2(GetComponent<Renderer>().bounds.extents.x / transform.localScale.x, GetComponent<Renderer>().bounds.extents.y / transform.localScale.y);
				return Rect.MinMaxRect(GetComponent<Renderer>().bounds.center.x - extents.x, GetComponent<Renderer>().bounds.center.y - extents.y * 0.6f, GetComponent<Renderer>().bounds.center.x + extents.x, GetComponent<Renderer>().bounds.center.y + extents.y * 0.6f);
			}

			return Rect.MinMaxRect(GetComponent<Renderer>().bounds.min.x, GetComponent<Renderer>().bounds.min.y, GetComponent<Renderer>().bounds.max.x, GetComponent<Renderer>().bounds.max.y); 
		}
		return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	}
	
	public virtual bool GetActioning()
	{
		return m_actioning;
	}
	
	/// <summary>
	/// While the menu is inactive, Update will not restart the active clip; deactivating also stops
	/// any playing clip and restores the scale.
	/// </summary>
	public void SetMenuActive(bool menuActive)
	{
		m_menuActive = menuActive;
		
		if (!menuActive && m_anim != null)
		{
			m_anim.Stop();
			transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Subclasses return true to use CoroutineSpawnSimple, which hides every child renderer instead
	/// of flashing the pixel sprite.
	/// </summary>
	protected virtual bool GetUseSimpleSpawnAnim()
	{
		return false;
	}

	protected void Awake()
	{
		m_textComponent = GetComponent<GUIText>();
	}

	protected virtual void Start()
	{
		m_anim = GetComponent<Animation>();
		
		if (m_anim)
		{
			if (m_animationOnSpawn != null)
			{
				m_anim.AddClip(m_animationOnSpawn, m_animationOnSpawn.name);
			}
			
			if (m_animationActive != null)
			{
				m_anim.AddClip(m_animationActive, m_animationActive.name);
			}
			
			if (m_animationOnAction != null)
			{
				m_anim.AddClip(m_animationOnAction, m_animationOnAction.name);
			}
			
			if (m_animationOnSelect != null)
			{
				m_anim.AddClip(m_animationOnSelect, m_animationOnSelect.name);
			}
			
			if (m_animationOnDeselect != null)
			{
				m_anim.AddClip(m_animationOnDeselect, m_animationOnDeselect.name);
			}
		}
	}

	/// <summary>
	/// Disabling an object stops its coroutines, so m_actioning is cleared here in case
	/// CoroutineOnAction was cut off mid-wait.
	/// </summary>
	protected void OnEnable()
	{
		if (m_useSpawnEffect)
		{
			if (GetUseSimpleSpawnAnim())
			{
				StartCoroutine(CoroutineSpawnSimple());
			}
			else
			{
				StartCoroutine(CoroutineSpawn());
			}
		}

		m_actioning = false;
	}
	
	protected void OnDisable()
	{
		if (m_anim != null)
		{
			if (m_anim.isPlaying)
			{
				m_anim.Stop();
				transform.localScale = Vector3.one;
			}
		}
	}
	
	/// <summary>
	/// Restarts the active clip whenever nothing is playing, so it follows a finished select or
	/// action clip and loops for as long as the item is selected and the menu is active.
	/// </summary>
	protected void Update()
	{
		if (m_selected && m_anim != null && m_animationActive != null && m_menuActive)
		{
			if (!m_anim.isPlaying)
			{
				transform.localScale = Vector3.one;
				m_anim.Play(m_animationActive.name);
			}
		}
	}

	/// <summary>
	/// GetActioning reports true for the whole wait. Afterwards the colour returns to selected or
	/// normal, and the message is sent with RequireReceiver, so Unity reports an error if no
	/// receiver handles it.
	/// </summary>
	private IEnumerator CoroutineOnAction()
	{
		m_actioning = true;
		
		yield return new WaitForSeconds(m_actionWaitTime);
		
		m_actioning = false;
		
		if (m_textComponent != null)
		{
			m_textComponent.SetColour(m_selected ? m_textColorSelected : m_textColor);
		}
		
		if (m_messageObject != null && !string.IsNullOrEmpty(m_message))
		{
			m_messageObject.SendMessage(m_message, SendMessageOptions.RequireReceiver);
		}
	}

	private IEnumerator CoroutineSpawn()
	{
		// The pixel sprite child is created on the first spawn only, then reused on later enables;
		// its layer matches the item's so the same cameras draw it.
		if (m_pixel == null)
		{
			GameObject pixelInstance = Instantiate(Singleton<Constants>.Get.m_prefabPixelSprite, transform.position + Vector3.back * 0.1f, Quaternion.identity) as GameObject;
			pixelInstance.transform.parent = transform;
			
			m_pixel = pixelInstance.GetComponent<exSprite>();
			m_pixel.gameObject.SetActive(false);
			m_pixel.gameObject.layer = gameObject.layer;
		}

		// Waits up to 60 frames for a renderer to appear; if none appears, the spawn is abandoned
		// silently.
		int i = 0;
		while (i < 60 && GetComponent<Renderer>() == null)
		{
			yield return new WaitForEndOfFrame();
			++i;
		}

		if (GetComponent<Renderer>() == null)
		{
			yield break;
		}
		
		GetComponent<Renderer>().enabled = false;

		if (m_screenSpaceDelay)
		{
			yield return SystemMenu.WaitForScreenScreenSpaceDelay(transform.position);
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}

		// The renderer is enabled just long enough to read its width, then hidden again while the
		// flash shows.
		GetComponent<Renderer>().enabled = true;
		float width = GetComponent<Renderer>().bounds.size.x;
		
		GetComponent<Renderer>().enabled = false;
		
		m_pixel.gameObject.SetActive(true);
		GetComponent<Renderer>().enabled = false;
		m_pixel.customSize = true;
		// The flash is twice the text width and 2 units high for 0.125 s, then 2.5 times the width
		// and 3 high for 0.05 s; a width of 4 gives 8 by 2, then 10 by 3.
		m_pixel.width = width * 2.0f;
		m_pixel.height = 2.0f;
		
		if (m_textComponent != null)
		{
			m_pixel.color = m_textComponent.GetColour();
		}

		m_pixel.UpdateMesh(m_pixel.meshFilter.mesh);
		
		yield return new WaitForSeconds(0.125f);
		
		m_pixel.width = width * 2.5f;
		m_pixel.height = 3.0f;
		m_pixel.UpdateMesh(m_pixel.meshFilter.mesh);

		yield return new WaitForSeconds(0.05f);
		
		m_pixel.gameObject.SetActive(false);
		GetComponent<Renderer>().enabled = true;

		if (m_anim && m_animationOnSpawn != null)
		{
			transform.localScale = Vector3.one;
			m_anim.Play(m_animationOnSpawn.name);
		}
	}

	private IEnumerator CoroutineSpawnSimple()
	{
		// Only active child renderers are collected; the list is refilled each frame while it is
		// still empty.
		List<Renderer> renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(false));
		int i = 0;
		while (i < 60 && renderers.Count == 0)
		{
			yield return new WaitForEndOfFrame();
			renderers.AddRange(GetComponentsInChildren<Renderer>(false));
			++i;
		}

		if (renderers.Count == 0)
		{
			yield break;
		}

		renderers.ForEach(
			delegate(Renderer item)
			{
				item.enabled = false;
			}
		);

		if (m_screenSpaceDelay)
		{
			yield return SystemMenu.WaitForScreenScreenSpaceDelay(transform.position);
		}
		else
		{
			yield return new WaitForEndOfFrame();
		}
		
		renderers.ForEach(
			delegate(Renderer item)
			{
				item.enabled = true;
			}
		);

		if (m_anim && m_animationOnSpawn != null)
		{
			transform.localScale = Vector3.one;
			m_anim.Play(m_animationOnSpawn.name);
		}
	}

	/// <summary>
	/// Colours and font scales applied by the state methods; m_textColorAction lasts until
	/// CoroutineOnAction ends.
	/// </summary>
	[SerializeField] protected	Color				m_textColor			= Color.yellow;
	[SerializeField] protected	Color				m_textColorSelected	= Color.white;
	[SerializeField] protected	Color				m_textColorDisabled	= Color.grey;
	[SerializeField] protected	Color				m_textColorAction	= Color.white;
	[SerializeField] protected	float				m_textSize			= 1.0f;
	[SerializeField] protected	float				m_textSizeSelected	= 1.2f;
	/// <summary>
	/// Seconds between an action and the message being sent.
	/// </summary>
	[SerializeField] protected	float				m_actionWaitTime	= 0.25f;
	[SerializeField] protected	AudioCue			m_soundOnSelect		= null;
	[SerializeField] protected	AudioCue			m_soundOnAction		= null;
	[SerializeField] private	bool				m_useSpawnEffect	= true;
	[SerializeField] private	bool				m_screenSpaceDelay	= true;
	[SerializeField] private	AnimationClip		m_animationOnSpawn	= null;
	[SerializeField] private	AnimationClip		m_animationOnSelect	= null;
	[SerializeField] private	AnimationClip		m_animationActive	= null;
	[SerializeField] private	AnimationClip		m_animationOnDeselect	= null;
	[SerializeField] private	AnimationClip		m_animationOnAction	= null;
	[SerializeField] private	GameObject			m_effectOnAction	= null;
	
	/// <summary>
	/// Target and message name are set by Initialise; the message is skipped if either is null or
	/// empty.
	/// </summary>
	protected					GameObject			m_messageObject		= null;

	protected					bool				m_enabled			= false;
	protected					bool				m_visible			= false;
	protected					bool				m_selected			= false;
	
	protected					string				m_text				= string.Empty;
	protected					string				m_message			= string.Empty;
	
	protected					GUIText				m_textComponent		= null;
	protected					Animation			m_anim				= null;
	
	/// <summary>
	/// Flash sprite created lazily by CoroutineSpawn.
	/// </summary>
	protected					exSprite			m_pixel				= null;

	private						bool				m_actioning			= false;
	/// <summary>
	/// Remains -1 until Initialise or SetPlayerId sets it.
	/// </summary>
	protected					int					m_playerId			= -1;

	private						bool				m_menuActive		= true;
	private						eController			m_actionedControllerId	= eController.None;
}
