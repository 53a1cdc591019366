/*
 * Options for which damage sources may apply: non-friendly, any, hero or non-hero.
 */
using UnityEngine;

public enum eAllowedDamageSource
{
	NonFriendly,
	Any,
	Hero,
	NonHero
}
