// Stand-in for the engine library (Purple), which is not available: the graphics enumerations.
// Blend, StencilOperation, ColorChannels, ShadeMode, TextureTransform, DeclarationType and
// DeclarationUsage keep Direct3D 9's numeric values (the plug-in converts them by cast).
using System;

namespace Purple.Graphics
{
	public enum Format
	{
		Unknown = 0, A1R5G5B5, A2B10G10R10, A2R10G10B10, A4R4G4B4, A8R3G3B2, A8R8G8B8, A16B16G16R16,
		D15S1, D16, D16Lockable, D24S8, D24SingleS8, D24X4S4, D24X8, D24X8Shadow, D32, D32SingleLockable,
		G16R16, L16, P8, R3G3B2, R5G6B5, R8G8B8, X1R5G5B5, X4R4G4B4, X8R8G8B8,
		R16F, G16R16F, R32F, G32R32F, A16B16G16R16F, A32B32G32R32F, Dxt1, Dxt2, Dxt3, Dxt4, Dxt5
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1, ZBuffer = 2, Stencil = 4
	}

	public enum CullMode
	{
		None, CW, CounterClockwise
	}

	[Flags]
	public enum TextureUsage
	{
		Static = 0, Dynamic = 1, RenderTarget = 2, DepthStencil = 4, AutoRestore = 8
	}

	public enum ResourceType
	{
		Surface, Volume, Texture, VolumeTexture, CubeTexture, VertexBuffer, IndexBuffer
	}

	public enum PresentInterval
	{
		Default, Immediate
	}

	public enum VertexProcessing
	{
		Mixed, Hardware, Pure
	}

	public enum DeclarationType
	{
		Float3 = 2, Color = 4
	}

	public enum DeclarationMethod
	{
		Default
	}

	public enum DeclarationUsage
	{
		Position = 0, Color = 10
	}

	public enum ShaderConstantType
	{
		None, Float4, Integer4, Boolean, Texture
	}
}

namespace Purple.Graphics.Core
{
	public enum DeviceType
	{
		Hal, RefRast
	}

	public enum Filter
	{
		None, Point, Linear, Triangle, Box
	}

	public enum Blend
	{
		One = 2, SourceAlpha = 5, InverseSourceAlpha = 6
	}

	public enum StencilOperation
	{
		Keep = 1
	}

	[Flags]
	public enum ColorChannels
	{
	}

	public enum ShadeMode
	{
	}

	public enum TextureTransform
	{
	}

	public enum Compare
	{
		Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always
	}

	public enum TextureAddress
	{
		Wrap, Mirror, Clamp, Border, MirrorOnce
	}

	public enum TextureFilter
	{
		None, Point, Linear, Anisotropic, PyramidalQuad, GaussianQuad
	}
}
