// Stand-in for the Unity engine: textures (Texture, Texture2D, RenderTexture) and ImageConversion,
// whose PNG/JPEG encoding is handed on to the StbImageWriteSharp package. Nothing is rendered, so
// a RenderTexture holds black.
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    /// <summary>
    /// A texture whose pixels live in memory, row 0 at the bottom as in Unity.
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = format == TextureFormat.RGB24 ? new Color(color.r, color.g, color.b, 1f) : color;
            }
        }

        /// <summary>
        /// Copies the source rectangle of the active RenderTexture (black, as nothing is rendered)
        /// to destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.black);
                }
            }
        }

        public void Apply()
        {
        }

        /// <summary>
        /// The pixels as 8-bit RGBA, top row first.
        /// </summary>
        internal byte[] ToRgba32TopDown()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            return data;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The render texture that ReadPixels reads from.
        /// </summary>
        public static RenderTexture active { get; set; }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(tex.ToRgba32TopDown(), tex.width, tex.height, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(tex.ToRgba32TopDown(), tex.width, tex.height, ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
    }
}
