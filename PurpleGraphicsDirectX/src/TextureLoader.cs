/*
 * Creates Direct3D textures, cube textures and depth surfaces, and reads and saves image files.
 * Sizes pass through CalcTextureSize, and the Direct3D pool follows from the requested usage. Each
 * created texture gets the next id from a shared IdProvider.
 */
using System.Drawing;
using System.IO;
using Purple.Graphics.Core;
using Purple.Tools;

namespace Purple.Graphics.DirectX
{
	public class TextureLoader : ITextureLoader
	{
		internal TextureLoader()
		{
		}

		public int AvailableMemory {
			get { return Device.DX.AvailableTextureMemory; }
		}

		private IdProvider idProvider = new IdProvider();

		/// <summary>
		/// Returns the smallest power of two not below num, with 0 kept as 0. Example: 300 doubles
		/// 1, 2, 4 … 256, 512 and stops at 512; 256 stays 256.
		/// </summary>
		private static int CalcPow2(int num)
		{
			if (num == 0)
				return 0;

			int cur = 1;
			while (cur < num) {
				cur <<= 1;
			}
			return cur;
		}

		/// <summary>
		/// Render targets and depth stencils cannot be loaded from a stream. The loaded texture
		/// becomes the system-side copy. Its description uses the image's own width and height,
		/// from info.
		/// </summary>
		public ITexture2d Load(Stream stream, int width, int height, int mipLevels, Purple.Graphics.Format format, Filter resizeFilter, Filter mipFilter, TextureUsage usage)
		{
			if (IsUsage(usage, TextureUsage.DepthStencil) || IsUsage(usage, TextureUsage.RenderTarget)) {
				throw new System.NotSupportedException("You can't load a texture with usage: " + usage);
			}

			Microsoft.DirectX.Direct3D.Filter dxResizeFilter = DirectXUtil.Convert(resizeFilter);

			CalcTextureSize(width, height, out width, out height);

			Microsoft.DirectX.Direct3D.ImageInformation info = new Microsoft.DirectX.Direct3D.ImageInformation();
			Microsoft.DirectX.Direct3D.Texture dxTexture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(Device.DX, stream, width, height, mipLevels,
				Microsoft.DirectX.Direct3D.Usage.None, DirectXUtil.Convert(format), CalculatePool(usage), dxResizeFilter,
				DirectXUtil.Convert(mipFilter), 0, ref info);
			SurfaceDescription description = new SurfaceDescription(info.Width, info.Height, format);
			Texture texture = new Texture(dxTexture, null, description, mipLevels, usage, idProvider.MoveNext());

			return texture;
		}

		private bool IsUsage(TextureUsage texUsage, TextureUsage usage)
		{
			return (texUsage & usage) == usage;
		}

		/// <summary>
		/// The order of checks decides mixed usages: render target or depth stencil wins and gets
		/// the default pool. Dynamic or auto-restore then get system memory, and everything else
		/// gets the managed pool.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Pool CalculatePool(TextureUsage usage)
		{
			if (IsUsage(usage, TextureUsage.DepthStencil) || IsUsage(usage, TextureUsage.RenderTarget)) {
				return Microsoft.DirectX.Direct3D.Pool.Default;
			}
			if (IsUsage(usage, TextureUsage.Dynamic)) {
				return Microsoft.DirectX.Direct3D.Pool.SystemMemory;
			}
			if (IsUsage(usage, TextureUsage.AutoRestore)) {
				return Microsoft.DirectX.Direct3D.Pool.SystemMemory;
			}

			return Microsoft.DirectX.Direct3D.Pool.Managed;
		}

		public static void CalcTextureSize(int width, int height, out int texWidth, out int texHeight)
		{
			if (Purple.Graphics.Device.Instance.Capabilities.RequiresPowerOfTwo) {
				texWidth = CalcPow2(width);
				texHeight = CalcPow2(height);
			}
			else {
				texWidth = width;
				texHeight = height;
			}
		}

