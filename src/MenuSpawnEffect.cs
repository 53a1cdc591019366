/*
 * Plays a short appear or disappear effect on an object. A coloured bar, either spawned from a
 * pixel sprite prefab or taken from an override object, covers the object's bounds while the
 * object is scaled to zero. After that the object is squashed and stretched around its bounds
 * centre. PlaySpawnEffect and PlayDespawnEffect stop any running coroutine and call
 * CleanupCoroutines before starting a new one. CleanupCoroutines removes the bar and restores the
 * saved position and scale. m_coroutineRunning marks that there is something to undo, and
 * m_despawnAction chooses whether a finished run deactivates or despawns the object. By default,
 * enabling the object starts the spawn effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class MenuSpawnEffect : MonoBehaviour
{
	[SerializeField]
	float m_width;
	[SerializeField]
	float m_height;
	[SerializeField]
	Color m_colour = Color.white;
	[SerializeField]
	GameObject m_barSpriteOverride;

	/// <summary>
	/// Seconds to wait before appearing, multiplied by SystemTime.GetTimeScale().
	/// </summary>
	[SerializeField]
	float m_delay;

	[SerializeField]
	bool m_screenSpaceDelay = true;

	[SerializeField]
	bool m_triggerOnEnable = true;

	bool m_coroutineRunning;
	/// <summary>
	/// CleanupCoroutines restores the transform to these two values.
	/// </summary>
	Vector3 m_originalPos = Vector2.zero;
	Vector3 m_originalScale = Vector3.one;
	GameObject m_barSprite;
	Transform m_transform;

	public delegate void DelegateOnDespawnComplete(GameObject obj);

	public enum eDespawnAction
	{
		None,
		Deactivate,
		Destroy
	}
	/// <summary>
	/// Set by PlayDespawnEffect. CleanupCoroutines applies it once and then resets it to None.
	/// </summary>
	eDespawnAction m_despawnAction;
	DelegateOnDespawnComplete m_delegateOnDespawnComplete;


	public void HideAllRenderers()
	{
		if (m_transform == null)
		{
			m_transform = transform;
		}
		HideAllRenderers(m_transform);
	}

	public void PlaySpawnEffect()
	{
		// Stopping first and then cleaning restores the transform left by an interrupted run
		// before the new run reads it.
		StopAllCoroutines();
		CleanupCoroutines();

		StartCoroutine(CoroutineAnimAppear());
	}

	public void PlayDespawnEffect(eDespawnAction despawnAction=eDespawnAction.Deactivate, DelegateOnDespawnComplete delegateOnDespawnComplete=null)
	{
		StopAllCoroutines();
		CleanupCoroutines();

		m_despawnAction = despawnAction;
		m_delegateOnDespawnComplete = delegateOnDespawnComplete;
		StartCoroutine(CoroutineAnimDisappear());
	}

	
	void MsgPlaySpawnEffect()
	{
		PlaySpawnEffect();
	}

	
	void OnEnable()
	{
		if (m_transform == null)
		{
			m_transform = transform;
		}

		// A re-enable caused by unpausing neither saves the scale again nor replays the effect.
		if (SystemTime.Unpausing)
		{
			return;
		}

		m_originalScale = m_transform.localScale;
		
		if (m_triggerOnEnable)
		{
			HideAllRenderers();
			PlaySpawnEffect();
		}
	}

	
	void OnDisable()
	{
		StopAllCoroutines();
		CleanupCoroutines();
	}


	IEnumerator CoroutineAnimAppear()
	{
		m_barSprite = null;
		m_coroutineRunning = true;

		if (m_transform == null)
		{
			m_transform = transform;
			m_originalScale = m_transform.localScale;
		}

		m_originalPos = m_transform.position;

		if (m_delay > 0.0f)
		{
			yield return Wait.WaitForTime(this, m_delay * SystemTime.GetTimeScale());
		}

		if (m_screenSpaceDelay)
		{
			yield return SystemMenu.WaitForScreenScreenSpaceDelay(m_originalPos);
		}

		// With no delay and no screen-space wait, two end-of-frame waits pass before the bounds
		// are measured.
		if (m_delay <= 0.0f && m_screenSpaceDelay == false)
		{
			yield return Wait.WaitForEndOfFrame(this);
			yield return Wait.WaitForEndOfFrame(this);
		}

		Bounds bounds; Vector2 center;
		FindBounds(out bounds, out center);

		ShowBar(bounds, center);
		// The bar stays for 0.13 s times the time scale, while ShowBar has set the object's scale
		// to zero.
		yield return new WaitForSeconds(0.13f * SystemTime.GetTimeScale());
		HideBar();

		m_originalPos = m_transform.position;
		// This is the offset from the pivot to the bounds centre. The scale steps shift the object
		// by it so that the squash appears to happen around the centre.
		Vector2 offset = (center - (Vector2)m_originalPos);

		Vector2 scaledOffset = offset;
		// Example: offset (2,1) scaled by (0.8,1.25) gives (1.6,1.25). The object moves by
		// (0.4,-0.25) and its localScale is set outright to (0.8,1.25,original z).
		ApplyScale(new Vector2(0.8f, 1.25f), offset, out scaledOffset);
		yield return new WaitForSeconds(0.15f * SystemTime.GetTimeScale());
		ResetScale(center, offset, scaledOffset);
		ApplyScale(new Vector2(1.125f, 0.9f), offset, out scaledOffset);
		yield return new WaitForSeconds(0.15f * SystemTime.GetTimeScale());
		ResetScale(center, offset, scaledOffset);

		// Restores the saved position and scale, so the object ends at its original size.
		CleanupCoroutines();
	}

	/// <summary>
	/// Runs the spawn steps in reverse: a squash, then the bar, leaving the object at zero scale.
	/// The bar is not hidden here. The callback runs, and then CleanupCoroutines removes the bar
	/// and applies m_despawnAction.
	/// </summary>
	IEnumerator CoroutineAnimDisappear()
	{
		m_barSprite = null;
		m_coroutineRunning = true;
	
		if (m_transform == null)
		{
			m_transform = transform;
			m_originalScale = m_transform.localScale;
		}

		m_originalPos = m_transform.position;

		Bounds bounds;
		Vector2 center;
		FindBounds(out bounds, out center);

		m_originalPos = m_transform.position;
		Vector2 offset = (center - (Vector2)m_originalPos);

		Vector2 scaledOffset = offset;
		ApplyScale(new Vector2(0.9f, 1.2f), offset, out scaledOffset);
		yield return new WaitForSeconds(0.15f * SystemTime.GetTimeScale());
		ResetScale(center, offset, scaledOffset);

		ShowBar(bounds, center);
		yield return new WaitForSeconds(0.13f * SystemTime.GetTimeScale());

		// Cleared after one call so it cannot fire twice.
		if (m_delegateOnDespawnComplete != null)
		{
			m_delegateOnDespawnComplete(gameObject);
			m_delegateOnDespawnComplete = null;
		}

		CleanupCoroutines();
	}

	void ApplyScale(Vector2 scale, Vector2 offset, out Vector2 scaledOffset)
	{
		scaledOffset = offset;
		scaledOffset.Scale(scale);
		m_transform.Translate(offset - scaledOffset);
		m_transform.localScale = scale.WithZ(m_originalScale.z);
	}

	/// <summary>
	/// Undoes the translation made by ApplyScale and saves the new position. The scale stays as
	/// ApplyScale left it until the next ApplyScale or cleanup.
	/// </summary>
	void ResetScale(Vector2 center, Vector2 offset, Vector2 scaledOffset)
	{
		m_transform.Translate(scaledOffset - offset);
		m_originalPos = m_transform.position;
		offset = (center - (Vector2)m_originalPos);
	}

	/// <summary>
	/// This does nothing unless a run has started, so repeated calls are harmless.
	/// </summary>
	void CleanupCoroutines()
	{
		if (m_coroutineRunning)
		{
			// An override bar is deactivated and kept for reuse. A spawned bar is despawned.
			if (m_barSpriteOverride != null)
			{
				m_barSpriteOverride.SetActive(false);
			}
			else if (m_barSprite != null)
			{
				m_barSprite.Despawn();
			}

			m_transform.position = m_originalPos;
			m_transform.localScale = m_originalScale;
			m_coroutineRunning = false;

			if (m_despawnAction == eDespawnAction.Deactivate)
			{
				// SetActive(false) triggers OnDisable, which calls this again; m_coroutineRunning
				// is already false here, so the inner call does nothing.
				gameObject.SetActive(false);
			}
			if (m_despawnAction == eDespawnAction.Destroy)
			{
				gameObject.Despawn();
			}
			m_despawnAction = eDespawnAction.None;

			m_coroutineRunning = false;
		}
	}

	void ShowBar(Bounds bounds, Vector2 center)
	{
		// The width falls back to the bounds width and the height to 1, and a spawned bar is 1.5
		// times as wide. For example, m_width 0 and a bounds width of 4 give a bar 6 wide and 1
		// tall.
		float width = m_width;
		if (width <= 0)
		{
			width = bounds.size.x;
		}
		float height = m_height > 0? m_height: 1;

		if (m_barSpriteOverride != null)
		{
			// The override is detached from its parent, so OnDestroy has to destroy it explicitly.
			m_barSpriteOverride.transform.parent = null;
			m_barSprite = m_barSpriteOverride;
			m_barSprite.SetActive(true);
		}
		else
		{
			m_barSprite = Constants.Get.m_prefabPixelSprite.SpawnBegin(center.WithZ(m_transform.position.z));
			m_barSprite.transform.parent = m_transform.parent;
			m_barSprite.transform.localScale = new Vector3(width * 1.5f, height, 1);
			m_barSprite.SpawnFinalize();
			exSprite sprite = m_barSprite.GetComponent<exSprite>();
			if (SystemLevel.HasInstance())
			{
				sprite.renderCamera = SystemLevel.GetCameraGUI();
			}
			sprite.color = m_colour;
		}

		// A zero scale hides the object while the bar shows.
		m_transform.localScale = Vector3.zero;
	}

	void HideBar()
	{
		if (m_barSpriteOverride != null)
		{
			m_barSpriteOverride.SetActive(false);
		}
		else
		{
			// This assumes ShowBar ran first and set m_barSprite.
			m_barSprite.Despawn();
			m_barSprite = null;
		}
	}

	/// <summary>
	/// Hides renderers only on this object and its direct children, unlike HideAllRenderers, which
	/// walks every descendant. It relies on m_transform having been set, for example by OnEnable.
	/// </summary>
	void MsgSpawnEffect()
	{
		if (GetComponent<Renderer>() != null)
		{
			GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < m_transform.childCount; i++)
		{
			Transform child = m_transform.GetChild(i);
			if (child.GetComponent<Renderer>() != null)
			{
				child.GetComponent<Renderer>().enabled = false;
			}
		}
		PlaySpawnEffect();
	}

	void OnDestroy()
	{
		if (m_barSpriteOverride != null)
		{
			Destroy(m_barSpriteOverride);
		}
	}

	/// <summary>
	/// Recurses through the whole hierarchy below trans.
	/// </summary>
	static void HideAllRenderers(Transform trans)
	{
		if (trans.GetComponent<Renderer>() != null)
		{
			trans.GetComponent<Renderer>().enabled = false;
		}
		for (int i = 0; i < trans.childCount; i++)
		{
			HideAllRenderers(trans.GetChild(i));
		}
	}

	static void ShowAllRenderers(Transform trans)
	{
		if (trans.GetComponent<Renderer>() != null)
		{
			trans.GetComponent<Renderer>().enabled = true;
		}
		for (int i = 0; i < trans.childCount; i++)
		{
			ShowAllRenderers(trans.GetChild(i));
		}
	}
}
