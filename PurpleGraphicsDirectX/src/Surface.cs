/*
 * Wraps a Direct3D surface for the engine. Description is rebuilt from the wrapped surface on
 * every read, with its format converted by DirectXUtil, and Dispose disposes the wrapped surface.
 */
using System;

namespace Purple.Graphics.DirectX {
	/// <summary>
	/// Engine surface around a Direct3D surface.
	/// </summary>
	public class Surface : ISurface {
		Microsoft.DirectX.Direct3D.Surface surface;

		internal Surface(Microsoft.DirectX.Direct3D.Surface surface) {
			this.surface = surface;
		}

		internal Microsoft.DirectX.Direct3D.Surface InternalObject {
			get {
				return surface;
			}
		}

		public SurfaceDescription Description {
			get {
				return new SurfaceDescription(surface.Description.Width, surface.Description.Height, DirectXUtil.Convert(surface.Description.Format));
			}
		}

		public void Dispose() {
			surface.Dispose();
		}
	}
}
