// Stand-in for the engine library (Purple), which is not available: the 2-D quads (plain: they hold
// their texture and size and draw nothing) and the quad manager with the screen size GUI units are
// measured against.
using Purple.Graphics.Core;
using Purple.Math;

namespace Purple.Graphics.TwoD
{
	/// <summary>A textured rectangle.</summary>
	public class Quad
	{
		public ITexture2d Texture { get; set; }
		public Vector2 Size { get; set; }

		/// <summary>The size of the texture's image in pixels.</summary>
		public Vector2 TextureSize
		{
			get
			{
				if (Texture == null)
					return new Vector2(0, 0);
				return new Vector2(Texture.ImageDescription.Width, Texture.ImageDescription.Height);
			}
		}
	}

	public class QuadManager
	{
		static readonly QuadManager instance = new QuadManager();

		QuadManager()
		{
		}

		public static QuadManager Instance
		{
			get { return instance; }
		}

		Vector2 targetSize = new Vector2(1024, 768);
		/// <summary>The screen size in pixels that GUI positions are measured against.</summary>
		public Vector2 TargetSize
		{
			set { targetSize = value; }
		}

		/// <summary>A pixel position on the target screen in GUI units (0..1 across).</summary>
		public Vector2 PixelToUnit(float x, float y)
		{
			return new Vector2(x / targetSize.X, y / targetSize.Y);
		}
	}
}
