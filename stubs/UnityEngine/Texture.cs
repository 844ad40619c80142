// Stand-in for the Unity engine (Texture, Texture2D, RenderTexture, ImageConversion, ScreenCapture): CPU pixel buffers, a real PNG encoder/decoder; rendered and screen pixels are blank.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63
    }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        int m_Width, m_Height;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            name = "";
            format = textureFormat;
            Alloc(width, height);
        }
        internal override Object ShallowClone()
        {
            var t = (Texture2D)base.ShallowClone();
            t.m_Pixels = (Color32[])m_Pixels.Clone();
            return t;
        }
        void Alloc(int w, int h)
        {
            m_Width = Math.Max(0, w); m_Height = Math.Max(0, h);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width is read-only"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height is read-only"); }

        int Wrap(int v, int n)
        {
            if (n == 0) return 0;
            return wrapMode == TextureWrapMode.Clamp ? Math.Clamp(v, 0, n - 1) : ((v % n) + n) % n;
        }
        /// <summary>
        /// Only RGB24 loses alpha here, which is forced to 255. Every other format, such as R8 or
        /// Alpha8, keeps all four channels, whereas Unity keeps only the channels the format
        /// stores.
        /// </summary>
        Color32 Fix(Color32 c) => format == TextureFormat.RGB24 ? new Color32(c.r, c.g, c.b, 255) : c;

        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : (Color)m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Fix(color);
        }
        /// <summary>
        /// Unity copies these pixels from the active render target. This stub has none, so it
        /// writes transparent black into the destination rectangle, and SetPixel skips any part
        /// that falls outside the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++) SetPixel(destX + i, destY + j, Color.clear);
        }
        /// <summary>
        /// Unity uploads the CPU pixels to the GPU here. With no GPU copy this does nothing, and
        /// GetPixel already sees every SetPixel.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; Alloc(width, height); return true; }

        internal void SetImage(int w, int h, Color32[] topDownPixels)
        {
            Alloc(w, h);
            for (int y = 0; y < h; y++) Array.Copy(topDownPixels, (h - 1 - y) * w, m_Pixels, y * w, w);
        }
        internal Color32[] TopDown()
        {
            var r = new Color32[m_Pixels.Length];
            for (int y = 0; y < m_Height; y++) Array.Copy(m_Pixels, (m_Height - 1 - y) * m_Width, r, y * m_Width, m_Width);
            return r;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth) { name = ""; this.width = width; this.height = height; this.depth = depth; }
        // frees the GPU memory; there is none here
        public void Release() { }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => Png.Encode(tex.width, tex.height, tex.TopDown());
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG is decoded here, so JPEG data returns false and the texture keeps its
            // format; Unity also decodes JPEG and sets the texture format from the image.
            // markNonReadable is ignored.
            if (tex == null || data == null || !Png.TryDecode(data, out int w, out int h, out var px)) return false;
            tex.SetImage(w, h, px);
            return true;
        }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int s = Math.Max(1, superSize);
            int w = Screen.width * s, h = Screen.height * s;
            void Write()
            {
                try
                {
                    var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    // The file holds a fully transparent image the size of the screen times
                    // superSize, not the rendered frame Unity would capture; a 1920x1080 screen
                    // with superSize 2 gives 3840x2160.
                    File.WriteAllBytes(filename, Png.Encode(w, h, new Color32[w * h]));
                }
                catch (Exception ex) { Debug.LogError("Failed to store screen shot (" + filename + "): " + ex.Message); }
            }
            if (EngineLoop.InFrame) EngineLoop.s_EndOfFrameActions.Add(Write); else Write();
        }
    }

    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static readonly uint[] CrcTable = MakeCrcTable();
        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        static uint Crc(byte[] type, byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (var b in type) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            foreach (var b in data) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length); s.Write(t, 0, 4); s.Write(data, 0, data.Length); WriteBE(s, Crc(t, data));
        }

        public static byte[] Encode(int w, int h, Color32[] topDown)
        {
            var ms = new MemoryStream();
            ms.Write(Signature, 0, 8);
            var hdr = new MemoryStream();
            WriteBE(hdr, (uint)w); WriteBE(hdr, (uint)h);
            hdr.WriteByte(8); hdr.WriteByte(6); hdr.WriteByte(0); hdr.WriteByte(0); hdr.WriteByte(0);
            Chunk(ms, "IHDR", hdr.ToArray());
            var raw = new byte[h * (w * 4 + 1)];
            int p = 0;
            for (int y = 0; y < h; y++)
            {
                raw[p++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = topDown[y * w + x];
                    raw[p++] = c.r; raw[p++] = c.g; raw[p++] = c.b; raw[p++] = c.a;
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static uint ReadBE(byte[] d, int o) => (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);

        public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0; pixels = null;
            try { return Decode(data, out w, out h, out pixels); }
            catch (Exception) { return false; }
        }

        static bool Decode(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return false;
            int pos = 8, bitDepth = 0, colorType = -1, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = (int)ReadBE(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len + 4 > d.Length) return false;
                switch (type)
                {
                    case "IHDR":
                        w = (int)ReadBE(d, start); h = (int)ReadBE(d, start + 4);
                        bitDepth = d[start + 8]; colorType = d[start + 9]; interlace = d[start + 12];
                        break;
                    case "PLTE": palette = new byte[len]; Array.Copy(d, start, palette, 0, len); break;
                    case "tRNS": trns = new byte[len]; Array.Copy(d, start, trns, 0, len); break;
                    case "IDAT": idat.Write(d, start, len); break;
                }
                pos = start + len + 4;
                if (type == "IEND") break;
            }
            if (w <= 0 || h <= 0 || interlace != 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null)) return false;
            if (bitDepth != 1 && bitDepth != 2 && bitDepth != 4 && bitDepth != 8 && bitDepth != 16) return false;
            int bitsPerPixel = channels * bitDepth;
            int stride = (w * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
            var buf = raw.ToArray();
            if (buf.Length < h * (stride + 1)) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = buf[y * (stride + 1)];
                Array.Copy(buf, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int v = cur[i];
                    switch (filter)
                    {
                        case 0: break;
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) >> 1; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                            break;
                        default: return false;
                    }
                    cur[i] = (byte)v;
                }
                for (int x = 0; x < w; x++) px[y * w + x] = Pixel(cur, x, colorType, bitDepth, channels, palette, trns);
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        static int Sample(byte[] row, int index, int bitDepth)
        {
            if (bitDepth == 8) return row[index];
            if (bitDepth == 16) return row[index * 2];
            int bit = index * bitDepth;
            int v = (row[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
            return v;
        }
        static byte Scale(int v, int bitDepth) => bitDepth >= 8 ? (byte)v : (byte)(v * 255 / ((1 << bitDepth) - 1));

        static Color32 Pixel(byte[] row, int x, int colorType, int bitDepth, int channels, byte[] palette, byte[] trns)
        {
            int i = x * channels;
            switch (colorType)
            {
                case 0:
                {
                    int raw = Sample(row, i, bitDepth); byte g = Scale(raw, bitDepth);
                    byte a = 255;
                    if (trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == (bitDepth == 16 ? (row[i * 2] << 8 | row[i * 2 + 1]) : raw)) a = 0;
                    return new Color32(g, g, g, a);
                }
                case 2:
                {
                    byte r = (byte)Sample(row, i, bitDepth), g = (byte)Sample(row, i + 1, bitDepth), b = (byte)Sample(row, i + 2, bitDepth);
                    byte a = 255;
                    if (trns != null && trns.Length >= 6 && bitDepth == 8 && trns[1] == r && trns[3] == g && trns[5] == b) a = 0;
                    return new Color32(r, g, b, a);
                }
                case 3:
                {
                    int k = Sample(row, x, bitDepth);
                    if (k * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
                    byte a = trns != null && k < trns.Length ? trns[k] : (byte)255;
                    return new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], a);
                }
                case 4:
                {
                    byte g = (byte)Sample(row, i, bitDepth);
                    return new Color32(g, g, g, (byte)Sample(row, i + 1, bitDepth));
                }
                default:
                    return new Color32((byte)Sample(row, i, bitDepth), (byte)Sample(row, i + 1, bitDepth), (byte)Sample(row, i + 2, bitDepth), (byte)Sample(row, i + 3, bitDepth));
            }
        }
    }
}
