// Stand-in for Managed DirectX 9 (Microsoft.DirectX), which is not available: stream over
// native memory, and the math types the Direct3D plug-in converts to.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	/// <summary>A stream over native memory: either memory given by the caller or a copy of bytes it owns.</summary>
	public class GraphicsStream : UnmanagedMemoryStream
	{
		GCHandle handle;
		IntPtr data;

		public unsafe GraphicsStream(IntPtr data, int length)
		{
			this.data = data;
			Initialize((byte*)data, length, length, FileAccess.ReadWrite);
		}

		internal unsafe GraphicsStream(byte[] bytes, int offset, int length)
		{
			handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			data = handle.AddrOfPinnedObject() + offset;
			Initialize((byte*)data, length, length, FileAccess.ReadWrite);
		}

		internal static GraphicsStream FromBytes(byte[] bytes)
		{
			return new GraphicsStream(bytes, 0, bytes.Length);
		}

		public IntPtr InternalData
		{
			get { return data; }
		}

		/// <summary>Reads count elements of the given value type from the current position.</summary>
		public Array Read(Type type, int count)
		{
			Array array = Array.CreateInstance(type, count);
			int bytes = Math.Min(count * Marshal.SizeOf(type), (int)(Length - Position));
			GCHandle h = GCHandle.Alloc(array, GCHandleType.Pinned);
			byte[] buffer = new byte[bytes];
			Read(buffer, 0, bytes);
			Marshal.Copy(buffer, 0, h.AddrOfPinnedObject(), bytes);
			h.Free();
			return array;
		}

		public void Write(byte[] bytes)
		{
			Write(bytes, 0, bytes.Length);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (handle.IsAllocated)
				handle.Free();
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;
	}

	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
	}
}
