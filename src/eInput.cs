/*
 * Seven input actions numbered 0 to 6, so Count equals seven.
 */
using UnityEngine;

public enum eInput
{
	Left = 0,
	Right = 1,
	Up = 2,
	Down = 3,
	Action = 4,
	Alt = 5,
	Start = 6,

	Count
}
