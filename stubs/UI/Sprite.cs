// Stand-in for UnityEngine's Texture2D and Sprite: a blank texture of a size, and a sprite that is a
// rectangle of a texture (what the game reads is the rect); nothing is loaded or drawn.
using System;

namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        private readonly int textureWidth;
        private readonly int textureHeight;

        /// <summary>Host: a blank texture of the given size in pixels.</summary>
        public Texture2D(int width, int height)
        {
            textureWidth = width;
            textureHeight = height;
            name = "";
        }

        public int width => textureWidth;
        public int height => textureHeight;
    }

    public sealed class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;

        private Sprite()
        {
        }

        /// <summary>The rectangle of the texture the sprite uses, in pixels.</summary>
        public Rect rect => spriteRect;

        public Texture2D texture => spriteTexture;

        /// <summary>
        /// Host: makes a sprite from a rectangle of the texture (pivot is normalized, e.g. (0.5, 0.5)); as in
        /// Unity, a rectangle outside the texture logs an error and gives null.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture is null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0f || rect.y < 0f || rect.width <= 0f || rect.height <= 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite: the rectangle must lie within the texture and not be empty.");
                return null;
            }
            return new Sprite { spriteTexture = texture, spriteRect = rect, name = "" };
        }
    }
}
