/// <summary>
/// The game's view of Steam. No Steam client runs here, so it is never initialised and the user has
/// no Steam name.
/// </summary>
public static class SystemSteam
{
    // Interface
    public static bool Initialized
    {
        get { return false; }
    }

    public static string GetPersonalName()
    {
        return string.Empty;
    }
}
