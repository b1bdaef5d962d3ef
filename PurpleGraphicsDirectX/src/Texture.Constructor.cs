namespace Purple.Graphics.DirectX
{
	public partial class Texture
	{
		/// <summary>
		/// sysTexture is the system copy, gpuTexture the device copy (render targets and depth
		/// stencils have only that); description is the image's size and format.
		/// </summary>
		internal Texture(Microsoft.DirectX.Direct3D.BaseTexture sysTexture, Microsoft.DirectX.Direct3D.BaseTexture gpuTexture,
			SurfaceDescription description, int mipLevels, TextureUsage usage, int id) : base(id)
		{
			this.sysTexture = sysTexture;
			this.gpuTexture = gpuTexture;
			this.imageInformation = description;
			this.mipLevels = mipLevels;
			this.usage = usage;
			this.surfaces = new Surface[(sysTexture != null ? sysTexture : gpuTexture).LevelCount];
		}
	}
}
