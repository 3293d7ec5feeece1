// Stand-in for the Unity engine: textures and sprites (pixels in memory, PNG/JPEG through System.Drawing).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4, RGB24 = 3 }

    public class Texture2D : Object
    {
        Color[] pixels;   // rows from the bottom, as Unity keeps them
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format is only recorded, mipChain is ignored, and every pixel starts white.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, whereas Unity clamps or repeats by
            // the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        /// <summary>
        /// Does nothing: pixels live only in this array, with nothing uploaded as Unity does.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes a PNG or JPEG; the texture takes the image's size.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data)))
                {
                    width = bmp.Width; height = bmp.Height;
                    pixels = new Color[width * height];
                    var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var raw = new byte[bits.Stride * height];
                    Marshal.Copy(bits.Scan0, raw, 0, raw.Length);
                    bmp.UnlockBits(bits);
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            int i = y * bits.Stride + x * 4;
                            pixels[(height - 1 - y) * width + x] = new Color(raw[i + 2] / 255f, raw[i + 1] / 255f, raw[i] / 255f, raw[i + 3] / 255f);
                        }
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var bits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var raw = new byte[bits.Stride * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[(height - 1 - y) * width + x];
                        int i = y * bits.Stride + x * 4;
                        raw[i] = ToByte(c.b); raw[i + 1] = ToByte(c.g); raw[i + 2] = ToByte(c.r); raw[i + 3] = ToByte(c.a);
                    }
                Marshal.Copy(raw, 0, bits.Scan0, raw.Length);
                bmp.UnlockBits(bits);
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
        static byte ToByte(float f) { return (byte)Mathf.Clamp((int)Math.Round(f * 255), 0, 255); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }
}
