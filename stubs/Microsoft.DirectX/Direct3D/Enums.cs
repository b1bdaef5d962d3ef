// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: the
// enumerations the plug-in uses, with Direct3D 9's numeric values.
using System;

namespace Microsoft.DirectX.Direct3D
{
	public enum Format
	{
		R8G8B8 = 20, A8R8G8B8 = 21, X8R8G8B8 = 22, R5G6B5 = 23, X1R5G5B5 = 24, A1R5G5B5 = 25,
		A4R4G4B4 = 26, R3G3B2 = 27, A8R3G3B2 = 29, X4R4G4B4 = 30, A2B10G10R10 = 31, G16R16 = 34,
		A2R10G10B10 = 35, A16B16G16R16 = 36, P8 = 41, D16Lockable = 70, D32 = 71, D15S1 = 73, D24S8 = 75,
		D24X8 = 77, D24X4S4 = 79, D16 = 80, L16 = 81, D32SingleLockable = 82, D24SingleS8 = 83,
		R16F = 111, G16R16F = 112, A16B16G16R16F = 113, R32F = 114, G32R32F = 115, A32B32G32R32F = 116,
		Dxt1 = 0x31545844, Dxt2 = 0x32545844, Dxt3 = 0x33545844, Dxt4 = 0x34545844, Dxt5 = 0x35545844
	}

	public enum DepthFormat
	{
		D16Lockable = 70, D32 = 71, D15S1 = 73, D24S8 = 75, D24X8 = 77, D24X4S4 = 79, D16 = 80,
		D32SingleLockable = 82, D24SingleS8 = 83
	}

	/// <summary>
	/// Only some of Direct3D 9's render states are named here, while Managed DirectX names them
	/// all; a cast from any int still compiles.
	/// </summary>
	public enum RenderStates
	{
		ZEnable = 7, FillMode = 8, ShadeMode = 9, ZBufferWriteEnable = 14, SourceBlend = 19, DestinationBlend = 20,
		CullMode = 22, ZBufferFunction = 23, DitherEnable = 26, AlphaBlendEnable = 27, StencilEnable = 52,
		StencilFail = 53, StencilZBufferFail = 54, StencilPass = 55, StencilFunction = 56, StencilReference = 57,
		StencilMask = 58, StencilWriteMask = 59, Clipping = 136, ColorWriteEnable = 168, TwoSidedStencilMode = 185,
		CounterClockwiseStencilFail = 186, CounterClockwiseStencilZBufferFail = 187, CounterClockwiseStencilPass = 188,
		CounterClockwiseStencilFunction = 189, DepthBias = 195
	}

	public enum SamplerStageStates
	{
		AddressU = 1, AddressV = 2, AddressW = 3, BorderColor = 4, MagFilter = 5, MinFilter = 6, MipFilter = 7,
		MipMapLodBias = 8, MaxMipLevel = 9, MaxAnisotropy = 10, SrgbTexture = 11, ElementIndex = 12, DMapOffset = 13
	}

	/// <summary>
	/// This enum has no members, unlike Managed DirectX, which names the texture-stage states; the
	/// state manager's casts from int still work.
	/// </summary>
	public enum TextureStageStates
	{
	}

	/// <summary>
	/// This enum has no members, unlike Managed DirectX, which names World, View, Projection and
	/// the texture transforms.
	/// </summary>
	public enum TransformType
	{
	}

	/// <summary>
	/// Only None is defined, unlike Managed DirectX, which has the full set of vertex format flags.
	/// </summary>
	[Flags]
	public enum VertexFormats
	{
		None = 0
	}

	public enum Blend
	{
		Zero = 1, One = 2, SourceColor = 3, InvSourceColor = 4, SourceAlpha = 5, InvSourceAlpha = 6,
		DestinationAlpha = 7, InvDestinationAlpha = 8, DestinationColor = 9, InvDestinationColor = 10,
		SourceAlphaSat = 11, BothSourceAlpha = 12, BothInvSourceAlpha = 13, BlendFactor = 14, InvBlendFactor = 15
	}

	public enum StencilOperation
	{
		Keep = 1, Zero = 2, Replace = 3, IncrementSaturation = 4, DecrementSaturation = 5, Invert = 6, Increment = 7, Decrement = 8
	}

	public enum Compare
	{
		Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8
	}

	public enum Cull
	{
		None = 1, Clockwise = 2, CounterClockwise = 3
	}

