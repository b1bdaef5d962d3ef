// Stand-in for the engine library (Purple), which is not available: the texture manager.
namespace Purple.Graphics
{
	public class TextureManager
	{
		static readonly TextureManager instance = new TextureManager();

		TextureManager()
		{
			AutoResize = true;
		}

		public static TextureManager Instance
		{
			get { return instance; }
		}

		/// <summary>Where texture files are read from.</summary>
		public Purple.IO.IFileSystem FileSystem { get; set; }

		/// <summary>Whether loaded textures are resized (e.g. to powers of two).</summary>
		public bool AutoResize { get; set; }

		/// <summary>Texture quality 0..1 the textures are scaled by.</summary>
		public float TextureQuality { get; set; }

		/// <summary>The size and format of a texture file; plain: none is read.</summary>
		public SurfaceDescription GetSurfaceDescription(string file)
		{
			return new SurfaceDescription();
		}

		/// <summary>Loads a texture file at the given size; plain: no texture is made.</summary>
		public Purple.Graphics.Core.ITexture2d Load(string file, int width, int height)
		{
			return null;
		}

		/// <summary>Loads a texture file; plain: no texture is made.</summary>
		public Purple.Graphics.Core.ITexture2d Load(string file)
		{
			return null;
		}

		/// <summary>Loads a texture from a stream; plain: no texture is made.</summary>
		public Purple.Graphics.Core.ITexture2d Load(System.IO.Stream stream)
		{
			return null;
		}

		/// <summary>Frees the device copies of the textures the manager holds; it holds none yet.</summary>
		public void DisposeOnlineData()
		{
		}
	}
}
