/// <summary>
/// Contract for a save backend offering key-value storage of floats, ints and strings, plus save
/// and load with queryable completion, success, corruption and log.
/// </summary>
public interface ISaveStrategy
{
	void RegisterCallbacks();
	void DeregisterCallbacks();

	void Save();
	void Load();

	bool GetComplete();
	bool GetSuccess();
	bool GetCorrupt();
	string GetLog();

	void DeleteAll();
	void DeleteKey(string key);
	float GetFloat(string key);
	int GetInt(string key);
	string GetString(string key);
	bool HasKey(string key);
	void SetFloat(string key, float value);
	void SetInt(string key, int value);
	void SetString(string key, string value);
}
