// Stand-in for UnityEngine's asset types. Art is never shipped: a sprite, texture, sound, font or material is a
// blank placeholder that keeps its name and size. TextAsset holds a Resources text or bytes file.
// Every sound (AudioClip) lasts 30 s: MusicManager plays the next theme when one ends, so the music's track
// changes rest on that length.
using System;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32, RGB24, RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            base.width = w;
            base.height = h;
            m_pixels = new Color[Math.Max(0, w * h)];
        }

        /// <summary>Takes a PNG's size from its header; other data is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i]) return false;
            }
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            Resize(w, h);
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return Color.clear;
            return m_pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c;
        }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        /// <summary>A blank sprite of that name and size.</summary>
        public static Sprite Placeholder(string name, int width = 100, int height = 100)
        {
            return new Sprite { name = name, rect = new Rect(0, 0, width, height), texture = new Texture2D(width, height) };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect, texture = texture };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; } = 30;
    }

    public class Font : Object { }

    public class Material : Object { }
}
