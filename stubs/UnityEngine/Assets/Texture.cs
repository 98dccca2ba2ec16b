// Stands in for UnityEngine.Texture, Texture2D, Sprite, AudioClip and Font.
// Plain stand-in: blank assets without pixels or sound; only their sizes and names.
namespace UnityEngine
{
    /// <summary>Base of the textures: a size in pixels.</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    /// <summary>A picture; a blank placeholder is 8 by 8 pixels.</summary>
    public class Texture2D : Texture
    {
        public Texture2D() : this(8, 8)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>A part of a texture shown by UI images.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    /// <summary>A sound asset (never played).</summary>
    public class AudioClip : Object
    {
    }

    /// <summary>A font asset.</summary>
    public class Font : Object
    {
    }
}
