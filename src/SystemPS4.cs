/// <summary>
/// Singleton type with no members of its own; its body is empty.
/// </summary>
public class SystemPS4 : Singleton<SystemPS4> {
}
