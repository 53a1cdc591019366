/*
 * After each frame's updates, snaps x and y using m_snapToValue, keeping z.
 */
using UnityEngine;

public class Snapper : MonoBehaviour {

	[SerializeField] private float m_snapToValue = 1;
	private void LateUpdate(){
		if(m_snapToValue > float.Epsilon){
		transform.position = ((Vector2)transform.position).Snap(m_snapToValue).WithZ(transform.position.z);
		}
	}
}