		public ITextureCube LoadCube(Stream stream)
		{
			Microsoft.DirectX.Direct3D.CubeTexture tex = Microsoft.DirectX.Direct3D.TextureLoader.FromCubeStream(Device.DX, stream);
			return new TextureCube(tex, idProvider.MoveNext());
		}

		/// <summary>
		/// Render targets and depth stencils go in the GPU slot, with their usage flags. Other
		/// textures go in the system slot with no usage. In every case the description keeps the
		/// requested size, not the rounded one.
		/// </summary>
		public ITexture2d Create(int width, int height, int mipLevels, Format format, TextureUsage usage)
		{
			int texWidth;
			int texHeight;
			CalcTextureSize(width, height, out texWidth, out texHeight);
			Texture texture;
			if (IsUsage(usage, TextureUsage.RenderTarget)) {
				Microsoft.DirectX.Direct3D.Texture dxTexture = new Microsoft.DirectX.Direct3D.Texture(Device.DX, texWidth, texHeight,
					mipLevels, DirectXUtil.Convert(usage), DirectXUtil.Convert(format), CalculatePool(usage));
				texture = new Texture(null, dxTexture, new SurfaceDescription(width, height, format), mipLevels, usage, idProvider.MoveNext());
			}
			else if (IsUsage(usage, TextureUsage.DepthStencil)) {
				Microsoft.DirectX.Direct3D.Texture dxTexture = new Microsoft.DirectX.Direct3D.Texture(Device.DX, texWidth, texHeight,
					mipLevels, DirectXUtil.Convert(usage), DirectXUtil.Convert(format), CalculatePool(usage));
				texture = new Texture(null, dxTexture, new SurfaceDescription(width, height, format), mipLevels, usage, idProvider.MoveNext());
			}
			else {
				Microsoft.DirectX.Direct3D.Texture dxTexture = new Microsoft.DirectX.Direct3D.Texture(Device.DX, texWidth, texHeight,
					mipLevels, Microsoft.DirectX.Direct3D.Usage.None, DirectXUtil.Convert(format), CalculatePool(usage));
				texture = new Texture(dxTexture, null, new SurfaceDescription(width, height, format), mipLevels, usage, idProvider.MoveNext());
			}

			return texture;
		}

		public ISurface CreateDepthSurface(int width, int height, Purple.Graphics.Format depthFormat)
		{
			return new Surface(Device.DX.CreateDepthStencilSurface(width, height, DirectXUtil.ConvertDepth(depthFormat),
				Microsoft.DirectX.Direct3D.MultiSampleType.None, 0, true));
		}

		/// <summary>
		/// Rewinds the stream after reading the header, so the same stream can then be passed to
		/// Load; it must be seekable.
		/// </summary>
		public SurfaceDescription GetSurfaceDescription(Stream stream)
		{
			Microsoft.DirectX.Direct3D.ImageInformation info = Microsoft.DirectX.Direct3D.TextureLoader.ImageInformationFromStream(stream);
			SurfaceDescription description = new SurfaceDescription(info.Width, info.Height, DirectXUtil.Convert(info.Format));
			stream.Seek(0, SeekOrigin.Begin);
			return description;
		}

		/// <summary>
		/// Saves as PNG. Closing the writer also closes the caller's stream.
		/// </summary>
		public void Save(Stream stream, ISurface surface)
		{
			Microsoft.DirectX.GraphicsStream gStream = Microsoft.DirectX.Direct3D.SurfaceLoader.SaveToStream(Microsoft.DirectX.Direct3D.ImageFileFormat.Png, ((Surface)surface).InternalObject);
			BinaryReader reader = new BinaryReader(gStream);
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(reader.ReadBytes((int)gStream.Length));
			reader.Close();
			writer.Close();
			gStream.Dispose();
		}

		public void Save(string fileName, ISurface surface)
		{
			Microsoft.DirectX.Direct3D.SurfaceLoader.Save(fileName, Microsoft.DirectX.Direct3D.ImageFileFormat.Png, ((Surface)surface).InternalObject);
		}
	}
}
