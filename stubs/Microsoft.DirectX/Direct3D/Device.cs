// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: the
// Direct3D device. It accepts its calls, keeps the render and sampler states, shaders,
// buffers and viewport set on it, the last clear, the last float pixel shader constants and
// the last indexed draw's primitive count, and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public class PresentParameters
	{
		public bool Windowed;
		public int FullScreenRefreshRateInHz;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public int BackBufferCount;
		public Format BackBufferFormat;
		public Control DeviceWindow;
		public IntPtr DeviceWindowHandle;
		public PresentInterval PresentationInterval;
		public PresentFlag PresentFlag;
		public MultiSampleType MultiSample;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
	}

	public class Device : IDisposable
	{
		readonly Dictionary<RenderStates, int> renderStates = new Dictionary<RenderStates, int>();
		readonly Dictionary<long, int> samplerStates = new Dictionary<long, int>();
		Surface backBuffer;

		public static bool IsUsingEventHandlers = true;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, PresentParameters[] presentationParameters)
		{
			DeviceCaps = Manager.GetDeviceCaps(adapter, deviceType);
			Reset(presentationParameters);
		}

		public PresentParameters PresentationParameters { get; private set; }
		public Caps DeviceCaps { get; private set; }
		public Surface DepthStencilSurface { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public IndexBuffer Indices { get; set; }
		public VertexFormats VertexFormat { get; set; }
		public PixelShader PixelShader { get; set; }
		public VertexShader VertexShader { get; set; }
		public Viewport Viewport { get; set; }
		/// <summary>
		/// A fixed 256 MB in this stub, whatever the textures hold, while the real device reports
		/// an estimate from the driver.
		/// </summary>
		public int AvailableTextureMemory { get { return 256 * 1024 * 1024; } }

		/// <summary>The flags of the last Clear call.</summary>
		public ClearFlags LastClearFlags { get; private set; }

		/// <summary>The values of the last SetPixelShaderConstant call with floats.</summary>
		public float[] LastPixelShaderConstants { get; private set; }

		/// <summary>The primitive count of the last DrawIndexedPrimitives call.</summary>
		public int LastIndexedPrimitiveCount { get; private set; }

		public void Reset(PresentParameters[] presentationParameters)
		{
			PresentParameters p = presentationParameters[0];
			PresentationParameters = p;
			backBuffer = new Surface(p.BackBufferWidth, p.BackBufferHeight, p.BackBufferFormat, Usage.RenderTarget);
			DepthStencilSurface = p.EnableAutoDepthStencil ? CreateDepthStencilSurface(p.BackBufferWidth, p.BackBufferHeight, p.AutoDepthStencilFormat, p.MultiSample, 0, true) : null;
		}

		/// <summary>
		/// The swap chain, index and type are ignored: every call gives the one surface made by the
		/// last Reset.
		/// </summary>
		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
		{
			return this.backBuffer;
		}

		public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard)
		{
			return new Surface(width, height, (Format)format, Usage.DepthStencil);
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget) { }

		public IntPtr GetObjectByValue(int uniqueKey)
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// Always true, so a lost device is never reported, unlike the real device.
		/// </summary>
		public bool CheckCooperativeLevel()
		{
			return true;
		}

		public bool CheckCooperativeLevel(out int result)
		{
			result = 0;
			return true;
		}

		public void BeginScene() { }
		public void EndScene() { }
		public void Present() { }
		public void Present(Control overrideWindow) { }
		public void EvictManagedResources() { }

		public void Clear(ClearFlags flags, int color, float zdepth, int stencil)
		{
			LastClearFlags = flags;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }
		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			LastIndexedPrimitiveCount = primCount;
		}

		/// <summary>
		/// Copies raw bytes up to the length of the shorter surface, with no check of format, size
		/// or pool, all of which the real call requires to match.
		/// </summary>
		public void UpdateSurface(Surface sourceSurface, Surface destinationSurface)
		{
			Buffer.BlockCopy(sourceSurface.data, 0, destinationSurface.data, 0, Math.Min(sourceSurface.data.Length, destinationSurface.data.Length));
		}

		public void SetRenderState(RenderStates state, int value)
		{
			renderStates[state] = value;
		}

		/// <summary>
		/// A state never set reads as 0 here, while the real device returns that state's default
		/// value.
		/// </summary>
		public int GetRenderStateInt32(RenderStates state)
		{
			int value;
			renderStates.TryGetValue(state, out value);
			return value;
		}

		public void SetSamplerState(int sampler, SamplerStageStates state, int value)
		{
			samplerStates[((long)sampler << 32) | (long)state] = value;
		}

		public int GetSamplerStageStateInt32(int sampler, SamplerStageStates state)
		{
			int value;
			samplerStates.TryGetValue(((long)sampler << 32) | (long)state, out value);
			return value;
		}

		public void SetTexture(int stage, BaseTexture texture) { }
		public void SetTextureStageState(int stage, TextureStageStates state, int value) { }
		public void SetTransform(TransformType state, Matrix matrix) { }
		public void SetPixelShaderConstant(int startRegister, float[] constantData)
		{
			LastPixelShaderConstants = constantData;
		}
		public void SetPixelShaderConstant(int startRegister, int[] constantData) { }
		public void SetPixelShaderConstant(int startRegister, bool[] constantData) { }
		public void SetVertexShaderConstant(int startRegister, float[] constantData) { }
		public void SetVertexShaderConstant(int startRegister, int[] constantData) { }
		public void SetVertexShaderConstant(int startRegister, bool[] constantData) { }

		public void Dispose() { }
	}
}
