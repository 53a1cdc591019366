/*
 * A pooled visual effect that, when spawned, offsets and grid-snaps itself, sets its facing and
 * mirroring, picks a sprite clip by facing angle and can spawn a companion object. Start registers
 * the clips with the sprite animator before OnSpawn plays any of them by name. Each frame Update
 * despawns the effect when its animation stops or its lifetime runs out, fading sprite alpha over
 * the last part of that lifetime. It spawns a follow-up object on the way out. The public
 * Anim-prefixed methods are animation events that shake the camera, control slow motion or vibrate
 * controllers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Effect : MonoBehaviour
{
	/// <summary>
	/// Lifetime in seconds; zero or less turns off both the timed despawn and the fade.
	/// </summary>
	[SerializeField] private float m_destroyAfterTime;
	[SerializeField] private bool m_destroyOnAnimEnd = true;

	/// <summary>
	/// Length of the fade that ends exactly at m_destroyAfterTime, so with lifetime 2 and fade 0.5
	/// the alpha starts dropping at 1.5 seconds.
	/// </summary>
	[SerializeField] private float m_fadeOutTime;

	[SerializeField] private GameObject m_alsoSpawn;
	[SerializeField] private GameObject m_spawnOnDestroy;

	/// <summary>
	/// Grid size used to snap the spawn position; values not above float.Epsilon skip snapping.
	/// </summary>
	[SerializeField] private float m_snap;

	[SerializeField] private bool m_freeRotate = true;
	[SerializeField] private bool m_canFlip = true;
	[SerializeField] private bool m_randomAnimation;
	[SerializeField] private exSpriteAnimClip m_animationDefault;
	/// <summary>
	/// Clips keyed by angle range; both OnSpawn and OnDirectionChange take the first entry in list
	/// order whose range holds the angle.
	/// </summary>
	[SerializeField] private List<AnimAngle> m_angleAnimations;
	[SerializeField] private MinMaxRange m_offsetX = new MinMaxRange(0);
	[SerializeField] private MinMaxRange m_offsetY = new MinMaxRange(0);
	[SerializeField] private MinMaxRange m_startAngle = new MinMaxRange(0);
	[SerializeField] private MinMaxRange m_startFrame = new MinMaxRange(0);
	[SerializeField] private bool m_parentToRoomOnSpawn;

	private Transform m_transform;
	private exSpriteAnimation m_animComponent;
	private exSprite m_spriteComponent;
	private float m_timeSinceSpawn;
	/// <summary>
	/// Set from the normalised facing plus start angle in InitialiseOrientation; Recycle replaces
	/// it with the prefab's local rotation.
	/// </summary>
	private Quaternion m_originalRotation;
	private string m_animLoopAnimName;
	private float m_fadeAlphaStart = 1.0f;
	/// <summary>
	/// Time within the clip to restart from once it stops; -1 means no loop point, and Update only
	/// treats values above zero as set.
	/// </summary>
	private float m_animLoopStartTime = -1;
	/// <summary>
	/// Added to the rotation while x-scale is negative, so the mirrored sprite still points along
	/// the movement direction.
	/// </summary>
	private static readonly Quaternion FLIP_ROTATION = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));

	public Quaternion GetOriginalRotation()
	{
		return m_originalRotation;
	}

	/// <summary>
	/// Mirrors, switches clip and rotates to follow a new direction, in that order, because the
	/// rotation step reads the x-scale the mirror step may have just changed.
	/// </summary>
	public void OnDirectionChange(Vector2 direction)
	{
		// Flip
		if (m_canFlip)
		{
			// Mirrors when the sign of the scale disagrees with the direction, e.g. scale.x 1 and
			// direction (-1, 0) gives false != true, so scale.x becomes -1.
			if ((m_transform.localScale.x < 0) != (direction.x < 0))
			{
				m_transform.localScale = new Vector3(-m_transform.localScale.x, m_transform.localScale.y, m_transform.localScale.z);
			}
		}

		// Angle animations
		if (m_angleAnimations.Count > 0)
		{
			exSpriteAnimClip animation = null;
			float angle = Utils.GetDirectionRotation(direction).eulerAngles.z;

			foreach (AnimAngle animAngle in m_angleAnimations)
			{
				if (animAngle.m_animation != null &&
					Utils.IsWithinAngle(angle, animAngle.m_angleRange.Min, animAngle.m_angleRange.Max))
				{
					animation = animAngle.m_animation;
					break;
				}
			}

			if (m_animComponent != null && animation != null && !m_randomAnimation &&
				m_animComponent.GetCurrentAnimation().name != animation.name)
			{
				// Passing the current frame index keeps the animation's progress instead of
				// restarting the new clip.
				m_animComponent.Play(animation.name, m_animComponent.GetCurFrameIndex());
			}
		}

		// Rotation
		if (m_freeRotate)
		{
			m_transform.rotation = m_transform.localScale.x < 0 ?
				Utils.GetDirectionRotation(direction) * FLIP_ROTATION : Utils.GetDirectionRotation(direction);
		}
	}

	void Start()
	{
		// Clips are added here so OnSpawn and InitialiseOrientation can later play them by name.
		m_animComponent = GetComponent<exSpriteAnimation>();
		m_spriteComponent = GetComponent<exSprite>();

		if (m_animationDefault != null && m_animComponent != null)
		{
			m_animComponent.AddAnimation(m_animationDefault);
		}

		if (m_angleAnimations != null && m_animComponent != null)
		{
			foreach (AnimAngle animAngle in m_angleAnimations)
			{
				if (animAngle.m_animation != null)
				{
					m_animComponent.AddAnimation(animAngle.m_animation);
				}
			}
		}

		OnSpawn();
	}

	void Recycle(GameObject prefab)
	{
		// Resets the per-life timer and fade start so a reused instance fades and expires like a
		// fresh one.
		m_timeSinceSpawn = 0;
		m_originalRotation = prefab.transform.localRotation;
		m_fadeAlphaStart = 1.0f;
	}

	void OnSpawn()
	{
		// Cached first because every step below goes through m_transform.
		m_transform = transform;

		// Parents to the current room only if the effect has no parent and both a level and a room
		// exist.
		if (m_parentToRoomOnSpawn && transform.parent == null &&
			Singleton<SystemLevel>.HasInstance() && SystemLevel.GetCurrentRoom() != null)
		{
			transform.parent = SystemLevel.GetCurrentRoom().transform;
		}

		if (m_animComponent != null && m_animComponent.playAutomatically)
		{
			m_animComponent.PlayDefault();
		}

		// Transform
		if ((int)m_offsetX != 0 || (int)m_offsetY != 0)
		{
			m_transform.Translate(new Vector3(m_offsetX, m_offsetY, 0), Space.Self);
		}

		if (m_snap > float.Epsilon)
		{
			// Snaps only x and y; z is kept so the draw depth does not change.
			m_transform.position = Utils.Snap(m_transform.position, m_snap).WithZ(m_transform.position.z);
		}

		if (m_alsoSpawn)
		{
			// The companion copies this effect's scale, so it mirrors with it; the message between
			// SpawnBegin and SpawnFinalize lets components on this object adjust it before it is
			// finalised.
			GameObject alsoSpawned = ExtentionsMethodsPool.SpawnBegin(m_alsoSpawn, (Vector2)m_transform.position, m_transform.rotation);
			alsoSpawned.transform.localScale = m_transform.localScale;
			SendMessage(Constants.MSG_ONOBJECTSPAWN, alsoSpawned, SendMessageOptions.DontRequireReceiver);
			ExtentionsMethodsPool.SpawnFinalize(alsoSpawned);
		}

		InitialiseOrientation();

		if (m_randomAnimation && m_animComponent != null && m_animComponent.animations.Count > 0)
		{
			// Replaces the clip InitialiseOrientation played with a random registered one,
			// starting at a frame drawn from m_startFrame.
			m_animComponent.Play(m_animComponent.animations[UnityEngine.Random.Range(0, m_animComponent.animations.Count)].name, (int)m_startFrame.GetRandom());
		}
	}

	void Update()
	{
		bool destroy = false;
		// Despawn on animation end takes priority, so the loop restart below never runs on an
		// effect that is ending.
		if (m_destroyOnAnimEnd && m_animComponent != null && !m_animComponent.IsPlaying())
		{
			destroy = true;
		}

		if (!destroy && m_animLoopStartTime > 0 && m_animComponent != null && !m_animComponent.IsPlaying())
		{
			// Restarts the recorded clip at the time set by AnimLoopStart once it stops, repeating
			// the section from that point onward.
			m_animComponent.Play(m_animLoopAnimName, m_animLoopStartTime);
		}

		m_timeSinceSpawn += Time.deltaTime;

		if (m_destroyAfterTime > 0 && m_timeSinceSpawn >= m_destroyAfterTime)
		{
			destroy = true;
		}
		else if (m_destroyAfterTime > 0 && m_fadeOutTime > 0)
		{
			if (m_timeSinceSpawn > m_destroyAfterTime - m_fadeOutTime)
			{
				// Blends from the captured alpha to zero across the fade window; with lifetime 2,
				// fade 0.5 and 1.75 seconds elapsed, t = 0.25 / 0.5 = 0.5, so alpha is half the
				// start value.
				m_spriteComponent.color = m_spriteComponent.color.WithAlpha(Mathf.Lerp(m_fadeAlphaStart, 0, (m_timeSinceSpawn - (m_destroyAfterTime - m_fadeOutTime)) / m_fadeOutTime));
			}
			else
			{
				// Before the window the current alpha is tracked, so the fade starts from whatever
				// alpha the sprite had, not from 1.
				m_fadeAlphaStart = m_spriteComponent.color.a;
			}
		}

		if (destroy)
		{
			// Spawned before Despawn so the follow-up still reads this effect's position, rotation
			// and scale.
			SpawnOnDestroy();
			gameObject.Despawn();
		}
	}

	/// <summary>
	/// Folds mirroring into an angle in [0, 360), stores the original rotation, picks the matching
	/// clip, then mirrors effects facing the left half (between 90 and 270) with a 180 degree turn,
	/// so angle 180 at scale 1 becomes angle 360 at scale -1.
	/// </summary>
	private void InitialiseOrientation()
	{
		float angle = m_transform.eulerAngles.z;
		Vector3 scale = m_transform.localScale;

		// Correct scale
		if (scale.x < 0)
		{
			// A negative scale already faces the other way, so it is counted as an extra half turn
			// and the scale made positive.
			angle = angle + 180;
			scale.x = Mathf.Abs(scale.x);
		}

		// Correct the angle to be within [0, 360)
		while (angle >= 360)
		{
			angle -= 360;
		}

		while (angle < 0)
		{
			angle += 360;
		}

		m_originalRotation.eulerAngles = new Vector3(0, 0, angle + (float)m_startAngle + ((m_canFlip && scale.x < 0) ? 180 : 0));

		// Get the correct animation
		exSpriteAnimClip animation = m_animationDefault;

		foreach (AnimAngle animAngle in m_angleAnimations)
		{
			if (animAngle.m_animation != null &&
				Utils.IsWithinAngle(angle, animAngle.m_angleRange.Min, animAngle.m_angleRange.Max))
			{
				animation = animAngle.m_animation;
				break;
			}
		}

		// Initial animation
		if (m_animComponent != null)
		{
			// With no default or matching angle clip, the first registered clip is used.
			if (animation == null && m_animComponent.animations.Count > 0)
			{
				animation = m_animComponent.animations[0];
			}

			if (animation != null && !m_randomAnimation)
			{
				m_animComponent.Play(animation.name, (int)(float)m_startFrame);
			}
		}

		// Flip logic
		bool setFlip = m_canFlip && angle > 90 && angle < 270;

		if ((scale.x < 0) != setFlip)
		{
			angle += 180;
			scale.x = -scale.x;
		}

		// Fixed-rotation effects drop the angle but keep the mirroring chosen above.
		if (m_freeRotate == false)
		{
			angle = 0;
		}

		angle += (float)m_startAngle;

		// Set the transform
		m_transform.eulerAngles = new Vector3(0, 0, angle);
		m_transform.localScale = scale;
	}

	private void SpawnOnDestroy()
	{
		// Don't spawn while the level is unloading
		if (m_spawnOnDestroy && !SystemMain.GetDeloadInProgress())
		{
			GameObject spawnedOnDestroy = ExtentionsMethodsPool.SpawnBegin(m_spawnOnDestroy, (Vector2)m_transform.position, m_transform.rotation);
			// Only the mirroring sign is passed on; the follow-up's own scale otherwise stays 1.
			spawnedOnDestroy.transform.localScale = new Vector3(Mathf.Sign(m_transform.localScale.x), 1, 1);
			SendMessage(Constants.MSG_ONOBJECTSPAWN, spawnedOnDestroy, SendMessageOptions.DontRequireReceiver);
			ExtentionsMethodsPool.SpawnFinalize(spawnedOnDestroy);
		}
	}

	// Animation events
	public void AnimShake1(float time)
	{
		// Each AnimShakeN passes the event's duration to the level camera, rising from Tiny at 1
		// to Mega at 5.
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Tiny);
	}

	public void AnimShake2(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
	}

	public void AnimShake3(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
	}

	public void AnimShake4(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
	}

	public void AnimShake5(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
	}

	public void AnimSlowMo(float speed)
	{
		// Keyed by this object's name so AnimSlowMoEnd and AnimSlowMoPause address the same
		// slow-motion request.
		SystemTime.SlowMoBegin(name, speed);
	}

	public void AnimSlowMoEnd()
	{
		SystemTime.SlowMoEnd(name);
	}

	public void AnimSlowMoPause(float time)
	{
		SystemTime.SlowMoPause(name, time);
	}

	void AnimPlayAnim(UnityEngine.Object animation)
	{
		Animation animComponent = GetComponent<Animation>() as Animation;
		AnimationClip animClip = animation as AnimationClip;

		// Play returns false when the clip is not on the Animation component, so the clip is added
		// under its own name and played again.
		if (animComponent != null && animClip != null &&
			!animComponent.Play(animClip.name))
		{
			animComponent.AddClip(animClip, animClip.name);
			animComponent.Play(animClip.name);
		}
	}

	public void AnimGlobalControllerVibration1(float time)
	{
		// The three vibration events differ only in the named preset passed on.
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

	void MsgSpawnOnDestroy()
	{
		// Lets other objects trigger the follow-up spawn by message without despawning this
		// effect.
		SpawnOnDestroy();
	}

	void AnimLoopStart()
	{
		// Records the current clip and its time as the loop point that Update restarts from once
		// the clip stops.
		if (m_animComponent.GetCurrentAnimation() != null)
		{
			m_animLoopStartTime = m_animComponent.GetCurrentAnimation().time;
			m_animLoopAnimName = m_animComponent.GetCurrentAnimation().name;
		}
	}
}
