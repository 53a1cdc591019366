// Stand-in for the ex2D plug-in: exSpriteAnimState, one clip added to an exSpriteAnimation under a name, with its play time and speed.
public class exSpriteAnimState
{
    public string name;
    public exSpriteAnimClip clip;
    public float time;
    public float speed = 1f;

    public exSpriteAnimState(string name, exSpriteAnimClip clip)
    {
        this.name = name;
        this.clip = clip;
    }

    public float length
    {
        get { return clip.length; }
    }
}
