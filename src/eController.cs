/// <summary>
/// Four controllers are 0 to 3, four keyboards 4 to 7, then Mouse and Count; None is int.MinValue.
/// </summary>
public enum eController
{
	None = -2147483648,
	Controller1 = 0,
	Controller2 = 1,
	Controller3 = 2,
	Controller4 = 3,
	Keyboard1 = 4,
	Keyboard2 = 5,
	Keyboard3 = 6,
	Keyboard4 = 7,
	Mouse = 8,
	Count = 9,
}
