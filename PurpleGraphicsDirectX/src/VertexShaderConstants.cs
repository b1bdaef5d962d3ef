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
		/// The array is pinned only while Direct3D reads it; the stream's length is in bytes, the
		/// count passed in elements.
		/// </summary>
		public void Set(int startRegister, float[] floats)
		{
			GCHandle handle = GCHandle.Alloc(floats, GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, floats.Length * sizeof(float));
			stateManager.SetVertexShaderConstantSingle(startRegister, stream, floats.Length);
			handle.Free();
			stream.Dispose();
		}

		// Ditto
		public void Set(int startRegister, int[] ints)
		{
			GCHandle handle = GCHandle.Alloc(ints, GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, ints.Length * sizeof(int));
			stateManager.SetVertexShaderConstantInt32(startRegister, stream, ints.Length);
			handle.Free();
			stream.Dispose();
		}

		// Ditto
		public void Set(int startRegister, bool[] bools)
		{
			// A bool array cannot be pinned: the values go as Direct3D BOOLs (ints).
			GCHandle handle = GCHandle.Alloc(Array.ConvertAll(bools, b => b ? 1 : 0), GCHandleType.Pinned);
			IntPtr data = handle.AddrOfPinnedObject();

			Microsoft.DirectX.GraphicsStream stream = new Microsoft.DirectX.GraphicsStream(data, bools.Length * sizeof(int));
			stateManager.SetVertexShaderConstantBoolean(startRegister, stream, bools.Length);
			handle.Free();
			stream.Dispose();
		}
	}
}