	public enum ShadeMode
	{
		Flat = 1, Gouraud = 2, Phong = 3
	}

	[Flags]
	public enum ColorWriteEnable
	{
		Red = 1, Green = 2, Blue = 4, Alpha = 8, RedGreenBlueAlpha = 15
	}

	public enum TextureTransform
	{
		Disable = 0, Count1 = 1, Count2 = 2, Count3 = 3, Count4 = 4, Projected = 256
	}

	public enum TextureAddress
	{
		Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5
	}

	public enum TextureFilter
	{
		None = 0, Point = 1, Linear = 2, Anisotropic = 3, PyramidalQuad = 6, GaussianQuad = 7
	}

	public enum Filter
	{
		None = 1, Point = 2, Linear = 3, Triangle = 4, Box = 5
	}

	public enum DeclarationType
	{
		Float1 = 0, Float2 = 1, Float3 = 2, Float4 = 3, Color = 4, Ubyte4 = 5, Short2 = 6, Short4 = 7, Ubyte4N = 8,
		Short2N = 9, Short4N = 10, UShort2N = 11, UShort4N = 12, UDec3 = 13, Dec3N = 14, Float16Two = 15,
		Float16Four = 16, Unused = 17
	}

	public enum DeclarationMethod
	{
		Default = 0
	}

	public enum DeclarationUsage
	{
		Position = 0, BlendWeight = 1, BlendIndices = 2, Normal = 3, PointSize = 4, TextureCoordinate = 5,
		Tangent = 6, BiNormal = 7, TessellateFactor = 8, PositionTransformed = 9, Color = 10, Fog = 11, Depth = 12,
		Sample = 13
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1, ZBuffer = 2, Stencil = 4
	}

	[Flags]
	public enum Usage
	{
		None = 0, RenderTarget = 1, DepthStencil = 2, WriteOnly = 8, Dynamic = 0x200, AutoGenerateMipMap = 0x400
	}

	public enum Pool
	{
		Default = 0, Managed = 1, SystemMemory = 2
	}

	public enum ResourceType
	{
		Surface = 1, Volume = 2, Texture = 3, VolumeTexture = 4, CubeTexture = 5, VertexBuffer = 6, IndexBuffer = 7
	}

	public enum PresentInterval
	{
		One = 1, Immediate = unchecked((int)0x80000000)
	}

	public enum DeviceType
	{
		Hardware = 1, Reference = 2, NullReference = 4
	}

	[Flags]
	public enum CreateFlags
	{
		FpuPreserve = 0x2, MultiThreaded = 0x4, PureDevice = 0x10, SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40, MixedVertexProcessing = 0x80
	}

	public enum MultiSampleType
	{
		None = 0
	}

	public enum SwapEffect
	{
		Discard = 1
	}

	[Flags]
	public enum PresentFlag
	{
		DiscardDepthStencil = 2
	}

	public enum BackBufferType
	{
		Mono = 0
	}

	[Flags]
	public enum LockFlags
	{
		None = 0, ReadOnly = 0x10, NoSystemLock = 0x800, Discard = 0x2000
	}

	/// <summary>
	/// Only TriangleList is defined, unlike Managed DirectX, which also has point, line, strip and
	/// fan types.
	/// </summary>
	public enum PrimitiveType
	{
		TriangleList = 4
	}

	public enum CubeMapFace
	{
		PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5
	}

	public enum ImageFileFormat
	{
		Png = 3
	}

	[Flags]
	public enum ShaderFlags
	{
		None = 0, NotCloneable = 0x800
	}

	[Flags]
	public enum FX
	{
		DoNotSaveState = 1
	}

	public enum ParameterClass
	{
		Scalar = 0, Vector = 1, MatrixRows = 2, MatrixColumns = 3, Object = 4, Struct = 5
	}

	public enum ParameterType
	{
		Void = 0, Bool = 1, Int = 2, Float = 3, String = 4, Texture = 5, Texture1D = 6, Texture2D = 7, Texture3D = 8,
		TextureCube = 9, Sampler = 10, Sampler1D = 11, Sampler2D = 12, Sampler3D = 13, SamplerCube = 14,
		Pixelshader = 15, Vertexshader = 16
	}

	[Flags]
	public enum ParameterFlags
	{
		None = 0, Shared = 1
	}

	public enum RegisterSet
	{
		Bool = 0, Int4 = 1, Float4 = 2, Sampler = 3
	}
}
