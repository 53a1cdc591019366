/*
 * A MenuButton subclass that adds only empty Start and Update methods.
 */
using UnityEngine;

public class MenuButtonAnimated : MenuButton
{
	void Start()
	{
	
	}

	void Update()
	{

	}
}
