/// <summary>
/// Matches eHeroStatTypes value for value, but has no Count entry.
/// </summary>
public enum eHeroUpgradeType
{
	None = -1,

	Vitality,	// health
	Strength,	// physical
	Dexterity,	// speed, quickness, deftness, and coordination
	Wisdom,		// magical damage
	Charisma	// Social
}
