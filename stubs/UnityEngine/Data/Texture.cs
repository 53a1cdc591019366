// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, FilterMode and Sprite (sizes and rects only, no pixels).
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect textureRect { get; set; }
    }
}
