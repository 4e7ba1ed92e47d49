// Stand-in for Unity's asset types (engine not rebuilt): blank objects that keep their values.
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3 }

	public class TextAsset : Object
	{
		internal byte[] bytes = new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
	}

	public class Sprite : Object
	{
		public Bounds bounds { get; set; }
		public Rect rect { get; set; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		/// <summary>
		/// ReadPixels and Apply do nothing, and EncodeToJPG gives an empty array in this stub,
		/// unlike Unity, which copies screen pixels and encodes them.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public byte[] EncodeToJPG() => new byte[0];
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with that name, unlike Unity, which gives null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Texture mainTexture { get; set; }
		public Shader shader { get; set; }
	}
}
