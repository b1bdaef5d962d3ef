// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available:
// surfaces, textures, vertex and index buffers, which keep the sizes, formats and data they
// were given in managed memory (Lock hands out that memory, and what is written to a locked
// array comes back on Unlock), and vertex declarations, which only accept their elements.
// Nothing is drawn.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>Memory of a resource with the lock calls Direct3D resources share.</summary>
	public class Resource : IDisposable
	{
		internal byte[] data;
		Array lockedArray;
		int lockedOffset;

		internal Resource(int bytes)
		{
			data = new byte[bytes];
		}

		internal GraphicsStream LockStream(int offset, int size)
		{
			return new GraphicsStream(data, offset, size == 0 ? data.Length - offset : size);
		}

		/// <summary>Copies count elements of type from offset into an array; Unlock writes it back.</summary>
		internal Array LockArray(int offset, Type type, int count)
		{
			lockedArray = Array.CreateInstance(type, count);
			lockedOffset = offset;
			GCHandle h = GCHandle.Alloc(lockedArray, GCHandleType.Pinned);
			Marshal.Copy(data, offset, h.AddrOfPinnedObject(), Math.Min(count * Marshal.SizeOf(type), data.Length - offset));
			h.Free();
			return lockedArray;
		}

		internal void UnlockArray()
		{
			if (lockedArray == null)
				return;
			GCHandle h = GCHandle.Alloc(lockedArray, GCHandleType.Pinned);
			int bytes = Math.Min(lockedArray.Length * Marshal.SizeOf(lockedArray.GetType().GetElementType()), data.Length - lockedOffset);
			Marshal.Copy(h.AddrOfPinnedObject(), data, lockedOffset, bytes);
			h.Free();
			lockedArray = null;
		}

		/// <summary>
		/// Releases nothing: the managed bytes stay until collected, whereas the real Dispose frees
		/// the Direct3D object.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>Bytes per pixel of a format (block formats count as 4).</summary>
		internal static int BytesPerPixel(Format format)
		{
			switch (format)
			{
				case Format.R8G8B8: return 3;
				case Format.R5G6B5: case Format.X1R5G5B5: case Format.A1R5G5B5: case Format.A4R4G4B4:
				case Format.A8R3G3B2: case Format.X4R4G4B4: case Format.D16: case Format.D16Lockable:
				case Format.D15S1: case Format.L16: case Format.R16F:
					return 2;
				case Format.R3G3B2: case Format.P8: return 1;
				case Format.A16B16G16R16: case Format.A16B16G16R16F: case Format.G32R32F: return 8;
				case Format.A32B32G32R32F: return 16;
				default: return 4;
			}
		}
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
		public Format Format;
		public Usage Usage;
	}

	public class Surface : Resource
	{
		SurfaceDescription description;

		internal Surface(int width, int height, Format format, Usage usage)
			: base(width * height * BytesPerPixel(format))
		{
			description = new SurfaceDescription { Width = width, Height = height, Format = format, Usage = usage };
		}

		public SurfaceDescription Description
		{
			get { return description; }
		}

		internal int Pitch
		{
			get { return description.Width * BytesPerPixel(description.Format); }
		}

		/// <summary>
		/// Flags are ignored and the whole surface is locked; pitch is width times bytes per pixel
		/// with no padding, while a real driver may give a larger pitch.
		/// </summary>
		public GraphicsStream LockRectangle(LockFlags flags, out int pitch)
		{
			pitch = Pitch;
			return LockStream(0, data.Length);
		}

		public GraphicsStream LockRectangle(LockFlags flags)
		{
			return LockStream(0, data.Length);
		}

		public Array LockRectangle(Type type, LockFlags flags, int count)
		{
			return LockArray(0, type, count);
		}

		public void UnlockRectangle()
		{
			UnlockArray();
		}
	}

	public class BaseTexture : Resource
	{
		protected Surface[] levels;

		internal BaseTexture()
			: base(0)
		{
		}

		public TextureFilter AutoGenerateFilterType { get; set; }

		public int LevelCount
		{
			get { return levels.Length; }
		}

		/// <summary>The mip chain: each level halves the size down to 1x1; 0 levels means the whole chain.</summary>
		internal static Surface[] MakeLevels(int width, int height, int levelCount, Format format, Usage usage)
		{
			int full = 1;
			while ((Math.Max(width, height) >> full) > 0)
				full++;
			if (levelCount <= 0 || levelCount > full)
				levelCount = full;
			Surface[] result = new Surface[levelCount];
			for (int i = 0; i < levelCount; i++)
				result[i] = new Surface(Math.Max(1, width >> i), Math.Max(1, height >> i), format, usage);
			return result;
		}
	}

	public class Texture : BaseTexture
	{
		/// <summary>
		/// Device and pool are ignored; the levels live in managed memory rather than in the chosen
		/// memory pool.
		/// </summary>
		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			levels = MakeLevels(width, height, numLevels, format, usage);
		}

		public Surface GetSurfaceLevel(int level)
		{
			return levels[level];
		}
	}

	public class CubeTexture : BaseTexture
	{
		Surface[][] faces = new Surface[6][];

		internal CubeTexture(int edgeLength, int numLevels, Usage usage, Format format)
		{
			for (int i = 0; i < 6; i++)
				faces[i] = MakeLevels(edgeLength, edgeLength, numLevels, format, usage);
			levels = faces[0];
		}

		public Surface GetCubeMapSurface(CubeMapFace face, int level)
		{
			return faces[(int)face][level];
		}
	}

	public class VertexBuffer : Resource
	{
		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
			: base(numVerts * Marshal.SizeOf(typeVertexType))
		{
		}

		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			return LockStream(offsetToLock, sizeToLock);
		}

		public Array Lock(int offsetToLock, Type typeLock, LockFlags flags, int numVerts)
		{
			return LockArray(offsetToLock, typeLock, numVerts);
		}

		public void Unlock()
		{
			UnlockArray();
		}
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
			: base(numberIndices * Marshal.SizeOf(typeIndexType))
		{
		}

		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			return LockStream(offsetToLock, sizeToLock);
		}

		public Array Lock(int offsetToLock, Type typeLock, LockFlags flags, int numIndices)
		{
			return LockArray(offsetToLock, typeLock, numIndices);
		}

		public void Unlock()
		{
			UnlockArray();
		}
	}

	public struct VertexElement
	{
		/// <summary>
		/// Every argument is dropped and the struct keeps no fields, unlike Managed DirectX, where
		/// the element stores them.
		/// </summary>
		public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod, DeclarationUsage declUsage, byte usageIndex)
		{
		}

		public static readonly VertexElement VertexDeclarationEnd = new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, 0, 0);
	}

	public class VertexDeclaration : IDisposable
	{
		public VertexDeclaration(Device device, VertexElement[] elements)
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace Microsoft.DirectX.Direct3D
{
	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
}
