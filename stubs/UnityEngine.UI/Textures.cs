// Stand-in for the Unity engine's textures, sprites, materials and shaders. Nothing is drawn:
// a texture keeps its pixels in memory, a material keeps its shader and property values.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        // A blank placeholder for art that is not here.
        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height;
            pixels = new Color32[width * height];
        }

        public int anisoLevel { get; set; } = 1;

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here, whatever the wrap
            // mode, where Unity clamps or repeats them by the texture's wrap mode.
            x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = pixels[(y + j) * width + x + i];
            return r;
        }

        /// <summary>
        /// miplevel is ignored: a copy of the full-size pixels comes back, where Unity returns the
        /// pixels of that mip level.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) => (Color32[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be width*height");
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be width*height");
            colors.CopyTo(pixels, 0);
        }

        /// <summary>
        /// Does nothing here; in Unity it uploads the pixels to the GPU, and with
        /// makeNoLongerReadable set later pixel reads fail, while this texture stays readable.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Copies a block of the active render texture (blank: nothing is rendered) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture Unity reads from the screen; here every copied pixel
            // inside the texture then becomes zero (transparent black).
            var src = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    pixels[dy * width + dx] = src != null && sx >= 0 && sy >= 0 && sx < src.width && sy < src.height
                        ? src.pixels[sy * src.width + sx] : default;
                }
        }

        // No JPEG codec here: the image is written as an uncompressed 24-bit BMP, which LoadImage reads back.
        public byte[] EncodeToJPG()
        {
            int stride = (width * 3 + 3) & ~3;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + stride * height); w.Write(0); w.Write(54);
            w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
            w.Write(0); w.Write(stride * height); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++) { var c = pixels[y * width + x]; w.Write(c.b); w.Write(c.g); w.Write(c.r); }
                for (int p = width * 3; p < stride; p++) w.Write((byte)0);
            }
            return ms.ToArray();
        }

        // Reads a BMP (24/32-bit) with its pixels; of a PNG or JPEG only the size is read (no codec here).
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            int w, h;
            if (data[0] == 'B' && data[1] == 'M' && data.Length >= 54)
            {
                w = BitConverter.ToInt32(data, 18); h = BitConverter.ToInt32(data, 22);
                int bpp = BitConverter.ToInt16(data, 28), off = BitConverter.ToInt32(data, 10);
                if ((bpp != 24 && bpp != 32) || w <= 0 || h == 0) return false;
                bool topDown = h < 0; h = Math.Abs(h);
                int bytes = bpp / 8, stride = (w * bytes + 3) & ~3;
                if (off + stride * h > data.Length) return false;
                Resize(w, h);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int o = off + (topDown ? h - 1 - y : y) * stride + x * bytes;
                        pixels[y * w + x] = new Color32(data[o + 2], data[o + 1], data[o], bytes == 4 ? data[o + 3] : (byte)255);
                    }
                return true;
            }
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                // Here and for a JPEG below, the pixels stay all zero after Resize, where Unity
                // decodes the image's colours.
                w = BigEndian(data, 16); h = BigEndian(data, 20);
                Resize(w, h);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    int marker = data[i + 1], len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6]; w = (data[i + 7] << 8) | data[i + 8];
                        Resize(w, h);
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

        void Resize(int w, int h)
        {
            width = w; height = h;
            pixels = new Color32[w * h];
        }
    }

    public class RenderTexture : Texture
    {
        // Never drawn to: its pixels stay blank.
        internal Color32[] pixels;
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height;
            pixels = new Color32[width * height];
        }
    }

    public class Sprite : Object
    {
        // A blank placeholder for art that is not here.
        Sprite() : this(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture; this.rect = rect; this.pixelsPerUnit = pixelsPerUnit;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
        }

        // pivot is given relative to the rect (0..1) and kept in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
    }

    public class Shader : Object
    {
        Shader() { }
        Shader(string name) { this.name = name; }
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a shader, made on first request and reused after; Unity returns null for
        /// a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        // Property values; replaced (not changed in place) on each set, so a copied material never shares them.
        Dictionary<string, Vector4> props = new Dictionary<string, Vector4>();

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; props = source.props; name = source.name; }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => Set(name, new Vector4(value, 0, 0, 0));
        public void SetVector(string name, Vector4 value) => Set(name, value);
        public void CopyPropertiesFromMaterial(Material mat) => props = mat.props;

        void Set(string key, Vector4 v) => props = new Dictionary<string, Vector4>(props) { [key] = v };
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // The sprite's rect in the texture as (xMin, yMin, xMax, yMax) UV coordinates.
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return new Vector4(0, 0, 1, 1);
            Rect r = sprite.textureRect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }
    }
}
