public enum eHeroStatTypes
{
	None = -1,

	Vitality, // health
	Strength, // physical
	Dexterity, // speed, quickness, deftness, and coordination
	Wisdom, // magical damage
	Charisma, // Social

	/// <summary>
	/// Count equals the number of stats, 5; None at -1 keeps the real stats zero-based.
	/// </summary>
	Count
}
