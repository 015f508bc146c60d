// Stand-in for Texture, Texture2D and Sprite (Unity engine): image sizes and raw pixel bytes as plain data.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;
        byte[] data = new byte[0];

        public Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            data = new byte[width * height * (format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4)];
        }

        /// <summary>
        /// Takes an array of any length; Unity throws when it is smaller than the texture needs.
        /// </summary>
        public void LoadRawTextureData(byte[] bytes) { data = (byte[])bytes.Clone(); }
        /// <summary>
        /// Does nothing; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }
}
