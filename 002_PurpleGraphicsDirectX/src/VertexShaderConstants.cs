using System;
using System.Runtime.InteropServices;

namespace Purple.Graphics.DirectX
{
	public class VertexShaderConstants : IVertexShaderConstants
	{

		private IStateManager stateManager;

		internal VertexShaderConstants()
		{
			stateManager = Device.DXStateManager;
		}

		/// <summary>
		/// The array is pinned only while Direct3D reads it; the length passed is in elements, not
		/// bytes.
		/// </summary>
		public void Set(int startRegister, float[] floats)
		{
			GCHandle handle = GCHandle.Alloc(floats, GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, floats.Length);
			stateManager.SetVertexShaderConstantSingle(startRegister, stream, floats.Length);
			handle.Free();
			stream.Dispose();
		}

		// Ditto
		public void Set(int startRegister, int[] ints)
		{
			GCHandle handle = GCHandle.Alloc(ints, GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, ints.Length);
			stateManager.SetVertexShaderConstantInt32(startRegister, stream, ints.Length);
			handle.Free();
			stream.Dispose();
		}

		// Ditto
		public void Set(int startRegister, bool[] bools)
		{
			GCHandle handle = GCHandle.Alloc(bools, GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, bools.Length);
			stateManager.SetVertexShaderConstantBoolean(startRegister, stream, bools.Length);
			handle.Free();
			stream.Dispose();
		}
	}
}
