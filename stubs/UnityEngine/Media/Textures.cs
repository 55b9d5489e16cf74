// Stand-in for the UnityEngine texture types (Unity engine): Texture, Texture2D (keeps its pixels; EncodeToPNG writes a real PNG), RenderTexture and Sprite as data holders.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] px = new Color[0];

		public Texture2D() { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; px = new Color[width * height]; }

		public Color[] GetPixels() { return (Color[])px.Clone(); }
		public void SetPixels(Color[] colors) { px = (Color[])colors.Clone(); }
		public void Apply() { }
		/// <summary>Nothing is rendered, so there is nothing to read.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>Decoding is not done: the pixels stay as they are.</summary>
		public bool LoadImage(byte[] data) { return true; }

		/// <summary>An 8-bit RGBA PNG of the pixels, top row first (texture rows count from the bottom).</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) { Color32 c = px[y * width + x]; raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			var o = new MemoryStream();
			o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var h = new MemoryStream();
			Be(h, (uint)width); Be(h, (uint)height); h.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(o, "IHDR", h.ToArray()); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", new byte[0]);
			return o.ToArray();
		}
		static void Be(Stream s, uint v) { s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4); }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, b, 0);
			data.CopyTo(b, 4);
			Be(s, (uint)data.Length); s.Write(b, 0, b.Length); Be(s, Animator.Crc(b));
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D();
		public Rect rect;
		public Vector4 border;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}
}
