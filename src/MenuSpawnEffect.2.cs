using UnityEngine;

public partial class MenuSpawnEffect
{
	/// <summary>
	/// The renderers are shown first, since hidden ones have no bounds. The bounds cover every
	/// active renderer under this object; with none, they are an empty box at the object's position.
	/// </summary>
	void FindBounds(out Bounds bounds, out Vector2 center)
	{
		if (m_transform == null)
		{
			m_transform = transform;
		}

		ShowAllRenderers(m_transform);

		bounds = new Bounds(m_transform.position, Vector3.zero);
		bool found = false;
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			if (!found)
			{
				bounds = renderer.bounds;
				found = true;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		center = bounds.center;
	}
}
