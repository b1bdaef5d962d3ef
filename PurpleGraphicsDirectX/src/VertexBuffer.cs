/*
 * Wraps a Direct3D vertex buffer holding numVertices elements of one vertex type. It uses the
 * managed pool, falling back to system memory when video memory runs out. It registers itself for
 * recovery, so device loss recreates the buffer.
 */
using System;
using System.Runtime.InteropServices;
using Purple.Graphics.Core;
using Purple.Tools;
using DXDevice = Microsoft.DirectX.Direct3D.Device;
using DXVertexBuffer = Microsoft.DirectX.Direct3D.VertexBuffer;
namespace Purple.Graphics.DirectX
{
	public class VertexBuffer : IPhysicalGraphicsBuffer, IRecoverAble
	{
		private DXVertexBuffer vertexBuffer;

		private Type vertexType;

		private int size;

		private int sizeOfType;

		/// <summary>
		/// Increased on every Create, so users can tell the underlying buffer was replaced.
		/// </summary>
		private int changeCounter = 0;

		public int ChangeCounter {
			get { return changeCounter; }
		}

		internal VertexBuffer(Type vertexType, int numVertices)
		{
			this.vertexType = vertexType;
			this.size = numVertices;
			Create(Device.DX);
			sizeOfType = Marshal.SizeOf(vertexType);
			Device.Self.AddRecoverable(this);
		}

		private void Create(DXDevice dxDevice)
		{
			try {
				vertexBuffer = new DXVertexBuffer(vertexType, size, dxDevice, Microsoft.DirectX.Direct3D.Usage.WriteOnly, Microsoft.DirectX.Direct3D.VertexFormats.None, Microsoft.DirectX.Direct3D.Pool.Managed);
			}
			catch (Microsoft.DirectX.Direct3D.OutOfVideoMemoryException) {
				Purple.Log.Spam("VertexBuffer: OutOfVideoMemory!");
				vertexBuffer = new DXVertexBuffer(vertexType, size, dxDevice, Microsoft.DirectX.Direct3D.Usage.WriteOnly, Microsoft.DirectX.Direct3D.VertexFormats.None, Microsoft.DirectX.Direct3D.Pool.SystemMemory);
			}
			changeCounter++;
		}

		internal DXVertexBuffer GetDXBuffer()
		{
			return vertexBuffer;
		}

		/// <summary>
		/// Offsets and counts are in vertices. Example: offset 10, start 2, size 3 with a 32-byte
		/// type locks 96 bytes from byte 384, copying vertices from index start.
		/// </summary>
		public void Upload(Array vertices, int offset, int start, int size)
		{
			Microsoft.DirectX.GraphicsStream stream = vertexBuffer.Lock((offset + start) * sizeOfType, sizeOfType * size, Microsoft.DirectX.Direct3D.LockFlags.NoSystemLock);
			Memory.BlockCopy(vertices, start, stream.InternalData, 0, size);
			stream.Dispose();
			vertexBuffer.Unlock();
		}

		public Array Download(int size, int offset)
		{
			int typeSize = Marshal.SizeOf(vertexType);
			Array vertices = vertexBuffer.Lock(offset * typeSize, vertexType, Microsoft.DirectX.Direct3D.LockFlags.ReadOnly, size);
			Array clone = (Array)vertices.Clone();
			vertexBuffer.Unlock();
			return clone;
		}

		public int Size {
			get {
				return size;
			}
		}

		public Type Type {
			get { return vertexType; }
		}

		public void Dispose()
		{
			if(vertexBuffer != null) {
				vertexBuffer.Dispose();
			}
			vertexBuffer = null;
		}

		#region IRecoverAble Members

		public void Recreate()
		{
			Dispose();
			Create(Device.DX);
		}

		/// <summary>
		/// Unlike Recreate, builds on the plug-in's ManagedDevice and does not dispose first.
		/// </summary>
		public void Recover()
		{
			Create(((DirectX.Device)Purple.Graphics.Device.Instance.PlugIn).ManagedDevice);
		}

		public void Release()
		{
			Dispose();
		}
		#endregion
	}


}
