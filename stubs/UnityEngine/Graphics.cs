// Stand-in of the Unity engine: cameras, materials, renderers and textures with real pixels and PNG encoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; } = 1;
        public virtual int height { get; protected set; } = 1;
    }

    public class Texture2D : Texture
    {
        [NonSerialized] internal Color[] m_pixels;
        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// format and mipChain are ignored: every texture keeps one full Color per pixel and
        /// EncodeToPNG always writes RGBA, unlike Unity, which stores pixels in the chosen format
        /// with optional mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }
        int Index(int x, int y) { return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1); }
        public Color GetPixel(int x, int y) { return m_pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c; }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Apply uploads pixel changes to the GPU;
        /// SetPixel already writes the array that reads and encoding use.
        /// </summary>
        public void Apply() { }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color c = rt != null && sx < rt.width && sy < rt.height ? rt.m_pixels[sy * rt.width + sx] : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
        }
        public byte[] EncodeToPNG() { return Png.Encode(m_pixels, width, height); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        internal Color[] m_pixels;
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = Vector2.one, mainTextureOffset;
        public Shader shader;
        [NonSerialized] Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            color = source.color; mainTexture = source.mainTexture; shader = source.shader;
            mainTextureScale = source.mainTextureScale; mainTextureOffset = source.mainTextureOffset;
            m_props = new Dictionary<string, object>(source.m_props);
        }
        /// <summary>Host side: a blank material.</summary>
        public Material(string name) { this.name = name; }
        internal Material() { }
        public void SetTexture(string prop, Texture t) { if (prop == "_MainTex") mainTexture = t; else m_props[prop] = t; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        internal Sprite() { }
        /// <summary>Host side: a blank sprite.</summary>
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        [NonSerialized] bool m_instanced;
        public Material material
        {
            get
            {
                if (!m_instanced)
                {
                    sharedMaterial = sharedMaterial == null ? new Material(name) : new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    m_instanced = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_instanced = true; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.LiveComponents())
                    if (c is Camera cam && cam.tag == "MainCamera") return cam;
                return null;
            }
        }

        /// <summary>No renderer here: the target is cleared to the background colour.</summary>
        public void Render()
        {
            if (targetTexture == null) return;
            for (int i = 0; i < targetTexture.m_pixels.Length; i++) targetTexture.m_pixels[i] = backgroundColor;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless the host sets them, unlike Unity, where these report the
        /// real window size and have no public setter.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    internal static class Crc32
    {
        static readonly uint[] s_table = MakeTable();
        static uint[] MakeTable()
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
        internal static uint Compute(byte[] data, int start = 0, int count = -1)
        {
            uint c = 0xFFFFFFFFu;
            int end = count < 0 ? data.Length : start + count;
            for (int i = start; i < end; i++) c = s_table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }

    internal static class Png
    {
        /// <summary>8-bit RGBA PNG; row 0 of the pixels is the bottom of the image, as in Unity.</summary>
        internal static byte[] Encode(Color[] pixels, int width, int height)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, width); PutInt(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void PutInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            PutInt(buf, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);
            PutInt(buf, 8 + data.Length, (int)Crc32.Compute(buf, 4, 4 + data.Length));
            s.Write(buf, 0, buf.Length);
        }
    }
}
