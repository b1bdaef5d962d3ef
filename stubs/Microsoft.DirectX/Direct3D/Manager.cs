// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: the
// adapter list (one adapter with a few display modes), the format checks, the capabilities
// and the exceptions. Checks answer yes, except that a depth-stencil format must be one the
// adapter lists (D16, D24S8, D24X8, D32).
using System;
using System.Collections.Generic;

namespace Microsoft.DirectX.Direct3D
{
	public struct DisplayMode
	{
		public int Width;
		public int Height;
		public int RefreshRate;
		public Format Format;

		public DisplayMode(int width, int height, int refreshRate, Format format)
		{
			Width = width;
			Height = height;
			RefreshRate = refreshRate;
			Format = format;
		}
	}

	public class AdapterDetails
	{
		public string Description { get { return "Stand-in Direct3D 9 adapter"; } }
		public string DeviceName { get { return "\\\\.\\DISPLAY1"; } }
	}

	public class AdapterInformation
	{
		internal AdapterInformation(int adapter)
		{
			Adapter = adapter;
		}

		public int Adapter { get; private set; }
		public AdapterDetails Information { get { return new AdapterDetails(); } }
		public DisplayMode CurrentDisplayMode { get { return new DisplayMode(1024, 768, 60, Format.X8R8G8B8); } }

		public IEnumerable<DisplayMode> SupportedDisplayModes
		{
			get
			{
				return new DisplayMode[] {
					new DisplayMode(640, 480, 60, Format.X8R8G8B8), new DisplayMode(800, 600, 60, Format.X8R8G8B8),
					new DisplayMode(1024, 768, 60, Format.X8R8G8B8), new DisplayMode(800, 600, 60, Format.R5G6B5) };
			}
		}
	}

	public static class Manager
	{
		static readonly Format[] depthFormats = { Format.D16, Format.D24S8, Format.D24X8, Format.D32 };

		/// <summary>
		/// One adapter, numbered 0, whatever the machine has; the real Manager.Adapters lists each
		/// adapter the system reports.
		/// </summary>
		public static readonly List<AdapterInformation> Adapters = new List<AdapterInformation> { new AdapterInformation(0) };

		/// <summary>
		/// Always answers yes with result 0, whatever the formats, device type and windowed flag;
		/// the real check asks the driver and can refuse a combination.
		/// </summary>
		public static bool CheckDeviceType(int adapter, DeviceType type, Format displayFormat, Format backBufferFormat, bool windowed, out int result)
		{
			result = 0;
			return true;
		}

		/// <summary>
		/// Only the depth-stencil usage is checked, against the four listed formats; every other
		/// usage, format and resource type is accepted, where the real check asks the driver.
		/// </summary>
		public static bool CheckDeviceFormat(int adapter, DeviceType type, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
		{
			return (usage & Usage.DepthStencil) == 0 || Array.IndexOf(depthFormats, checkFormat) >= 0;
		}

		/// <summary>
		/// Always true for any depth format and render target, unlike the real check, which can
		/// report a mismatch.
		/// </summary>
		public static bool CheckDepthStencilMatch(int adapter, DeviceType type, Format adapterFormat, Format renderTargetFormat, DepthFormat depthStencilFormat)
		{
			return true;
		}

		public static Caps GetDeviceCaps(int adapter, DeviceType type)
		{
			return new Caps();
		}
	}

	/// <summary>The capabilities of a capable card: every feature is there.</summary>
	public class Caps
	{
		public DeviceCaps DeviceCaps = new DeviceCaps();
		public DriverCaps DriverCaps = new DriverCaps();
		public PrimitiveMiscCaps PrimitiveMiscCaps = new PrimitiveMiscCaps();
		public RasterCaps RasterCaps = new RasterCaps();
		public TextureCaps TextureCaps = new TextureCaps();
		public FilterCaps TextureFilterCaps = new FilterCaps();
		public ComparisonCaps AlphaCompareCaps = new ComparisonCaps();
		public ComparisonCaps ZCompareCaps = new ComparisonCaps();
		public AddressCaps TextureAddressCaps = new AddressCaps();
		public StencilCaps StencilCaps = new StencilCaps();
		public int MaxPrimitiveCount = 0xFFFFFF;
		public int MaxSimultaneousTextures = 8;
		public int MaxTextureBlendStages = 8;
		public int MaxTextureWidth = 4096;
		public int MaxTextureHeight = 4096;
		public int MaxVertexIndex = 0xFFFFFF;
		public int MaxStreams = 16;
		public int MaxVertexShaderConst = 256;
		public Version VertexShaderVersion = new Version(3, 0);
		public Version PixelShaderVersion = new Version(3, 0);
	}

	public class DeviceCaps
	{
		public bool SupportsPureDevice = true, SupportsHardwareTransformAndLight = true, CanDrawSystemToNonLocal = true,
			SupportsHardwareRasterization = true, SupportsStreamOffset = true;
	}

	public class DriverCaps
	{
		public bool SupportsDynamicTextures = true, SupportsAlphaFullscreenFlipOrDiscard = true,
			SupportsCopyToVideoMemory = true, CanAutoGenerateMipMap = true;
	}

	public class PrimitiveMiscCaps
	{
		public bool SupportsBlendOperation = true, SupportsColorWrite = true, SupportsCullClockwise = true,
			SupportsCullCounterClockwise = true, SupportsCullNone = true;
	}

	public class RasterCaps
	{
		public bool SupportsDepthBias = true, SupportsScissorTest = true, SupportsZBufferTest = true;
	}

	public class TextureCaps
	{
		public bool SupportsAlpha = true, SupportsMipMap = true, SupportsSquareOnly = false;
	}

	public class FilterCaps
	{
		public bool SupportsMagnifyPoint = true, SupportsMagnifyLinear = true, SupportsMinifyPoint = true,
			SupportsMinifyLinear = true, SupportsMipMapPoint = true, SupportsMipMapLinear = true;
	}

	public class ComparisonCaps
	{
		public bool SupportsAlways = true, SupportsEqual = true, SupportsGreater = true, SupportsGreaterEqual = true,
			SupportsLess = true, SupportsLessEqual = true, SupportsNever = true, SupportsNotEqual = true;
	}

	public class AddressCaps
	{
		public bool SupportsClamp = true, SupportsWrap = true;
	}

	public class StencilCaps
	{
		public bool SupportsDecrement = true, SupportsIncrement = true, SupportsKeep = true, SupportsReplace = true,
			SupportsTwoSided = true;
	}

	public class DeviceLostException : Exception { }
	public class DriverInternalErrorException : Exception { }
	public class InvalidCallException : Exception { }
	public class OutOfVideoMemoryException : Exception { }
}
