/// <summary>
/// Rich presence ids passed to SystemUsers.SetPresence.
/// </summary>
public static class PlatformPresence
{
    public const string MENUS = "MENUS";
}
