/*
 * Shows Constants.m_versionString on this object's TextMesh, if one is attached, at Start.
 */
using UnityEngine;

public class MenuBuildNumber : MonoBehaviour 
{
	void Start()
	{
		TextMesh t = GetComponent<TextMesh>();

		if( t )
		{
			t.text = Constants.m_versionString;
		}
	}

	void Update () 
	{
	
	}
}
