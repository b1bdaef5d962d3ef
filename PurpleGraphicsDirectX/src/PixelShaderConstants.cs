/*
 * Sends pixel shader constant arrays to the device's state manager, with one overload each for
 * floats, ints and bools. Each overload pins an array, wraps the pinned memory in a GraphicsStream
 * sized in bytes, and passes the array length as the count before freeing the pin.
 */
using System;
using Purple.Graphics;
using Purple.Graphics.Core;
using DX_D3D = Microsoft.DirectX.Direct3D;
using Dx = Microsoft.DirectX;

namespace Purple.Graphics.DirectX
{
	/// <summary>
	/// Summary description for PixelShaderConstants.
	/// </summary>
	public class PixelShaderConstants : IPixelShaderConstants
	{
		private IStateManager stateManager;
		
		internal PixelShaderConstants()
		{
			// Read once here, so a later change to Device.DXStateManager doesn't reach this
			// object.
			this.stateManager = Device.DXStateManager;
		}

		public void Set(int startRegister, float[] floats)
		{
			System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(floats, System.Runtime.InteropServices.GCHandleType.Pinned);
			IntPtr ptr = handle.AddrOfPinnedObject();
			// For example, 8 floats give a 32-byte stream and a count of 8.
			Dx.GraphicsStream stream = new Dx.GraphicsStream(ptr, floats.Length * sizeof(float));
			this.stateManager.SetPixelShaderConstantSingle(startRegister, stream, floats.Length);
			handle.Free();
			stream.Dispose();
		}

		public void Set(int startRegister, int[] ints)
		{
			System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(ints, System.Runtime.InteropServices.GCHandleType.Pinned);
			IntPtr ptr = handle.AddrOfPinnedObject();
			Dx.GraphicsStream stream = new Dx.GraphicsStream(ptr, ints.Length * sizeof(int));
			this.stateManager.SetPixelShaderConstantInt32(startRegister, stream, ints.Length);
			handle.Free();
			stream.Dispose();
		}

		public void Set(int startRegister, bool[] bools)
		{
			// Bools are converted to 1 or 0 ints first, so the stream is sized at sizeof(int) per
			// element, and the converted array is the one pinned.
			System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(Array.ConvertAll(bools, b => b ? 1 : 0), System.Runtime.InteropServices.GCHandleType.Pinned);
			IntPtr ptr = handle.AddrOfPinnedObject();
			Dx.GraphicsStream stream = new Dx.GraphicsStream(ptr, bools.Length * sizeof(int));
			this.stateManager.SetPixelShaderConstantBoolean(startRegister, stream, bools.Length);
			handle.Free();
			stream.Dispose();
		}
	}
}
