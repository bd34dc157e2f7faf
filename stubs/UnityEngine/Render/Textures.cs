// Stand-in for the Unity engine (see README.md): textures, render textures, sprites and
// Graphics.Blit. Textures keep real pixels in memory; nothing is uploaded or drawn, but copies,
// blits and read-backs move the pixels for real.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color[] m_Pixels;

        public virtual int width { get => m_Width; set => Resize(value, m_Height); }
        public virtual int height { get => m_Height; set => Resize(m_Width, value); }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual TextureDimension dimension => TextureDimension.Tex2D;
        public virtual bool isReadable => true;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);

        internal void Resize(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }

        /// <summary>The pixel at (x, y), with the texture's wrap mode applied outside it.</summary>
        internal Color Texel(int x, int y)
        {
            if (m_Pixels == null || m_Width == 0 || m_Height == 0) return Color.clear;
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }

        private int Wrap(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Repeat) return ((i % n) + n) % n;
            return i < 0 ? 0 : i >= n ? n - 1 : i;
        }

        /// <summary>Samples at normalised (u, v), bilinear or nearest as filterMode says.</summary>
        internal Color Sample(float u, float v)
        {
            if (m_Pixels == null || m_Width == 0 || m_Height == 0) return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            if (filterMode == FilterMode.Point) return Texel(Mathf.FloorToInt(fx + 0.5f), Mathf.FloorToInt(fy + 0.5f));
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), tx);
            Color b = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_White, s_Black, s_Gray;
        private bool m_Readable = true;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;
        public override bool isReadable => m_Readable;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
            if (mipChain)
            {
                int n = 1, s = Math.Max(width, height);
                while (s > 1) { s >>= 1; n++; }
                mipmapCount = n;
            }
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(1f, 1f, 1f, 1f);
        }

        public static Texture2D whiteTexture => s_White ?? (s_White = Solid("UnityWhite", Color.white));
        public static Texture2D blackTexture => s_Black ?? (s_Black = Solid("UnityBlack", Color.black));
        public static Texture2D grayTexture => s_Gray ?? (s_Gray = Solid("UnityGrey", new Color(0.5f, 0.5f, 0.5f, 0.5f)));

        private static Texture2D Solid(string name, Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        private void CheckReadable()
        {
            if (!m_Readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
        }

        public Color GetPixel(int x, int y) { CheckReadable(); return Texel(x, y); }
        public Color GetPixelBilinear(float u, float v) { CheckReadable(); return Sample(u, v); }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { CheckReadable(); return (Color[])m_Pixels.Clone(); }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("SetPixels needs " + m_Pixels.Length + " colours.");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("SetPixels32 needs " + m_Pixels.Length + " colours.");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = colors[i];
        }

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

        /// <summary>
        /// Apply does nothing but honour makeNoLongerReadable; unlike Unity it uploads nothing, and
        /// with updateMipmaps it rebuilds no mip levels, so mipmapCount only records the length of
        /// the chain.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) m_Readable = false;
        }

        public bool Reinitialize(int width, int height)
        {
            Resize(width, height);
            return true;
        }

        /// <summary>Copies pixels from the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        /// <summary>
        /// With no active render texture this throws, where Unity reads from the screen instead;
        /// recalculateMipMaps is ignored.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            RenderTexture from = RenderTexture.active;
            if (from == null) throw new InvalidOperationException("ReadPixels: no active render texture.");
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int fx = sx + x, fy = sy + y, tx = destX + x, ty = destY + y;
                    if (fx < 0 || fy < 0 || fx >= from.m_Width || fy >= from.m_Height) continue;
                    if (tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height) continue;
                    m_Pixels[ty * m_Width + tx] = from.m_Pixels[fy * from.m_Width + fx];
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        /// <summary>The render target that ReadPixels reads from.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public bool sRGB { get; private set; }
        private bool m_Created;
        private bool m_Temporary;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            Resize(width, height);
            this.depth = depth;
            this.format = format;
            sRGB = readWrite != RenderTextureReadWrite.Linear;
        }

        /// <summary>
        /// Create, IsCreated and Release only flip a flag: the pixels exist from construction and
        /// survive Release, where Unity allocates and frees the texture's GPU memory.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() => m_Created;
        public void Release() { m_Created = false; }
        /// <summary>
        /// Clears every pixel to transparent black in this stub; in Unity the contents after
        /// DiscardContents are undefined.
        /// </summary>
        public void DiscardContents() { Array.Clear(m_Pixels, 0, m_Pixels.Length); }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);

        /// <summary>A render texture of that size from the pool of free ones, or a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                if (rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    s_Pool.RemoveAt(i);
                    rt.m_Temporary = true;
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite) { m_Temporary = true, name = "TempBuffer " + width + "x" + height };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || !temp.m_Temporary) return;
            temp.m_Temporary = false;
            if (!s_Pool.Contains(temp)) s_Pool.Add(temp);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds => new Bounds(
            new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        /// <summary>pivot is normalised (0..1) in the rect, as the engine takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : "Sprite",
            };
        }
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest, rescaled with the source's filter mode.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (source == null || target == null) return;
            for (int y = 0; y < target.m_Height; y++)
            {
                float v = (y + 0.5f) / target.m_Height;
                for (int x = 0; x < target.m_Width; x++)
                    target.m_Pixels[y * target.m_Width + x] = source.Sample((x + 0.5f) / target.m_Width, v);
            }
        }

        /// <summary>As Blit(source, dest), tinted by the material's colour when it has one.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest);
            RenderTexture target = dest ?? RenderTexture.active;
            if (mat == null || target == null || !mat.HasProperty("_Color")) return;
            Color tint = mat.GetColor("_Color");
            for (int i = 0; i < target.m_Pixels.Length; i++) target.m_Pixels[i] *= tint;
        }
    }

    /// <summary>A block of GPU data; here just its shape (nothing is uploaded).</summary>
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }

        public Target target { get; }
        public int count { get; }
        public int stride { get; }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
        }

        /// <summary>
        /// Release and Dispose do nothing in this stub, where Unity frees the buffer's GPU memory.
        /// </summary>
        public void Release() { }
        public void Dispose() { }
    }
}
