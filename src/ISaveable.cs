/// <summary>
/// Saveable objects sync through a SaveHelper, then receive PostSync with a saved flag.
/// </summary>
public interface ISaveable
{
	void Sync(SaveHelper save);
	void PostSync(bool saved);
}
