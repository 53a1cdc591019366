// Stand-in for Unity's Standard Assets image effects: ImageEffects.RenderDistortion, the twirl/vortex blit (draws nothing).
using UnityEngine;

public static class ImageEffects
{
    public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
    {
    }
}
