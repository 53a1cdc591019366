/*
 * Holds inspector-set cost, idle and active animation clips, display name and description; it has
 * no behaviour.
 */
using UnityEngine;

public class Purchasable : MonoBehaviour {

	[SerializeField] public float m_cost = 0;
	[SerializeField] public exSpriteAnimClip m_animIdle = null;
	[SerializeField] public exSpriteAnimClip m_animActive = null;

	[SerializeField] public string m_displayName = string.Empty;
	[SerializeField] public string m_description = string.Empty;

}
