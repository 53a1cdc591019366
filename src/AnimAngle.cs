/// <summary>
/// Pairs a sprite animation clip with an angle range, 60 to 120 by default.
/// </summary>
[System.Serializable]
public class AnimAngle
{
    public exSpriteAnimClip m_animation;
    public MinMaxRange m_angleRange = new MinMaxRange(60.0f, 120.0f);

    public AnimAngle()
    {

    }
}
