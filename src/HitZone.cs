/*
 * Pins this object to its parent's position and rotation, keeping its start-time local offset as
 * an unrotated, unscaled world-space offset.
 */
using UnityEngine;

public class HitZone : MonoBehaviour
{
	Vector3 m_originalPosition;
	Quaternion m_originalRotation;

	void Start()
	{
		OnSpawn();
	}

	private void OnSpawn()
	{
		m_originalPosition = transform.localPosition;
		m_originalRotation = transform.localRotation;
	}

	private void Update ()
	{
		if(transform.parent)
		{
			transform.position = transform.parent.position + m_originalPosition;
			transform.rotation = transform.parent.rotation * m_originalRotation;
		}
	}
}
