/*
 * Named colour slots, with None first and two generic numbered slots last.
 */
using UnityEngine;

public enum eColour
{
	None,

	FadeToFloor,
	BloodPool,
	GoArrow,
	DeadPlayer,
	GuiBrown,
	HeroBlood,
	Gold,

	Colour8,
	Colour9
}
