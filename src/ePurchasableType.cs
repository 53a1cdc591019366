/// <summary>
/// Kinds of shop item, with None as the default zero value.
/// </summary>
public enum ePurchasableType
{
	None,
	Spell,
	Artifact,
	Potion,
	Weapon
}
