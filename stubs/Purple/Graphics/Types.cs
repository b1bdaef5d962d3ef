// Stand-in for the engine library (Purple), which is not available: graphics value types and
// settings.
using System;
using System.Collections;
using System.Windows.Forms;
using Purple.Graphics.Core;

namespace Purple.Graphics
{
	public class GraphicsException : Exception
	{
		public GraphicsException(string message) : base(message) { }
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
		public Format Format;

		public SurfaceDescription(int width, int height, Format format)
		{
			Width = width;
			Height = height;
			Format = format;
		}
	}

	public struct Viewport
	{
		public int Left;
		public int Top;
		public int Width;
		public int Height;
	}

	public struct VertexElement
	{
		public short Stream;
		public short Offset;
		public DeclarationType Type;
		public DeclarationMethod Method;
		public DeclarationUsage Usage;
		public byte UsageIndex;

		public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			Type = type;
			Method = method;
			Usage = usage;
			UsageIndex = usageIndex;
		}
	}

	public class DisplayMode
	{
		public static readonly DisplayMode None = new DisplayMode(0, 0, Format.Unknown, 0);

		public DisplayMode(int width, int height, Format format, int refreshRate)
		{
			Width = width;
			Height = height;
			Format = format;
			RefreshRate = refreshRate;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public Format Format { get; private set; }
		public int RefreshRate { get; private set; }

		public int BitsPerPixel
		{
			get { return GraphicsEngine.BitsPerPixel(Format); }
		}

		/// <summary>True when width : height is exactly x : y.</summary>
		public bool HasAspectRatio(int x, int y)
		{
			return Width * y == Height * x;
		}

		public override string ToString()
		{
			return Width + "x" + Height + "x" + BitsPerPixel + "@" + RefreshRate;
		}
	}

	public class DisplayModes : CollectionBase
	{
		public DisplayMode this[int index]
		{
			get { return (DisplayMode)List[index]; }
		}

		public void Add(DisplayMode mode)
		{
			List.Add(mode);
		}

		/// <summary>One mode per size and format: the one with the highest refresh rate, in the
		/// order the sizes first appear.</summary>
		public DisplayModes HighestRefreshRates()
		{
			DisplayModes highest = new DisplayModes();
			foreach (DisplayMode mode in List)
			{
				int i = 0;
				while (i < highest.Count && !(highest[i].Width == mode.Width && highest[i].Height == mode.Height && highest[i].Format == mode.Format))
					i++;
				if (i == highest.Count)
					highest.Add(mode);
				else if (mode.RefreshRate > highest[i].RefreshRate)
					highest.List[i] = mode;
			}
			return highest;
		}

		/// <summary>The mode with this size and bit depth, preferring the refresh rate asked for
		/// (0: any); DisplayMode.None when there is none.</summary>
		public DisplayMode Find(int width, int height, int bitsPerPixel, int refreshRate)
		{
			DisplayMode found = DisplayMode.None;
			foreach (DisplayMode mode in List)
			{
				if (mode.Width == width && mode.Height == height && GraphicsEngine.BitsPerPixel(mode.Format) == bitsPerPixel)
				{
					if (refreshRate == 0 || mode.RefreshRate == refreshRate)
						return mode;
					found = mode;
				}
			}
			return found;
		}
	}

	public class GraphicsSettings
	{
		public Control Control;
		public bool FullScreen;
		public int Width = 640;
		public int Height = 480;
		public int BitsPerPixel = 32;
		public int RefreshRate;
		public int DeviceIndex;
		public DeviceType DeviceType = DeviceType.Hal;
		public VertexProcessing VertexProcessing = VertexProcessing.Hardware;
		public PresentInterval PresentInterval = PresentInterval.Default;
		public Format DepthFormat = Format.D24S8;

		/// <summary>Settings for a 640x480 window on the first device.</summary>
		public static GraphicsSettings WindowedSettings
		{
			get { return new GraphicsSettings(); }
		}
	}

	/// <summary>The world, view and projection transformations set for rendering.</summary>
	public class Transformations
	{
		public Purple.Math.Matrix4 World = Purple.Math.Matrix4.Identity;
		public Purple.Math.Matrix4 View = Purple.Math.Matrix4.Identity;
		public Purple.Math.Matrix4 Projection = Purple.Math.Matrix4.Identity;
	}

	/// <summary>The states an effect changed (state key -> value before), to be set back after it.</summary>
	public class StateRollback : Hashtable
	{
		public static readonly StateRollback Instance = new StateRollback();

		public void Reset()
		{
			Clear();
		}
	}

	/// <summary>State changes held back (state key -> value) until the next draw.</summary>
	public class StateChanges : Hashtable
	{
		public static readonly StateChanges Instance = new StateChanges();
	}
}
