// Stand-in for the ex2D plug-in: exPlane, the base of its sprites, fonts and clipping planes (holds size, anchor and offset; draws nothing).
using UnityEngine;

public class exPlane : MonoBehaviour
{
    public enum Anchor
    {
        TopLeft,
        TopCenter,
        TopRight,
        MidLeft,
        MidCenter,
        MidRight,
        BotLeft,
        BotCenter,
        BotRight,
    }

    public Anchor anchor = Anchor.MidCenter;
    public Vector2 offset = Vector2.zero;
    public float width;
    public float height;
}
