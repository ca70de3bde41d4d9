// Stand-in for the engine's rendering objects (UnityEngine): Renderer and its kinds, Material, Shader,
// Texture, Texture2D, RenderTexture, Sprite, Mesh, RenderSettings, Graphics, GL, Gizmos,
// StaticBatchingUtility, LightProbeGroup. Nothing is drawn: they hold their values. Texture2D keeps
// real pixels (get/set, bilinear reads, PNG encoding); the screen is blank, filled with the colour of
// the last camera that rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1
    }

    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // Each property name gets one number for the whole run.
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                int id;
                if (!propertyIds.TryGetValue(name, out id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals[nameID] = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        public Shader shader { get; set; }

        public void SetFloat(int nameID, float value) { floats[nameID] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { textureOffsets[nameID] = value; }

        // A copy with the same shader and values (what a renderer hands out as its own material).
        internal Material Copy()
        {
            Material m = new Material { name = name + " (Instance)", shader = shader };
            foreach (var kv in floats) m.floats[kv.Key] = kv.Value;
            foreach (var kv in textureOffsets) m.textureOffsets[kv.Key] = kv.Value;
            return m;
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Unity's mesh arrays can be set, but these stay fixed and empty. A mesh here has no
        /// triangles, and its bounds are an empty box at the origin, which is also what a
        /// MeshCollider reports.
        /// </summary>
        public int[] triangles { get; } = new int[0];
        public Vector4[] tangents { get; } = new Vector4[0];
        public Vector3[] normals { get; } = new Vector3[0];
        public Vector2[] uv { get; } = new Vector2[0];
        public int blendShapeCount => 0;

        internal Bounds bounds => new Bounds(Vector3.zero, Vector3.zero);
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored here, while Unity keeps them as the texture's
        /// format and mip count. Every texture stores Color pixels, all starting white.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        internal Texture2D() : this(2, 2, TextureFormat.ARGB32, false) { }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return Color.clear;
            // Out-of-range coordinates are always clamped to the edge here, while Unity clamps or
            // repeats them by the texture's wrap mode. An empty texture gives clear.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }

        // u, v in 0..1 over the whole texture, blended between the four nearest pixels.
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        // Copies a block of the screen (blank: the last rendered background colour) into the texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color c = Camera.screenColor;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, c);
        }

        /// <summary>
        /// Apply does nothing here because SetPixel writes straight into the array that GetPixel
        /// and EncodeToPNG read. Unity needs Apply to upload the changes to the GPU.
        /// </summary>
        public void Apply() { }

        // 8-bit RGBA PNG of the pixels (rows written top first).
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width); WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE(tail, 0, crc ^ 0xFFFFFFFF);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;

        // Nothing is drawn, so the renderer has no extent of its own: an empty box at its position.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Reading materials gives this renderer its own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = m_Materials[i].Copy();
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                instanced = true;
            }
        }

        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; }

        public void SetBlendShapeWeight(int index, float value) { blendShapeWeights[index] = value; }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class LightProbeGroup : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.Linear;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static float fogDensity { get; set; } = 0.01f;
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
