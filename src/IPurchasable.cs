/*
 * Contract for a shop item: base cost, display text, bot eligibility, animation, hero stat
 * modifiers and item type.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IPurchasable
{
	float		GetBaseCost();
	string		GetDisplayName();
	string		GetDescription();
	bool		GetShouldBotsPurchase();
	exSpriteAnimClip	GetPurchasableAnim();
	List<HeroStatModifier>	GetHeroStatModifiers();
	ePurchasableType GetPurchasableType();
}
