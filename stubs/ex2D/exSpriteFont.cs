// Stand-in for the ex2D plug-in: exSpriteFont, a line of bitmap text (holds its text and colours; the start's text screen prints its text).
using UnityEngine;

public class exSpriteFont : exPlane
{
    public string text = "";
    public Color topColor = Color.white;
    public Color botColor = Color.white;
    public bool useShadow;
    public Color shadowColor = Color.black;
}
