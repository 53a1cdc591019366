/*
 * Keeps a screen flicker overlay over the hero, scaled to the camera zoom, and blends its position
 * toward a focus point. Focus requests are kept as an ordered list of source and point pairs; the
 * newest is active, and clearing the active source falls back to the newest remaining. Update
 * moves m_focusRatio toward 1 while a focus exists and toward 0 otherwise. With reduced flicker
 * the overlay follows smoothly every frame; otherwise it moves only when the sprite frame changes,
 * using a grid-snapped hero position. Spawn and despawn clips are played on request, and the
 * OnSpawnComplete animation event switches to the loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectFlicker : MonoBehaviour
{
	private exSpriteAnimation m_spriteAnimComponent;
	private int m_currentFrame = -1;

	private Vector3 m_focusPoint = Vector3.zero;
	private string m_focusPointSource;
	private float m_focusRatio;

	/// <summary>
	/// Entries are never merged, so one source may appear several times; ClearFocusPoint removes
	/// every entry for it.
	/// </summary>
	private List<KeyValuePair<string, Vector2>> m_focusPoints = new List<KeyValuePair<string, Vector2>>();

	public int m_snapSize = 8;
	public float m_baseOrthographicSize = 60.0f;
	public float m_focusChangeSpeed = 1.0f;

	public void SetFocusPoint(string source, Vector2 point)
	{
		m_focusPoints.Add(new KeyValuePair<string, Vector2>(source, point));

		SetFocusPointInternal(source, point);
	}

	public void SetFocusPointInstant(string source, Vector2 point)
	{
		m_focusPoints.Add(new KeyValuePair<string, Vector2>(source, point));

		SetFocusPointInternal(source, point);
		// Jumps the blend straight to the new point instead of easing in from the hero.
		m_focusRatio = 1.0f;

		Reposition(false);
	}

	private void SetFocusPointInternal(string source, Vector2 point)
	{
		m_focusPoint = point;
		m_focusPoint.z = transform.position.z;
		m_focusRatio = 0.0f;
		m_focusPointSource = source;
	}

	public void ClearFocusPoint(string source)
	{
		// Nothing is removed unless a focus is active.
		if (m_focusPointSource != null)
		{
			m_focusPoints.RemoveAll(item => item.Key == source);

			if (m_focusPointSource == source && m_focusPoints.Count > 0)
			{
				// Falling back to the newest remaining entry resets the ratio to 0, so the overlay
				// eases toward it again.
				SetFocusPointInternal(m_focusPoints[m_focusPoints.Count - 1].Key, m_focusPoints[m_focusPoints.Count - 1].Value);
			}
			else if (m_focusPointSource == source)
			{
				m_focusPointSource = null;
			}
		}
	}

	public void ClearFocusPointInstant(string source)
	{
		ClearFocusPoint(source);

		if (m_focusPointSource == null)
		{
			// Only drops the blend at once when no focus remains; otherwise the fallback point
			// eases in from 0.
			m_focusRatio = 0;
		}

		Reposition(false);
	}

	// Use this for initialization
	void Start()
	{
		m_spriteAnimComponent = GetComponent<exSpriteAnimation>();
	}

	// Update is called once per frame
	void Update()
	{
		if (m_focusPointSource != null && m_focusRatio < 1.0f)
		{
			m_focusRatio += Time.deltaTime * m_focusChangeSpeed;
		}
		else if (m_focusPointSource == null && m_focusRatio > 0.0f)
		{
			m_focusRatio -= Time.deltaTime * m_focusChangeSpeed;
		}

		m_focusRatio = Mathf.Clamp01(m_focusRatio);

		if (SystemMenu.GetReducedFlicker())
		{
			Reposition(true);
		}
		else
		{
			int curFrame = m_spriteAnimComponent.GetCurFrameIndex();

			if (curFrame != m_currentFrame)
			{
				m_currentFrame = curFrame;
				Reposition(false);
			}
		}

		// Scales against the base size, so an orthographic size of 120 with base 60 gives scale 2.
		float cameraScale = SystemLevel.GetCamera().GetComponent<Camera>().orthographicSize / m_baseOrthographicSize;

		transform.localScale = Vector3.one * cameraScale;
	}

	public void Reposition(bool smooth = false)
	{
		GameObject heroObject = SystemLevel.GetHeroObject();

		if (heroObject != null)
		{
			if (smooth)
			{
				Vector3 heroPosition = heroObject.transform.position.WithZ(transform.position.z);

				transform.position = Vector3.Lerp(heroPosition, m_focusPoint, m_focusRatio);
			}
			else
			{
				float multiplier = 1.0f / m_snapSize;

				// Rounds the hero to the nearest grid multiple, e.g. x 13 with grid 8 gives
				// floor(1.625 + 0.5) * 8 = 16.
				Vector3 heroPosition = new Vector3(
					Mathf.Floor((heroObject.transform.position.x * multiplier) + 0.5f) * m_snapSize,
					Mathf.Floor((heroObject.transform.position.y * multiplier) + 0.5f) * m_snapSize,
					transform.position.z);

				transform.position = Vector3.Lerp(heroPosition, m_focusPoint, m_focusRatio);
			}
		}
	}

	public void PlaySpawnAnim()
	{
		m_spriteAnimComponent.gameObject.SetActive(true);
		m_spriteAnimComponent.Play("ScreenFlickerSpawn");

		Reposition(false);
	}

	public void PlayDespawnAnim()
	{
		if (Singleton<SystemLevel>.HasInstance())
		{
			SystemLevel.GetGUI().Hide("Spawn", false);
		}

		m_spriteAnimComponent.gameObject.SetActive(true);
		m_spriteAnimComponent.Play("ScreenFlickerDespawn");

		Reposition(false);
	}

	public bool GetTransitioning()
	{
		return m_spriteAnimComponent.IsPlaying("ScreenFlickerSpawn") || m_spriteAnimComponent.IsPlaying("ScreenFlickerDespawn");
	}

	// Animation events

	private void OnSpawnComplete()
	{
		SystemLevel.GetGUI().Show("Spawn");
		// The overlay object stays hidden while reduced flicker is on.
		m_spriteAnimComponent.gameObject.SetActive(!SystemMenu.GetReducedFlicker());

		if (!SystemMenu.GetReducedFlicker())
		{
			m_spriteAnimComponent.Play("ScreenFlickerLoop");
		}

		Reposition(false);
	}
}
