/// <summary>
/// Layer indices compared with GameObject.layer. eLayers names the rest; these two have no entry
/// there and take the first free indices after it.
/// </summary>
public static class Layer
{
    public const int Default = 0;
    public const int MagnetTop = 27;
    public const int StaticGeometry = 28;
}
