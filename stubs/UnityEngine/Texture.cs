// Stand-in for the Unity engine (not here): Texture, Texture2D (size read from PNG or JPEG bytes), Sprite.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Like Unity, bytes that are no PNG or JPEG give an 8x8 texture.
        internal static Texture2D FromBytes(byte[] b, string name = "")
        {
            var t = new Texture2D(8, 8) { data = b, name = name };
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                t.width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                t.height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
            }
            else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                for (int i = 2; i + 8 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                {
                    int m = b[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        t.height = b[i + 5] << 8 | b[i + 6];
                        t.width = b[i + 7] << 8 | b[i + 8];
                        break;
                    }
                }
            }
            return t;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored in this stub and the sprite has no pivot, while Unity
        /// keeps the pivot on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
