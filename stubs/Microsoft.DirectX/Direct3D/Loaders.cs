// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: texture
// loading and surface saving. Images are read and written with System.Drawing; textures take
// the image's pixels (32-bit formats) and sizes, in the smaller mip levels only when a mip filter
// is given. Surfaces are saved as PNG, the one format the plug-in asks for.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
	public struct ImageInformation
	{
		public int Width;
		public int Height;
		public Format Format;
	}

	public static class TextureLoader
	{
		static ImageInformation Information(Bitmap bitmap)
		{
			Format format = bitmap.PixelFormat == PixelFormat.Format24bppRgb ? Format.R8G8B8 :
				(bitmap.PixelFormat & PixelFormat.Alpha) != 0 ? Format.A8R8G8B8 : Format.X8R8G8B8;
			return new ImageInformation { Width = bitmap.Width, Height = bitmap.Height, Format = format };
		}

		/// <summary>Copies the image, scaled to the surface's size, into a 32-bit surface.</summary>
		static void Fill(Surface surface, Bitmap bitmap)
		{
			if (Resource.BytesPerPixel(surface.Description.Format) != 4)
				return;
			using (Bitmap scaled = new Bitmap(surface.Description.Width, surface.Description.Height, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(scaled))
					g.DrawImage(bitmap, 0, 0, scaled.Width, scaled.Height);
				BitmapData data = scaled.LockBits(new Rectangle(0, 0, scaled.Width, scaled.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				System.Runtime.InteropServices.Marshal.Copy(data.Scan0, surface.data, 0, surface.data.Length);
				scaled.UnlockBits(data);
			}
		}

		/// <summary>Width or height 0 takes the image's own size.</summary>
		public static Texture FromStream(Device device, Stream stream, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey, ref ImageInformation srcInformation)
		{
			using (Bitmap bitmap = new Bitmap(stream))
			{
				srcInformation = Information(bitmap);
				Texture texture = new Texture(device, width == 0 ? bitmap.Width : width, height == 0 ? bitmap.Height : height, mipLevels, usage, format, pool);
				for (int i = 0; i < (mipFilter == Filter.None ? 1 : texture.LevelCount); i++)
					Fill(texture.GetSurfaceLevel(i), bitmap);
				return texture;
			}
		}

		public static CubeTexture FromCubeStream(Device device, Stream stream)
		{
			using (Bitmap bitmap = new Bitmap(stream))
				return new CubeTexture(bitmap.Width, 0, Usage.None, Format.A8R8G8B8);
		}

		public static ImageInformation ImageInformationFromStream(Stream stream)
		{
			using (Bitmap bitmap = new Bitmap(stream))
				return Information(bitmap);
		}

		public static void FilterTexture(BaseTexture texture, int srcLevel, Filter mipFilter)
		{
		}
	}

	public static class SurfaceLoader
	{
		/// <summary>The surface as an image; the pixels are taken over for 32-bit formats.</summary>
		static Bitmap ToBitmap(Surface surface)
		{
			Bitmap bitmap = new Bitmap(surface.Description.Width, surface.Description.Height, PixelFormat.Format32bppArgb);
			if (Resource.BytesPerPixel(surface.Description.Format) == 4)
			{
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				System.Runtime.InteropServices.Marshal.Copy(surface.data, 0, data.Scan0, surface.data.Length);
				bitmap.UnlockBits(data);
			}
			return bitmap;
		}

		public static GraphicsStream SaveToStream(ImageFileFormat destFormat, Surface srcSurface)
		{
			using (Bitmap bitmap = ToBitmap(srcSurface))
			using (MemoryStream memory = new MemoryStream())
			{
				bitmap.Save(memory, ImageFormat.Png);
				return GraphicsStream.FromBytes(memory.ToArray());
			}
		}

		public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface)
		{
			using (Bitmap bitmap = ToBitmap(srcSurface))
				bitmap.Save(destFile, ImageFormat.Png);
		}
	}
}
