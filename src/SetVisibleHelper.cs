using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hides an object's renderers and later restores only the ones this helper turned off.
/// </summary>
class SetVisibleHelper
{
	public void SetVisible(GameObject obj, bool visible)
	{
        if (!visible)
		{
			foreach( Renderer r in obj.GetComponentsInChildren<Renderer>() )
			{
				if( r.enabled ) // don't unhide it on restore since it was already hidden and getting unhidden will flash it
				{
					m_renderers.Add( r );
					r.enabled = false;
				}
			}
		}
		else
		{
			// A renderer that was already off stays off on restore, because it was never recorded.
			for (int i = 0; i < m_renderers.Count; ++i)
			{
				Renderer r = m_renderers[i];
                r.enabled = true;
			}
			m_renderers.Clear();
		}
	}

	List<Renderer> m_renderers = new List<Renderer>();
}
