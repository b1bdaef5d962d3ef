// Stand-in for the engine library (Purple), which is not available: helpers of Purple.Tools
// (stream copy, memory copy, id numbers).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Purple.Tools
{
	public static class StreamHelper
	{
		public static void Copy(Stream source, Stream target)
		{
			Copy(source, target, 4096);
		}

		/// <summary>Copies from the source's current position to its end.</summary>
		public static void Copy(Stream source, Stream target, int bufferSize)
		{
			source.CopyTo(target, bufferSize);
		}
	}

	public static class Memory
	{
		/// <summary>Copies count bytes from source + sourceOffset to target + targetOffset.</summary>
		public static unsafe void BlockCopy(IntPtr source, int sourceOffset, IntPtr target, int targetOffset, int count)
		{
			Buffer.MemoryCopy((byte*)source + sourceOffset, (byte*)target + targetOffset, count, count);
		}

		/// <summary>Copies count elements, starting at element start of the array, to target + targetOffset bytes.</summary>
		public static void BlockCopy(Array source, int start, IntPtr target, int targetOffset, int count)
		{
			int size = Marshal.SizeOf(source.GetType().GetElementType());
			GCHandle handle = GCHandle.Alloc(source, GCHandleType.Pinned);
			try
			{
				BlockCopy(handle.AddrOfPinnedObject(), start * size, target, targetOffset, count * size);
			}
			finally
			{
				handle.Free();
			}
		}
	}

	/// <summary>Hands out increasing id numbers, starting at 1.</summary>
	public class IdProvider
	{
		int current;

		public int MoveNext()
		{
			return ++current;
		}
	}
}
