/*
 * Wraps a loaded Direct3D cube texture that serves as both system and GPU copy, so upload and
 * device-loss handling do nothing. Every face's levels are wrapped once, at construction.
 */
using System;
using System.Drawing;
using Purple.Tools;

namespace Purple.Graphics.DirectX
{
	public class TextureCube : TextureBase, ITextureCube
	{
		/// <summary>
		/// One array per cube face, indexed by face and then by mip level.
		/// </summary>
		private ISurface[][] surfaces = new ISurface[6][];
		private int currentSide = 0;

		internal TextureCube(Microsoft.DirectX.Direct3D.CubeTexture tex, Int32 id) : base(id)
		{
			sysTexture = tex;
			gpuTexture = tex;
			UpdateSurfaces(tex);
		}

		private void UpdateSurfaces(Microsoft.DirectX.Direct3D.CubeTexture tex)
		{
			# region Save Surfaces

			int levels = tex.LevelCount;
            for (int i = 0; i < surfaces.Length; i++) {
				surfaces[i] = new ISurface[levels];
				for (int j = 0; j < levels; j++) {
					surfaces[i][j] = new Surface(tex.GetCubeMapSurface((Microsoft.DirectX.Direct3D.CubeMapFace)i, j));
				}
			}

			# endregion
		}

		public ISurface[] Surfaces {
			get { return surfaces[currentSide]; }
		}

		public SurfaceDescription Description {
			get { return Surfaces[currentSide].Description; }
		}

		public override void Upload()
		{
			// (cube)textures are always visible in the gpu
		}

		public override void Recover()
		{
			// there aren't rendertargets of cubetextures yet
		}

		public override void Recreate()
		{
		}
	}
}
