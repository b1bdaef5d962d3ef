/*
 * Wraps a Direct3D index buffer of a given element type and count, and registers with the device
 * so it can be rebuilt after device loss. Create prefers the managed pool and falls back to system
 * memory when video memory runs out. Each creation bumps ChangeCounter so holders can tell the
 * native buffer was replaced. Upload and Download take ranges in elements and convert them to
 * bytes using the element size.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DX_D3D = Microsoft.DirectX.Direct3D;
using Purple;
using Purple.Graphics;
using Purple.Graphics.Core;
using Purple.Tools;

namespace Purple.Graphics.DirectX 
{
	public class IndexBuffer : IPhysicalGraphicsBuffer, IRecoverAble
	{
		private DX_D3D.IndexBuffer indexBuffer;
		private Type type;
		private int size;
		private int sizeOfType;

		public int ChangeCounter
		{
			get { return this.changeCounter; }
		}
		private int changeCounter = 0;

		internal IndexBuffer(Type type, int size)
		{
			this.type = type;
			this.size = size;
			this.Create(Device.DX);
			// Element size in bytes, for example 2 for a 16-bit index type, which Upload uses to
			// turn element counts into byte ranges.
			this.sizeOfType = Marshal.SizeOf(type);
			Device.Self.AddRecoverable(this);
		}

		private void Create(Microsoft.DirectX.Direct3D.Device dxDevice)
		{
			try
			{
				this.indexBuffer = new DX_D3D.IndexBuffer(type, size, dxDevice, DX_D3D.Usage.WriteOnly, DX_D3D.Pool.Managed);
			}
			catch(Microsoft.DirectX.Direct3D.OutOfVideoMemoryException)
			{
				Log.Spam("IndexBuffer out of video mem!");
				this.indexBuffer = new DX_D3D.IndexBuffer(type, size, dxDevice, DX_D3D.Usage.WriteOnly, DX_D3D.Pool.SystemMemory);
			}
			// Incremented on every creation, including the first, so a newly built buffer reports
			// 1.
			this.changeCounter++;
		}

		public void Upload(Array indices, int offset, int start, int size)
		{
			// With 2-byte indices, offset 10, start 4 and size 6 lock 12 bytes starting at byte
			// 28.
			Microsoft.DirectX.GraphicsStream stream = this.indexBuffer.Lock((offset+start)*this.sizeOfType, this.sizeOfType*size, DX_D3D.LockFlags.NoSystemLock);
			Memory.BlockCopy(indices, start, stream.InternalData, 0, size);
			stream.Dispose();
			this.indexBuffer.Unlock();
		}

		public Array Download(int size, int offset) 
		{
			int s = Marshal.SizeOf(type);
			// Reads size elements starting at element offset, and the locked array is cloned
			// before Unlock.
			Array ret = (Array)this.indexBuffer.Lock(offset*s, type, DX_D3D.LockFlags.ReadOnly, size).Clone();
			this.indexBuffer.Unlock();
			return ret;
		}

		internal DX_D3D.IndexBuffer GetDXBuffer() 
		{
			return this.indexBuffer;
		}
	
		#region Property #########################################################
		public int Size
		{
			get { return this.size; }
		}

		public Type Type
		{
			get { return this.type; }
		}		
		#endregion

		#region IDisposable Members

		public void Dispose() 
		{
			if (this.indexBuffer != null)
				this.indexBuffer.Dispose();
			this.indexBuffer = null;
		}

		#endregion		


		#region IRecoverAble Members
		/// <summary>
		/// Recreate disposes first and builds on Device.DX. Recover only builds, on the plug-in's
		/// ManagedDevice, and Release only disposes.
		/// </summary>
		public void Recreate()
		{
			this.Dispose();
			this.Create(Device.DX);
		}

		public void Recover()
		{
			this.Create((Purple.Graphics.Device.Instance.PlugIn as Device).ManagedDevice);
		}

		public void Release()
		{
			this.Dispose();
		}
		#endregion

	}
}
