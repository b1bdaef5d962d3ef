// Stand-in for the engine library (Purple), which is not available: the graphics engine facade.
// It creates the plug-in registered as "GraphicsEngine" with the plug-in factory and hands on
// to it.
using System.Windows.Forms;
using Purple.Graphics.Core;
using Purple.PlugIn;

namespace Purple.Graphics
{
	public class GraphicsEngine
	{
		static readonly GraphicsEngine instance = new GraphicsEngine();

		GraphicsEngine()
		{
		}

		public static GraphicsEngine Instance
		{
			get { return instance; }
		}

		/// <summary>True once Init has made a device (and until it is disposed).</summary>
		public static bool Initialized
		{
			get { return Device.Instance != null; }
		}

		/// <summary>Takes the plug-in's device settings.DeviceIndex and switches it to the settings, drawing into control.</summary>
		public Device Init(Control control, GraphicsSettings settings)
		{
			IGraphicsEngine plugIn = (IGraphicsEngine)Factory.Instance.Create("GraphicsEngine");
			IDevice device = (IDevice)plugIn.GetDevices()[settings.DeviceIndex];
			settings.Control = control;
			device.Switch(settings);
			return new Device(device);
		}

		/// <summary>Init for a run under NVPerfHUD; the plug-in offers no PerfHUD device, so this is Init.</summary>
		public Device InitNVPerfHud(Control control, GraphicsSettings settings)
		{
			return Init(control, settings);
		}

		public static int BitsPerPixel(Format format)
		{
			switch (format)
			{
				case Format.P8: case Format.R3G3B2:
					return 8;
				case Format.A1R5G5B5: case Format.A4R4G4B4: case Format.A8R3G3B2: case Format.R5G6B5:
				case Format.X1R5G5B5: case Format.X4R4G4B4: case Format.D15S1: case Format.D16:
				case Format.D16Lockable: case Format.L16: case Format.R16F:
					return 16;
				case Format.R8G8B8:
					return 24;
				case Format.A16B16G16R16: case Format.A16B16G16R16F: case Format.G32R32F:
					return 64;
				case Format.A32B32G32R32F:
					return 128;
				case Format.Dxt1:
					return 4;
				case Format.Dxt2: case Format.Dxt3: case Format.Dxt4: case Format.Dxt5:
					return 8;
				case Format.Unknown:
					return 0;
				default:
					return 32;
			}
		}
	}
}
