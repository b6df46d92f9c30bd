// Stand-in for the Unity engine: Texture, Texture2D with its pixels in memory (PNG/JPEG through SkiaSharp), and Sprite.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        // RGBA32 bytes, rows from the bottom up as Unity keeps them
        byte[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Decodes a PNG or JPEG into the pixels and takes its size. False, and nothing changed, if neither.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            using var codec = SKCodec.Create(SKData.CreateCopy(data));
            if (codec == null || codec.EncodedFormat != SKEncodedImageFormat.Png && codec.EncodedFormat != SKEncodedImageFormat.Jpeg) return false;
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            var decoded = new byte[info.BytesSize];
            if (codec.GetPixels(info, decoded) != SKCodecResult.Success) return false;
            width = info.Width;
            height = info.Height;
            pixels = Flip(decoded, width, height);
            return true;
        }

        /// <summary>The pixels as a PNG.</summary>
        public byte[] EncodeToPNG()
        {
            using var image = SKImage.FromPixelCopy(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul), Flip(pixels, width, height));
            using var png = image.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }

        /// <summary>The block's pixels row by row from its bottom row, as in Unity.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var colors = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                {
                    int at = ((y + row) * width + x + col) * 4;
                    colors[row * blockWidth + col] = new Color(pixels[at] / 255f, pixels[at + 1] / 255f, pixels[at + 2] / 255f, pixels[at + 3] / 255f);
                }
            return colors;
        }

        /// <summary>Sets all the pixels, row by row from the bottom row, as in Unity.</summary>
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                pixels[i * 4] = ToByte(colors[i].r);
                pixels[i * 4 + 1] = ToByte(colors[i].g);
                pixels[i * 4 + 2] = ToByte(colors[i].b);
                pixels[i * 4 + 3] = ToByte(colors[i].a);
            }
        }

        /// <summary>Gives the texture a new size; its pixels are then blank until set.</summary>
        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
            return true;
        }

        public void Apply() { }
        public void Compress(bool highQuality) { }

        static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        /// <summary>The rows in the other order (top-down for the codecs, bottom-up for Unity).</summary>
        static byte[] Flip(byte[] rows, int width, int height)
        {
            var flipped = new byte[rows.Length];
            for (int y = 0; y < height; y++) Array.Copy(rows, y * width * 4, flipped, (height - 1 - y) * width * 4, width * 4);
            return flipped;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }
}
