using System;

namespace Purple.Graphics.DirectX
{
	/// <summary>
	/// Common part of the plug-in's textures: a system copy (sysTexture) and a device copy
	/// (gpuTexture) of one Direct3D texture, registered for device-loss handling.
	/// </summary>
	public abstract class TextureBase : IDirectXTexture, ITexture
	{
		protected Microsoft.DirectX.Direct3D.BaseTexture sysTexture;
		protected Microsoft.DirectX.Direct3D.BaseTexture gpuTexture;
		protected TextureUsage usage;
		protected Microsoft.DirectX.Direct3D.Pool pool;
		protected int mipLevels;
		private int id;

		protected TextureBase(int id)
		{
			this.id = id;
			Device.Self.AddRecoverable(this);
		}

		public TextureUsage Usage {
			get { return usage; }
		}

		/// <summary>
		/// The texture the device draws with: the device copy.
		/// </summary>
		public Microsoft.DirectX.Direct3D.BaseTexture DXTexture {
			get { return gpuTexture; }
		}

		protected bool IsUsage(TextureUsage texUsage, TextureUsage usage)
		{
			return (texUsage & usage) == usage;
		}

		public bool HasOnlineData {
			get { return gpuTexture != null; }
		}

		/// <summary>
		/// Drops the device copy; a managed texture that is its own system copy keeps it.
		/// </summary>
		public void DisposeOnlineData()
		{
			if (gpuTexture != null && gpuTexture != sysTexture) {
				gpuTexture.Dispose();
			}
			gpuTexture = null;
		}

		public void DisposeOfflineData()
		{
			if (sysTexture != null) {
				sysTexture.Dispose();
			}
			sysTexture = null;
		}

		public abstract void Upload();
		public abstract void Recover();
		public abstract void Recreate();

		/// <summary>
		/// A lost device takes the default-pool device copies with it; managed ones survive.
		/// </summary>
		public virtual void Release()
		{
			if (gpuTexture != sysTexture && pool == Microsoft.DirectX.Direct3D.Pool.Default) {
				DisposeOnlineData();
			}
		}

		public virtual void Dispose()
		{
			DisposeOnlineData();
			DisposeOfflineData();
		}
	}
}
