/// <summary>
/// Three vibration strengths: small, medium and large.
/// </summary>
public enum eVibrationType
{
	Small,
	Medium,
	Large
}
