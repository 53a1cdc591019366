/// <summary>
/// Player ids by name, for SystemPlayers.GetPlayer; ids count from 0.
/// </summary>
public static class PlayerNumber
{
    public const int ONE = 0;
    public const int TWO = 1;
}
