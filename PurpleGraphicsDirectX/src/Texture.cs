/*
 * Keeps a 2D Direct3D texture as a system-side copy (sysTexture) and a GPU-side copy (gpuTexture)
 * and moves pixels between them. Bitmap copies and clears write into level 0 and, when GPU data
 * already exists, call Upload to push it across. Upload creates the GPU texture if needed, falling
 * back through a garbage collection, freeing other textures' online data and finally the managed
 * pool. Level surfaces are wrapped lazily in a cache. Release, Recover and Recreate rebuild GPU
 * resources after device loss, and Dispose frees online data, cached surfaces and offline data in
 * that order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Purple.Graphics.Core;
using Purple.Tools;

namespace Purple.Graphics.DirectX
{
	public partial class Texture : TextureBase, ITexture2d
	{
		/// <summary>
		/// One wrapper per mip level, filled on demand by GetSurface or GetDXSurface; a null entry
		/// means the level has not been fetched yet.
		/// </summary>
		private Surface[] surfaces;

		/// <summary>
		/// Level 0 of the GPU texture, fetched on first use of DXGpuSurface and kept until a
		/// surface dispose drops it; Upload writes through it.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Surface dxGpuSurface = null;
		internal Microsoft.DirectX.Direct3D.Surface DXGpuSurface {
			get {
				if (dxGpuSurface == null) {
					dxGpuSurface = ((Microsoft.DirectX.Direct3D.Texture)gpuTexture).GetSurfaceLevel(0);
				}
				return dxGpuSurface;
			}
		}

		private SurfaceDescription imageInformation;

		public SurfaceDescription ImageDescription {
			get { return imageInformation; }
		}

		public SurfaceDescription Description {
			get { return GetSurface(0).Description; }
		}

		private RectangleF textureCoordinates;
		public RectangleF TextureCoordinates {
			get { return textureCoordinates; }
			set { textureCoordinates = value; }
		}

		public ITexture2d Parent { get { return null; } }

		public ITexture2d Root {
			get { return this; }
		}

		/// <summary>
		/// Returns the cached wrapper for a level, creating it on first request. Render targets and
		/// depth stencils exist only on the GPU, so their levels come from gpuTexture, rebuilt by
		/// Recover if released; other textures expose the system-side copy. Returns null when
		/// neither texture exists.
		/// </summary>
		public ISurface GetSurface(int index)
		{
			if (surfaces[index] == null) {
				if (sysTexture == gpuTexture && sysTexture == null) {
					return null;
				}

				if (IsUsage(usage, TextureUsage.RenderTarget) == true ||
					IsUsage(usage, TextureUsage.DepthStencil) == true) {
					if (gpuTexture == null) {
						Recover();
					}
					surfaces[index] = new Surface(((Microsoft.DirectX.Direct3D.Texture)gpuTexture).GetSurfaceLevel(index));
				}
				else {
					surfaces[index] = new Surface(((Microsoft.DirectX.Direct3D.Texture)sysTexture).GetSurfaceLevel(index));
				}
			}
			return surfaces[index];
		}

		private Microsoft.DirectX.Direct3D.Surface GetDXSurface(int index)
		{
			if (surfaces[index] == null) {
				surfaces[index] = new Surface(((Microsoft.DirectX.Direct3D.Texture)sysTexture).GetSurfaceLevel(index));
			}

			return surfaces[index].InternalObject;
		}

		/// <summary>
		/// True for every usage without the Dynamic bit; Upload then uses the system-side texture
		/// itself as the GPU texture.
		/// </summary>
		private bool Managed {
			get { return !IsUsage(usage, TextureUsage.Dynamic); }
		}

		/// <summary>
		/// Run on Release: only render-target and depth-stencil levels wrap GPU memory, so other
		/// cached levels are kept.
		/// </summary>
		private void DisposeSurfaces()
		{
			if (IsUsage(usage, TextureUsage.RenderTarget) == true ||
				IsUsage(usage, TextureUsage.DepthStencil) == true) {
				for (int i = 0; i < surfaces.Length; i++) {
					if (surfaces[i] != null) {
						surfaces[i].Dispose();
						surfaces[i] = null;
					}
				}
			}

			if (dxGpuSurface != null) {
				dxGpuSurface.Dispose();
				dxGpuSurface = null;
			}
		}

		private void DisposeAllSurfaces()
		{
			for (int i = 0; i < surfaces.Length; i++) {
				if (surfaces[i] != null) {
					surfaces[i].Dispose();
					surfaces[i] = null;
				}
			}
			if (dxGpuSurface != null) {
				dxGpuSurface.Dispose();
				dxGpuSurface = null;
			}
		}

		/// <summary>
		/// Copies bitmap bytes, read as 32-bit ARGB, unconverted into the locked surface. Example:
		/// at 32 bits, bytesPerPixel is (32+7)/8 = 4; with target (4, 2) and a pitch of 1024, the
		/// first byte lands at 4*4 + 2*1024 = 2064.
		/// </summary>
		private void SurfaceCopy(Microsoft.DirectX.Direct3D.Surface targetSurface, Bitmap bitmap, Rectangle source, Point target)
		{
			BitmapData data = bitmap.LockBits(source, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

			// Copy Surface
			int texturePitch;
			Microsoft.DirectX.GraphicsStream gsStream = targetSurface.LockRectangle(Microsoft.DirectX.Direct3D.LockFlags.None, out texturePitch);

			int bytesPerPixel = (Purple.Graphics.GraphicsEngine.BitsPerPixel(Description.Format) + 7) / 8;
			int textureOffset = target.X * bytesPerPixel + (target.Y * texturePitch);
			// We won't use bitmap.SetPixel because it's too slow.
			unsafe {
				int bitmapOffset = 0;
				byte* pBitmap = (byte*)data.Scan0;
				// Whole rows of equal pitch are copied in one call; otherwise row by row, each row
				// source.Width * bytesPerPixel bytes.
				if (texturePitch == data.Stride && source.Width * bytesPerPixel == texturePitch) {
					Memory.BlockCopy((IntPtr)pBitmap, 0, gsStream.InternalData, textureOffset, texturePitch * data.Height);
				}
				else {
					for (int j = 0; j < source.Height; ++j) {
						Memory.BlockCopy((IntPtr)pBitmap, bitmapOffset, gsStream.InternalData, textureOffset, source.Width * bytesPerPixel);
						textureOffset += texturePitch;
						bitmapOffset += data.Stride;
					}
				}
			}

			targetSurface.UnlockRectangle();
			bitmap.UnlockBits(data);
		}

		/// <summary>
		/// An empty source means the whole bitmap, and a target outside the texture copies nothing.
		/// Example: width 256, target.X 200 and source width 100 clip to 56. Only the size is
		/// clipped, so copying still starts at source.X, source.Y.
		/// </summary>
		public void CopyBitmap(Bitmap bitmap, Rectangle source, Point target)
		{
			if (source == Rectangle.Empty) {
				source = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			}

			if (target.X >= Description.Width || target.Y >= Description.Height) {
				return;
			}
			if (target.X + source.Width > Description.Width) {
				source.Width = Description.Width - target.X;
			}
			if (target.Y + source.Height > Description.Height) {
				source.Height = Description.Height - target.Y;
			}

			SurfaceCopy(((Surface)GetSurface(0)).InternalObject, bitmap, source, target);
			if (HasOnlineData) {
				Upload();
			}
		}

		/// <summary>
		/// Writes color.ToArgb() into each of Width*Height 32-bit values of level 0, then
		/// re-uploads if GPU data exists.
		/// </summary>
		public void Clear(System.Drawing.Color color)
		{
			Microsoft.DirectX.Direct3D.Surface surface = ((Microsoft.DirectX.Direct3D.Texture)sysTexture).GetSurfaceLevel(0);
			int[] array = (int[])surface.LockRectangle(typeof(int), Microsoft.DirectX.Direct3D.LockFlags.None, Description.Width * Description.Height);
			int argb = color.ToArgb();
			for (int i = 0; i < array.Length; ++i) {
				array[i] = argb;
			}
			surface.UnlockRectangle();
			surface.Dispose();
			if (HasOnlineData) {
				Upload();
			}
		}

		/// <summary>
		/// Reads width*height*bitsPerPixel/8 bytes of the source into an array, then writes them to
		/// the target, which needs the same size and format.
		/// </summary>
		private void CopySurface(Microsoft.DirectX.Direct3D.Surface source, Microsoft.DirectX.Direct3D.Surface target)
		{
			byte[] data = (byte[])source.LockRectangle(typeof(byte), Microsoft.DirectX.Direct3D.LockFlags.ReadOnly,
				source.Description.Width * source.Description.Height * Purple.Graphics.GraphicsEngine.BitsPerPixel(DirectXUtil.Convert(source.Description.Format)) / 8);
			source.UnlockRectangle();

			// d3dusage_dynamic and other things are bound together ...
			Microsoft.DirectX.Direct3D.LockFlags lockFlags = Microsoft.DirectX.Direct3D.LockFlags.None;
			if ((target.Description.Usage & Microsoft.DirectX.Direct3D.Usage.Dynamic) == Microsoft.DirectX.Direct3D.Usage.Dynamic) {
				lockFlags = Microsoft.DirectX.Direct3D.LockFlags.Discard;
			}

			Microsoft.DirectX.GraphicsStream stream = target.LockRectangle(lockFlags);
			stream.Write(data);
			target.UnlockRectangle();
		}

		/// <summary>
		/// Managed textures are their own GPU copy. Otherwise a missing GPU texture is created,
		/// then level 0 is copied over.
		/// </summary>
		public override void Upload()
		{
			if (Managed) {
				gpuTexture = sysTexture;
				return;
			}
			TextureFilter mipFilter = TextureFilter.Linear;

			if (!HasOnlineData) {
				gpuTexture = CreateGPUTexture(Microsoft.DirectX.Direct3D.Pool.Default);
				if (gpuTexture == null) {
					// free memory from the bottom up
					GC.Collect();
					GC.WaitForPendingFinalizers();
					gpuTexture = CreateGPUTexture(Microsoft.DirectX.Direct3D.Pool.Default);
					if (gpuTexture == null) {
						TextureManager.Instance.DisposeOnlineData();
						gpuTexture = CreateGPUTexture(Microsoft.DirectX.Direct3D.Pool.Default);
						if (gpuTexture == null) {
							gpuTexture = CreateGPUTexture(Microsoft.DirectX.Direct3D.Pool.Managed);
							Log.Spam("Texture: Managed!");
						}
					}
				}
				gpuTexture.AutoGenerateFilterType = DirectXUtil.Convert(mipFilter);
			}

			// pool is the one the last CreateGPUTexture call chose, possibly Managed.
			// UpdateSurface needs a default-pool target, so managed targets take the CPU copy.
			if (IsUsage(Usage, TextureUsage.AutoRestore) || pool == Microsoft.DirectX.Direct3D.Pool.Managed) {
				CopySurface(GetDXSurface(0), DXGpuSurface);
			}
			else {
				Device.DX.UpdateSurface(GetDXSurface(0), DXGpuSurface);
			}

			// see caps
			Core.Capabilities caps = Purple.Graphics.Device.Instance.Capabilities;
			if (!caps.SupportsAutoGenerateMipMap && mipFilter != TextureFilter.None) {
				Microsoft.DirectX.Direct3D.Filter dxMipFilter = DirectXUtil.ConvertFilter(mipFilter);
				if (IsUsage(Usage, TextureUsage.AutoRestore)) {
					Microsoft.DirectX.Direct3D.TextureLoader.FilterTexture(gpuTexture, 0, dxMipFilter);
				}
			}
		}

		/// <summary>
		/// Records the chosen pool in the pool field. For a mip-level count other than 1, hardware
		/// mip generation is requested when supported. Otherwise a dynamic default-pool texture is
		/// used if the driver allows it, or the pool becomes Managed. Returns null when video
		/// memory runs out.
		/// </summary>
		private Microsoft.DirectX.Direct3D.Texture CreateGPUTexture(Microsoft.DirectX.Direct3D.Pool pool)
		{
			Microsoft.DirectX.Direct3D.Usage dxUsage = DirectXUtil.Convert(Usage);
			if (mipLevels != 1) {
				if (Purple.Graphics.Device.Instance.Capabilities.SupportsAutoGenerateMipMap) {
					dxUsage |= Microsoft.DirectX.Direct3D.Usage.AutoGenerateMipMap;
				}
				else {
					if (pool == Microsoft.DirectX.Direct3D.Pool.Default && Device.DX.DeviceCaps.DriverCaps.SupportsDynamicTextures) {
						dxUsage |= Microsoft.DirectX.Direct3D.Usage.Dynamic;
					}
					else {
						pool = Microsoft.DirectX.Direct3D.Pool.Managed;
					}
				}
			}

			Microsoft.DirectX.Direct3D.Texture gpuTexture = null;
			try {
				this.pool = pool;
				gpuTexture = new Microsoft.DirectX.Direct3D.Texture(Device.DX, Description.Width, Description.Height, mipLevels,
					dxUsage, GetDXSurface(0).Description.Format, pool);
			} catch (Microsoft.DirectX.Direct3D.OutOfVideoMemoryException) {
				gpuTexture = null;
			}
			return gpuTexture;
		}

		public override void Release()
		{
			DisposeSurfaces();
			base.Release();
		}

		public override void Dispose()
		{
			DisposeOnlineData();
			DisposeAllSurfaces();
			DisposeOfflineData();
		}

		/// <summary>
		/// Only render targets are rebuilt, as a single-level default-pool texture sized from
		/// ImageDescription via CalcTextureSize.
		/// </summary>
		public override void Recover()
		{
			if (IsUsage(Usage, TextureUsage.RenderTarget) == true) {
				Log.Spam("Recover RenderTarget!");
				int width;
				int height;
				TextureLoader.CalcTextureSize(imageInformation.Width, imageInformation.Height, out width, out height);
				Microsoft.DirectX.Direct3D.Device dxDevice = Device.DX;
				gpuTexture = new Microsoft.DirectX.Direct3D.Texture(dxDevice, width, height, 1,
					DirectXUtil.Convert(Usage), DirectXUtil.Convert(imageInformation.Format), Microsoft.DirectX.Direct3D.Pool.Default);
			}
		}

		/// <summary>
		/// Other textures get a new single-level texture: managed when Managed, else dynamic in
		/// system memory. Level 0 is copied before the old texture and cached surfaces are
		/// disposed, because GetDXSurface(0) still reads the old one.
		/// </summary>
		public override void Recreate()
		{
			if (IsUsage(Usage, TextureUsage.RenderTarget) == true) {
				Release();
				Log.Spam("Recreate RenderTarget!");
				int width;
				int height;
				TextureLoader.CalcTextureSize(imageInformation.Width, imageInformation.Height, out width, out height);
				Microsoft.DirectX.Direct3D.Device dxDevice = Device.DX;
				gpuTexture = new Microsoft.DirectX.Direct3D.Texture(dxDevice, width, height, 1,
					DirectXUtil.Convert(Usage), DirectXUtil.Convert(imageInformation.Format), Microsoft.DirectX.Direct3D.Pool.Default);
				return;
			}
			if (sysTexture == null)
				return;

			Microsoft.DirectX.Direct3D.Texture managedSystem = null;
			if (Managed) {
				managedSystem = new Microsoft.DirectX.Direct3D.Texture(Device.DX, Description.Width, Description.Height, 1,
					0, GetDXSurface(0).Description.Format, Microsoft.DirectX.Direct3D.Pool.Managed);
			}
			else {
				managedSystem = new Microsoft.DirectX.Direct3D.Texture(Device.DX, Description.Width, Description.Height, 1,
					Microsoft.DirectX.Direct3D.Usage.Dynamic, GetDXSurface(0).Description.Format, Microsoft.DirectX.Direct3D.Pool.SystemMemory);
			}

			Microsoft.DirectX.Direct3D.Surface targetSurface = managedSystem.GetSurfaceLevel(0);
			CopySurface(GetDXSurface(0), targetSurface);

			sysTexture.Dispose();
			DisposeAllSurfaces();
			sysTexture = managedSystem;
			surfaces[0] = new Surface(targetSurface);
		}

	}
}
