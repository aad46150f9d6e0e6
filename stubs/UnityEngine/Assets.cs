// Stands in for the Unity engine: assets read from Assets/MyAssets/Resources, the application's
// paths and language, textures, materials, fonts, sound and the log.
using System;
using System.IO;
using System.Xml.Serialization;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Czech,
		Dutch,
		English,
		French,
		German,
		Greek,
		Hungarian,
		Italian,
		Polish,
		Portuguese,
		Romanian,
		Russian,
		Spanish,
		Turkish,
		Unknown
	}

	public static class Application
	{
		private static string assetsPath;

		/// <summary>
		/// The Assets folder, found from the working directory upward unless set.
		/// </summary>
		public static string dataPath
		{
			get
			{
				if (assetsPath == null)
				{
					for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
					{
						if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "MyAssets")))
						{
							assetsPath = Path.Combine(dir.FullName, "Assets");
							break;
						}
					}
				}
				return assetsPath;
			}
			set { assetsPath = value; }
		}

		/// <summary>
		/// English unless UNITY_SYSTEM_LANGUAGE names another SystemLanguage.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage language;
				return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), out language) ? language : SystemLanguage.English;
			}
		}
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Always 0 here, where Unity reports the graphics card's memory in megabytes.
		/// </summary>
		public static int graphicsMemorySize { get { return 0; } }
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		/// <summary>
		/// A .png gives a Texture2D or a Font, a .csv, .txt or .xml a TextAsset, an .xml a
		/// ScriptableObject type through XmlSerializer; null when nothing of that type is there.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			string file = Path.Combine(Application.dataPath, "MyAssets", "Resources", path);
			Object asset = null;
			if (File.Exists(file + ".png"))
			{
				Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				tex.LoadImage(File.ReadAllBytes(file + ".png"));
				if (type == typeof(Font))
					asset = new Font { material = new Material { mainTexture = tex } };
				else
					asset = tex;
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".xml"))
			{
				using (FileStream stream = File.OpenRead(file + ".xml"))
				{
					asset = (Object)new XmlSerializer(type).Deserialize(stream);
				}
			}
			else
			{
				foreach (string extension in new[] { ".csv", ".txt", ".xml" })
				{
					if (asset == null && File.Exists(file + extension))
						asset = new TextAsset { text = File.ReadAllText(file + extension) };
				}
			}
			if (asset == null || !type.IsInstanceOfType(asset))
				return null;
			asset.name = Path.GetFileName(path);
			return asset;
		}

		/// <summary>
		/// An empty body: the asset stays loaded here, where Unity frees it from memory.
		/// </summary>
		public static void UnloadAsset(Object asset)
		{
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public enum TextureFormat
	{
		RGB24,
		ARGB32
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	/// <summary>
	/// Pixels are kept with row 0 at the bottom, as in Unity.
	/// </summary>
	public class Texture2D : Texture
	{
		private Color32[] pixels;

		/// <summary>
		/// The format and mipmap arguments are ignored, and the pixels are always held as Color32.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public bool LoadImage(byte[] data)
		{
			ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			width = image.Width;
			height = image.Height;
			pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			// Never returns false here, where Unity returns false for data that is not a PNG or
			// JPG image.
			return true;
		}

		public byte[] EncodeToPNG()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * 4;
					data[i] = c.r;
					data[i + 1] = c.g;
					data[i + 2] = c.b;
					data[i + 3] = c.a;
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}
	}

	public class Shader : Object
	{
	}

	/// <summary>
	/// Nothing is rendered: a material only holds what the scripts set.
	/// </summary>
	public class Material : Object
	{
		public Material()
		{
			shader = new Shader();
		}

		public Material(string shaderSource) : this()
		{
		}

		public Texture mainTexture { get; set; }
		public Color color { get; set; }
		public Shader shader { get; set; }
		/// <summary>
		/// Fixed at 1 here, where Unity counts the passes of the material's shader.
		/// </summary>
		public int passCount { get { return 1; } }

		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class Font : Object
	{
		public Material material { get; set; }
	}

	public class AudioClip : Object
	{
	}

	/// <summary>
	/// Silent.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public void Play()
		{
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}
	}
}
