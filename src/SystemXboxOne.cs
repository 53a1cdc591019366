/// <summary>
/// Empty singleton type with only a parameterless constructor.
/// </summary>
public class SystemXboxOne : Singleton<SystemXboxOne>
{
    public SystemXboxOne()
    {
    }
}
