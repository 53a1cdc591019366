/*
 * Target platforms, each a distinct power of two from 1 to 16.
 */
using UnityEngine;

public enum ePlatform
{
	PC			= 1,
	XBOne		= 2,
	PS4			= 4,
	WiiU		= 8,
	OUYA		= 16
}
