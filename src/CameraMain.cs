/*
 * Moves an orthographic camera toward a world rectangle by blending position and size along an
 * animation curve, then chasing the blended point with a lag scaled by frame time; screen shake is
 * added only to the final transform. SetTarget and SnapPosition feed this normal path. A keyed
 * zoom stack overrides it, and while a zoom is active those calls only update the stored return
 * position or size. When dynamic zoom targets are registered, Update skips the curve transition
 * and instead frames the bounding box of those objects. Awake must run first, because most methods
 * use the camera it caches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraMain : MonoBehaviour
{
	/// <summary>
	/// Settings for one zoom pushed through ZoomStart; a transition time of zero or less applies
	/// that zoom instantly.
	/// </summary>
	[Serializable]
	public class ZoomParams
	{
		public bool m_zoomOnHero;
		public bool m_zoomOnRoom;
		public Vector2 m_position = Vector2.zero;
		public float m_orthographicSize = 60.0f;
		public float m_transitionInTime = 1.0f;
		public float m_transitionOutTime = 1.0f;
	};

	[SerializeField]
	private float m_time = 1.0f;
	[SerializeField]
	private float m_responsiveness = 10.0f;
	[SerializeField]
	private float m_speed = 0.0f;
	[SerializeField]
	private AnimationCurve m_curve = null;
	[SerializeField]
	private float[] m_shakeIntensities		= { 0.25f, 1.0f, 2.0f, 5.0f };
	[SerializeField]
	private float[] m_shakeSpeeds			= { 60.0f, 60.0f, 60.0f, 60.0f };
	[SerializeField]
	private float m_orthographicSizeMin		= 60.0f;
	[SerializeField]
	private Vector2 m_centerOffset			= Vector2.zero;
	[SerializeField]
	private Vector2 m_edgeBuffer			= Vector2.zero;
	[SerializeField]
	private float m_orthographicSizeSnap	= 5.0f;
	[SerializeField]
	private float m_focusObjectZoomInSpeed	= 1.0f;
	[SerializeField]
	private float m_focusObjectZoomOutSpeed	= 1.0f;
	[SerializeField]
	private float m_focusObjectPositionSpeed = 1.0f;

	private Camera m_camera = null;
	/// <summary>
	/// Centre of the last rectangle SetTarget accepted, used to ignore later requests that move it
	/// by less than one unit.
	/// </summary>
	private Vector2 m_lastZoomCenter = Vector2.one;
	private Vector2 m_posForDepthHandler = Vector2.zero;
	/// <summary>
	/// Smoothed camera position without shake; Update eases it toward m_targetSmooth so that shake
	/// never builds up in it.
	/// </summary>
	private Vector3 m_actual;

	private Vector2 m_target;
	private Vector2 m_prevTarget;
	/// <summary>
	/// Point on the curve between m_prevTarget and m_target for the current transition; Update's
	/// chase step aims at it.
	/// </summary>
	private Vector3 m_targetSmooth;

	private float m_orthographicSizeTarget;
	private float m_orthographicSizePrevTarget;
	private float m_orthographicSizeTargetSmooth;

	/// <summary>
	/// Counts down from m_transitionTime; the curve transition runs only while it is positive.
	/// </summary>
	private float m_transitionTimer;
	private float m_transitionTime		= 1.0f;

	private float m_shakeTimer;
	private float m_shakeIntensity		= 0.2f;
	private float m_shakeSpeed			= 60.0f;

	// Post-zoom location
	private Vector2 m_zoomOldPos		= Vector2.zero;
	/// <summary>
	/// Where the camera returns once the last zoom source stops; SetTarget and SnapPosition write
	/// here instead of moving the camera while a zoom is active.
	/// </summary>
	private float m_zoomOldSize			= 60.0f;

	// Priority zoom variables
	private ZoomParams m_zoom;
	private bool m_zoomIsCutscene		= true;

	// Zoom stack
	private List<KeyValuePair<string, ZoomParams>> m_zoomSources = new List<KeyValuePair<string, ZoomParams>>();

	// Dynamic zoom variables
	private List<GameObject> m_dynamicZoomTargets = new List<GameObject>();

	public Vector2 GetPosForDepthHandler()
	{
		return m_posForDepthHandler;
	}

	/// <summary>
	/// The rectangle is grown so that its original area fills only the safe-zone box of the
	/// viewport, e.g. safe zone 0.1 gives a box from 0.1 to 0.9; an 80-unit width becomes 100, with
	/// 10 added on each side.
	/// </summary>
	public void SetTarget(Rect rect, Vector2 worldOffset, bool snap = false)
	{
		// Adjust target so that the hero is moved down the screen, to allow for the UI
		float safezone = SystemMenu.GetSafeZoneRatio();
		Rect targetZone = Rect.MinMaxRect(safezone,safezone, 1.0f - safezone, 1.0f - safezone);
		// When the GUI camera exists, the bottom margin grows by the GUI height as a fraction of
		// that camera's full view height.
		if (Singleton<SystemLevel>.HasInstance()
			&& SystemLevel.GetCameraGUI()
			&& SystemLevel.GetGUI())
		{
			float scale = SystemLevel.GetGUI().GetCurrentHeight() / (SystemLevel.GetCameraGUI().orthographicSize * 2.0f);
			targetZone.yMin += scale;
		}
		float unitZoneWidth = rect.width / targetZone.width;
		float unitZoneHeight = rect.height / targetZone.height;
		rect.xMin -= targetZone.xMin * unitZoneWidth;
		rect.xMax += (1.0f - targetZone.xMax) * unitZoneWidth;
		rect.yMin -= targetZone.yMin * unitZoneHeight;
		rect.yMax += (1.0f - targetZone.yMax) * unitZoneHeight;
		rect.center += worldOffset + new Vector2(0.1f, 0.1f);

		// Changes of the centre under one unit are ignored unless snapping, so small jitter does
		// not restart a transition.
		if(( rect.center - m_lastZoomCenter ).sqrMagnitude < 1 && snap == false )
		{
			return;
		}
		m_lastZoomCenter = rect.center;

		m_posForDepthHandler = Utils.Snap( worldOffset, 200.0f );

		// Picks the orthographic size that fits both axes, e.g. 320x180 at aspect 16/9 gives
		// max(90, 90) = 90.
		float newOrthographic = Mathf.Max(rect.width * 0.5f / m_camera.aspect, rect.height * 0.5f);
		// While a zoom is active only the return size is updated; the camera itself stays on the
		// zoom.
		if( m_zoom != null )
		{
			m_zoomOldSize = newOrthographic;
			return;
		}
		m_orthographicSizePrevTarget = m_camera.orthographicSize;
		m_orthographicSizeTarget = newOrthographic;
		// Snapping writes the same position and size into every tracker, so Update has no
		// transition or lag left to run.
		if ( snap )
		{
			transform.position = new Vector3(rect.center.x, rect.center.y, transform.position.z);
			m_actual = transform.position;

			m_prevTarget = rect.center;
			m_target = rect.center;
			m_targetSmooth = transform.position;
			m_transitionTimer = 0.0f;
			m_transitionTime = 1.0f;

			m_camera.orthographicSize = m_orthographicSizeTarget;
			m_orthographicSizeTarget = m_camera.orthographicSize;
			m_orthographicSizePrevTarget = m_camera.orthographicSize;
			m_orthographicSizeTargetSmooth = m_camera.orthographicSize;
		}
		else
		{
			// Starting from m_actual rather than the old target makes a retarget mid-transition
			// continue from where the camera is now.
			m_prevTarget = m_actual;
			m_target = rect.center;

			if( m_speed > 1.0f )
			{
				m_transitionTime = (m_target - m_prevTarget).magnitude / m_speed;
			}
			m_transitionTime = m_time;
			m_transitionTimer = m_transitionTime;
		}
	}

	/// <summary>
	/// Jumps to pos minus m_centerOffset with no transition; during a zoom it only records that
	/// point as the return position.
	/// </summary>
	private void SnapPosition( Vector2 pos )
	{
		pos -= m_centerOffset;
		if( m_zoom != null )
		{
			m_zoomOldPos = pos;
			return;
		}

		transform.position = new Vector3( pos.x, pos.y, transform.position.z );
		m_actual = transform.position;

		m_prevTarget = pos;
		m_target = pos;
		m_targetSmooth = transform.position;
		m_transitionTimer = 0.0f;
		m_transitionTime = 1.0f;
		m_orthographicSizeTarget = m_camera.orthographicSize;
		m_orthographicSizePrevTarget = m_camera.orthographicSize;
		m_orthographicSizeTargetSmooth = m_camera.orthographicSize;

		m_posForDepthHandler = pos;
	}

	public bool GetOnScreen(Vector2 pos, float radius)
	{
		// Viewport corners (0,0) and (1,1) turned into world space give the visible area, which
		// the test widens by radius on every side.
		Vector2 min = m_camera.ViewportToWorldPoint(Vector3.zero);
		Vector2 max = m_camera.ViewportToWorldPoint(Vector3.one);
		return pos.x > min.x - radius && pos.y > min.y - radius && pos.x < max.x + radius && pos.y < max.y + radius;
	}

	public bool GetZoomed()
	{
		return m_zoom != null;
	}

	public bool GetZoomedCutscene()
	{
		return m_zoom != null && m_zoomIsCutscene;
	}

	public void SetZoomIsCutscene(bool cutscene)
	{
		m_zoomIsCutscene = cutscene;
	}

	public enum eShake
	{
		Tiny,
		Soft,
		Medium,
		Hard,
		Mega,
	};

	/// <summary>
	/// Same intensity only extends the timer to the longer duration; a different intensity replaces
	/// the current shake only when none is running or the new one is stronger, so weaker requests
	/// during a stronger shake are dropped.
	/// </summary>
	public void Shake(float time, eShake type)
	{
		int index = Mathf.Min((int)type, m_shakeIntensities.Length - 1);
		int speedIndex = Mathf.Min((int)type, m_shakeSpeeds.Length - 1);
		if (m_shakeIntensities[index] == m_shakeIntensity)
		{
			m_shakeTimer = Mathf.Max(m_shakeTimer, time);
		}
		else
		{
			if (m_shakeTimer <= 0.0f || (m_shakeIntensities[index] > m_shakeIntensity))
			{
				m_shakeIntensity = m_shakeIntensities[index];
				m_shakeSpeed = m_shakeSpeeds[speedIndex];
				m_shakeTimer = time;
			}
		}
	}

	/// <summary>
	/// Pushes the source onto the stack; the newest entry becomes the active zoom right away.
	/// </summary>
	public void ZoomStart(string source, ZoomParams zoom)
	{
		m_zoomSources.Add(new KeyValuePair<string, ZoomParams>(source, zoom));
		ZoomStartInternal(zoom);
	}

	private void ZoomStartInternal(ZoomParams zoom)
	{
		// Only the first zoom of a stack records the return point, so nested zooms still go back
		// to the pre-zoom view.
		if (m_zoom == null) // First
		{
			m_zoomOldPos = m_target;
			m_zoomOldSize = m_orthographicSizeTarget;
		}
		// Cleared before SnapPosition so that an instant zoom really moves the camera instead of
		// being stored as the return position.
		m_zoom = null;

		if (zoom.m_transitionInTime <= 0.0f)
		{
			m_camera.orthographicSize = zoom.m_orthographicSize;
			SnapPosition(zoom.m_position);
		}
		else
		{
			m_transitionTime = zoom.m_transitionInTime;
			m_transitionTimer = m_transitionTime;
			m_prevTarget = m_actual;
			m_target = zoom.m_position;
			m_orthographicSizePrevTarget = m_camera.orthographicSize;
			m_orthographicSizeTarget = zoom.m_orthographicSize;
		}
		Singleton<SystemLevel>.Get.SetFlickerFocusPointInstant("zoom", zoom.m_position);
		m_zoom = zoom;
	}

	/// <summary>
	/// Each pass removes the oldest entry, which counts as top only once it is the last left or
	/// shares the top key, so the camera restores the pre-zoom view rather than replaying each
	/// stacked zoom.
	/// </summary>
	public void ZoomStopAll()
	{
		while (m_zoomSources.Count > 0)
		{
			ZoomStop(m_zoomSources[0].Key);
		}
	}

	public void ZoomStop(string source)
	{
		// Top is checked before removal; removing a lower entry changes the stack but not the
		// camera.
		bool top = m_zoomSources.Count > 0 && m_zoomSources[m_zoomSources.Count - 1].Key == source;
		// Removes every entry with this key, so duplicates of one source are all dropped together.
		m_zoomSources.RemoveAll(delegate(KeyValuePair<string, ZoomParams> item)
		{
			return item.Key == source;
		});
		if (top)
		{
			if (m_zoomSources.Count > 0)
			{
				ZoomStartInternal(m_zoomSources[m_zoomSources.Count - 1].Value);
			}
			else
			{
				if (m_zoom == null && SystemDebug.ErrorsEnabled)
				{
					Debug.LogError("Camera: Stopped Zoom with null Zoom Params. Source: " + source);
				}
				// With no out-transition the size and position are restored at once; m_zoom is
				// cleared first so SnapPosition applies them.
				if (m_zoom == null || m_zoom.m_transitionOutTime <= 0.0f)
				{
					m_zoom = null;
					m_camera.orthographicSize = m_zoomOldSize;
					SnapPosition(m_zoomOldPos);
				}
				else
				{
					m_transitionTime = m_zoom.m_transitionOutTime;
					m_transitionTimer = m_transitionTime;
					m_prevTarget = m_actual;
					m_target = m_zoomOldPos;
					m_orthographicSizePrevTarget = m_camera.orthographicSize;
					m_orthographicSizeTarget = m_zoomOldSize;
					m_zoom = null;
				}
				Singleton<SystemLevel>.Get.ClearFlickerFocusPointInstant("zoom");

			}
		}
	}

	public void AddDynamicZoomTarget(GameObject obj)
	{
		m_dynamicZoomTargets.Add(obj);
	}

	public void RemoveDynamicZoomTarget(GameObject obj)
	{
		m_dynamicZoomTargets.Remove(obj);
	}

	public void ClearDynamicZoomTargets()
	{
		m_dynamicZoomTargets.Clear();
	}

	private void Awake()
	{
		// Cached here and registered globally before any Start, so other objects can find the main
		// camera during their own Start.
		m_camera = GetComponent<Camera>();
		SystemMain.SetCameraMain(m_camera);
	}

	private void Start()
	{
		// Seeds every tracker from the scene placement so the first Update leaves the camera where
		// it is.
		m_actual = transform.position;
		m_target = transform.position;
		m_prevTarget = transform.position;
		m_targetSmooth = transform.position;
		m_orthographicSizeTarget = m_camera.orthographicSize;
		m_orthographicSizePrevTarget = m_camera.orthographicSize;
		m_orthographicSizeTargetSmooth = m_camera.orthographicSize;
		m_transitionTimer = 0.0f;
		m_transitionTime = 0.1f;
	}

	private void Update()
	{
		Vector2 shake = Vector2.zero;
		if (m_shakeTimer > 0.0f)
		{
			m_shakeTimer -= Time.deltaTime;

			float amount = m_shakeIntensity * SystemMenu.GetScreenshakeMultiplier();
			// x and y use sines at one and two times the shake speed; scaling by 4 and then
			// clamping to ±amount flattens the peaks into a wobble bounded by the intensity.
			shake = new Vector2( Mathf.Clamp(4.0f * amount * Mathf.Sin(m_shakeSpeed * m_shakeTimer), -amount, amount), Mathf.Clamp(4.0f * amount * Mathf.Sin(2.0f * m_shakeSpeed * m_shakeTimer), -amount, amount) );
		}

		if (m_dynamicZoomTargets.Count == 0) // No dynamic zooming, retain standard functionality
		{
			if (m_transitionTimer > 0.0f)
			{
				// Progress runs from 0 to 1 as the timer counts down, e.g. time 1 and timer 0.25
				// give 0.75, which the curve then reshapes.
				float t = m_curve.Evaluate(1.0f - Mathf.Clamp01(m_transitionTimer / m_transitionTime));

				m_transitionTimer -= Time.smoothDeltaTime;
				m_targetSmooth.Set(m_prevTarget.x + ((m_target.x - m_prevTarget.x) * t), m_prevTarget.y + ((m_target.y - m_prevTarget.y) * t), transform.position.z);
				m_orthographicSizeTargetSmooth = m_orthographicSizePrevTarget + ((m_orthographicSizeTarget - m_orthographicSizePrevTarget) * t);
			}
			// Each frame closes a fraction of the remaining gap, e.g. 10 × 0.016 s = 0.16; the
			// 0.999 cap stops a long frame from overshooting.
			m_actual += (m_targetSmooth - m_actual) * Mathf.Min(0.999f, m_responsiveness * Time.smoothDeltaTime);
			m_camera.orthographicSize += (m_orthographicSizeTargetSmooth - m_camera.orthographicSize) * Mathf.Min(0.999f, m_responsiveness * Time.smoothDeltaTime);

			transform.position = m_actual + shake.ToVector3(0.0f);
		}
		else // Dynamic zooming
		{
			// Establish bounding box of dynamic zoom targets
			Bounds boundingBox;
			// The box starts as a zero-size box on the first target, so it always contains that
			// target even before encapsulation.
			boundingBox = new Bounds();
			boundingBox.center = m_dynamicZoomTargets[0].transform.position;
			foreach (GameObject dynamicZoomTarget in m_dynamicZoomTargets)
			{
				if (dynamicZoomTarget.GetComponent<Renderer>() != null)
				{
					boundingBox.Encapsulate(dynamicZoomTarget.GetComponent<Renderer>().bounds);
				}
				else
				{
					boundingBox.Encapsulate(dynamicZoomTarget.transform.position);
				}
			}
			boundingBox.Expand(new Vector3(m_edgeBuffer.x, m_edgeBuffer.y, 0.0f));
			// Extents are half sizes; dividing x by aspect turns the half width into
			// orthographic-size units to compare with the half height.
			Vector2 boundingBoxYX = boundingBox.extents;
			boundingBoxYX.x /= m_camera.aspect;

			// Determine zoom size, which must fit all objects with the smaller area (active screen area, not full backdrop)
			float safezone = 1.0f + SystemMenu.GetSafeZoneRatio() * 2.0f;
			// Multiplying by 1 + 2 × safe-zone ratio leaves room for the margin on both sides of
			// each axis.
			float zoomAxisX = boundingBoxYX.x * safezone;
			float zoomAxisY = boundingBoxYX.y * safezone;
			float target = Utils.Snap(Mathf.Max(m_orthographicSizeMin, Mathf.Max(zoomAxisX, zoomAxisY)), m_orthographicSizeSnap);

			// Use separate speeds for zooming in and zooming out
			float speed = m_focusObjectZoomInSpeed;
			// A target larger than the current size means zooming out, which uses its own speed.
			if (target > m_camera.orthographicSize)
			{
				speed = m_focusObjectZoomOutSpeed;
			}

			// Zoom and reposition
			m_camera.orthographicSize += (target - m_camera.orthographicSize) * speed * Time.deltaTime;
			// Eases toward the box centre with the shake added and 15 units lower, at a rate set
			// by m_focusObjectPositionSpeed per second.
			transform.position += (((Vector2)boundingBox.center + shake + Vector2.up * -15.0f).WithZ(transform.position.z) - transform.position) * m_focusObjectPositionSpeed * Time.deltaTime;
		}
	}
}
