/*
 * Exposes the Direct3D BaseTexture behind a disposable, recoverable texture.
 */
using System;

namespace Purple.Graphics.DirectX {
	internal interface IDirectXTexture: IDisposable, IRecoverAble {

		Microsoft.DirectX.Direct3D.BaseTexture DXTexture {
			get;
		}
	}
}
