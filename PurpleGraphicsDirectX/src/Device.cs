/*
 * Wraps a Managed Direct3D device behind IDevice: it builds or resets the device from
 * GraphicsSettings, binds buffers, shaders, textures and surfaces, clears, draws triangle lists
 * and presents. Switch either resets the current device, when the requested type matches and
 * forceRecreate is false, or releases resources, disposes the device and creates a new one with
 * flags chosen from the adapter caps. It then publishes the device through the static fields,
 * fills Capabilities and recreates every registered resource. Resources register through
 * AddRecoverable and are held weakly; each Release, Recreate or Recover pass drops entries whose
 * targets have been collected. After any reset or recreate, RecoverDevice replays the cached index
 * buffer, vertex streams and declaration.
 */
using System;
using System.Drawing;
using System.Collections;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.Direct3DX;

using Purple;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;

using System.Windows.Forms;

namespace Purple.Graphics.DirectX {
	[CLSCompliant(false)]
	public partial class Device : IDevice, IDisposable {
		#region DXMembers
		/// <summary>
		/// Reused Direct3D viewport that SetViewport fills field by field before assigning it to
		/// the device.
		/// </summary>
		Microsoft.DirectX.Direct3D.Viewport vp;
		/// <summary>
		/// Surface bound to render target slot 0; Switch sets it through the property, Reset sets
		/// the field directly.
		/// </summary>
		ISurface renderTarget;
		AdapterInformation ai;
		int adapterIndex;
		bool fullScreen;
		Control dxDeviceControl;
		GraphicsSettings settings;
		Microsoft.DirectX.Direct3D.DeviceType deviceType;
		/// <summary>
		/// Last buffer bound to each stream, indexed by stream number, so a stream argument must
		/// lie within its length; RecoverDevice replays every entry.
		/// </summary>
		IPhysicalGraphicsBuffer[] currentVertexBuffer;
		/// <summary>
		/// Weak references to IRecoverAble objects, so registering an object does not keep it
		/// alive; each pass rebuilds this list from the live entries only.
		/// </summary>
		ArrayList recoverables;
		/// <summary>
		/// When true, Switch always disposes and recreates the device instead of calling Reset.
		/// </summary>
		bool forceRecreate = false;
		/// <summary>
		/// Set by CreatePresentParameters to whether the chosen auto depth format has any stencil
		/// bits; Clear relies on it.
		/// </summary>
		bool stencilFormat = false;
		/// <summary>
		/// The static fields point at the device, wrapper and state manager set up by the latest
		/// Switch, so other classes can reach them without a reference to this instance.
		/// </summary>
		internal static Microsoft.DirectX.Direct3D.Device DX;
		internal static Device Self;
		internal static StateManager DXStateManager;

		internal static EffectCompiler DXEffectCompiler;

		/// <summary>
		/// Counts weak entries, including any whose targets were collected since the last pass
		/// pruned the list.
		/// </summary>
		public int RecoverableCount {
			get {
				return recoverables.Count;
			}
		}
		#endregion
		StateManager stateManager;

		IVertexShaderConstants vertexShaderConstants;
		IPixelShaderConstants pixelShaderConstants;

		ISurface backBuffer;
		ISurface depthStencilBuffer;

		public IStateManager StateManager {
			get {
				return stateManager;
			}
		}
		Core.IStateManager IDevice.StateManager {
			get {
				return stateManager;
			}
		}
		public IVertexShaderConstants VertexShaderConstants {
			get {
				return vertexShaderConstants;
			}
		}
		public IPixelShaderConstants PixelShaderConstants {
			get {
				return pixelShaderConstants;
			}
		}
		public ISurface BackBuffer {
			get {
				return backBuffer;
			}
		}
		/// <summary>
		/// The value must be this namespace's Surface, because of the cast; null unbinds the
		/// depth-stencil surface on the device.
		/// </summary>
		public ISurface DepthStencilBuffer {
			set {
				depthStencilBuffer = value;
				if (depthStencilBuffer != null) {
					dxDevice.DepthStencilSurface = ((Surface)depthStencilBuffer).InternalObject;
				} else {
					dxDevice.DepthStencilSurface = null;
				}
			}
			get {
				return depthStencilBuffer;
			}
		}
		#region Device Managed Interface
		Microsoft.DirectX.Direct3D.Device	dxDevice;
		DisplayModes						modes;
		Size								resolution;
		Capabilities						capabilities;
		bool								overrideProperties;

		IRenderStates						renderStates;
		ISamplerStates						samplerStates;

		IVertexDeclaration					currentVertexDeclaration;
		IPhysicalGraphicsBuffer				currentIndexBuffer;
		IEffectCompiler						effectCompiler;

		/// <summary>
		/// Binds slot 0 and updates Resolution to the surface size, so a null value throws on the
		/// cast or on the Description read.
		/// </summary>
		public ISurface RenderTarget {
			set {
				renderTarget = value;
				dxDevice.SetRenderTarget(0, ((Surface)renderTarget).InternalObject);
				resolution.Width = renderTarget.Description.Width;
				resolution.Height = renderTarget.Description.Height;
			}
			get {
				return renderTarget;
			}
		}
		public IntPtr InternalObject {
			get {
				uint t = 3535094703u;
			
				return dxDevice.GetObjectByValue((int)t);
			}
		}
		public Microsoft.DirectX.Direct3D.Device ManagedDevice {
			get {
				return dxDevice;
			}
		}
		/// <summary>
		/// Built lazily on first access from the adapter's supported modes and cached after that;
		/// modes whose format converts to Unknown are left out.
		/// </summary>
		public DisplayModes DisplayModes {
			get {
				if (modes == null) {
					modes = new DisplayModes();
					foreach (Microsoft.DirectX.Direct3D.DisplayMode mode in ai.SupportedDisplayModes) {
						Graphics.Format convert = DirectXUtil.Convert(mode.Format);
						if (convert != Graphics.Format.Unknown) {
							DisplayMode dm = new DisplayMode(mode.Width, mode.Height, convert, mode.RefreshRate);
							modes.Add(dm);
						}
					}
				}
				return modes;
			}
		}
		/// <summary>
		/// Builds a new DisplayMode from the adapter's current desktop mode on each call.
		/// </summary>
		public DisplayMode CurrentDisplayMode {
			get {
				return new DisplayMode(ai.CurrentDisplayMode.Width, ai.CurrentDisplayMode.Height, DirectXUtil.Convert(ai.CurrentDisplayMode.Format), ai.CurrentDisplayMode.RefreshRate);
			}
		}
		public Size Resolution {
			get {
				return resolution;
			}
		}
		public string Description {
			get {
				return ai.Information.Description;
			}
		}
		public string Name {
			get {
				return ai.Information.DeviceName;
			}
		}
		public Capabilities Capabilities {
			get {
				return capabilities;
			}
		}
		public bool OverrideProperties {
			get {
				return overrideProperties;
			}
			set {
				overrideProperties = value;
			}
		}
		public IRenderStates RenderStates {
			get {
				return renderStates;
			}
		}
		public ISamplerStates SamplerStates {
			get {
				return samplerStates;
			}
		}
		/// <summary>
		/// Goes through the state manager rather than the device; a null value unbinds the pixel
		/// shader.
		/// </summary>
		public IPixelShader PixelShader {
			set {
				Microsoft.DirectX.Direct3D.PixelShader shader = null;
				if (value != null) {
					shader = ((PixelShader)value).DxShader;
				}
				stateManager.SetPixelShader(shader);
			}
			get {
				throw new NotImplementedException("so far...!");
			}
		}
		/// <summary>
		/// Mirrors PixelShader for vertex shaders, with null unbinding.
		/// </summary>
		public IVertexShader VertexShader {
			set {
				Microsoft.DirectX.Direct3D.VertexShader shader = null;
				if (value != null) {
					shader = ((VertexShader)value).DxShader;
				}
				stateManager.SetVertexShader(shader);
			}
			get {
				throw new NotImplementedException("so far...!");
			}
		}
		/// <summary>
		/// Skips the device call when the declaration equals the cached one, unless
		/// OverrideProperties is set, which RecoverDevice uses to force a rebind.
		/// </summary>
		public IVertexDeclaration VertexDeclaration {
			set {
				if ((currentVertexDeclaration != value) || OverrideProperties) {
					if (value != null) {
						dxDevice.VertexDeclaration = ((VertexDeclaration)value).DxDeclaration;
					} else {
						dxDevice.VertexDeclaration = null;
					}
					currentVertexDeclaration = value;
				}
			}
			get {
				return currentVertexDeclaration;
			}
		}
		/// <summary>
		/// Same caching rule as VertexDeclaration; a non-null value must be this namespace's
		/// IndexBuffer.
		/// </summary>
		public IPhysicalGraphicsBuffer IndexBuffer {
			get {
				return currentIndexBuffer;
			}
			set {
				if (currentIndexBuffer != value || OverrideProperties) {
					if (value == null) {
						dxDevice.Indices = null;
					} else {
						dxDevice.Indices = ((IndexBuffer)value).GetDXBuffer();
					}
					currentIndexBuffer = value;
				}
			}
		}
		/// <summary>
		/// Created on first access and cached; Switch casts this instance to EffectCompiler for the
		/// static DXEffectCompiler.
		/// </summary>
		public IEffectCompiler EffectCompiler {
			get {
				if (effectCompiler == null) {
					effectCompiler = new EffectCompiler();
				}
				return effectCompiler;
			}
		}
		/// <summary>
		/// Only X, Y, Width and Height are copied, so the depth range keeps whatever values vp
		/// already holds.
		/// </summary>
		public void SetViewport(Viewport viewport) {
			vp.X = viewport.Left;
			vp.Y = viewport.Top;
			vp.Width = viewport.Width;
			vp.Height = viewport.Height;
			dxDevice.Viewport = vp;
		}
		/// <summary>
		/// The null check makes BeginScene and EndScene do nothing before the first Switch or after
		/// Dispose.
		/// </summary>
		public void BeginScene() {
			if (dxDevice != null) {
				dxDevice.BeginScene();
			}
		}
		public void EndScene() {
			if (dxDevice != null) {
				dxDevice.EndScene();
			}
		}
		/// <summary>
		/// Returns false without presenting when CheckCooperativeLevel fails, such as on a lost
		/// device, so the caller can try Reset; with a control set, it presents into that control's
		/// window.
		/// </summary>
		public bool Present() {
			if (!dxDevice.CheckCooperativeLevel()) {
				return false;
			}
			if (dxDeviceControl == null) {
				dxDevice.Present();
			} else {
				dxDevice.Present(dxDeviceControl);
			}
			return true;
		}
		/// <summary>
		/// The clear values are stored here and passed unchanged to every Clear call.
		/// </summary>
		int clearColor = 0;		
		public int ClearColor {
			get {
				return clearColor;
			}
			set {
				clearColor = value;
			}
		}
		float clearDepth;
		public float ClearDepth {
			get {
				return clearDepth;
			}
			set {
				clearDepth = value;
			}
		}
		int clearStencil;
		public int ClearStencil {
			get {
				return clearStencil;
			}
			set {
				clearStencil = value;
			}
		}
		/// <summary>
		/// When the depth format has no stencil bits, as with the D16 fallback, the stencil flag is
		/// removed, because Direct3D rejects a stencil clear on such a surface.
		/// </summary>
		public void Clear(ClearFlags clearFlags) {
			if (!stencilFormat) {
				clearFlags = clearFlags & ~ClearFlags.Stencil;
			}
			dxDevice.Clear( DirectXUtil.Convert(clearFlags), clearColor, clearDepth, clearStencil);
		}
		#endregion

		#region Object Creation
		/// <summary>
		/// Each factory returns a new object on every call; nothing is cached here.
		/// </summary>
		public IPhysicalGraphicsBuffer CreateVertexBuffer(Type vertexFormat, int numVertices) {
			return new VertexBuffer(vertexFormat, numVertices);
		}
		
		public IPhysicalGraphicsBuffer CreateIndexBuffer(Type format, int size) {
			return new IndexBuffer(format, size);
		}

		public ITextureLoader CreateTextureLoader() {
			return new TextureLoader();
		}

		public IShaderCompiler CreateShaderCompiler() {
			return new ShaderCompiler();
		}
		public IShaderCompiler CreateHLSLShaderCompiler() {
			return new HLSLCompiler();
		}

		public IVertexDeclaration CreateVertexDeclaration(VertexElement[] elements) {
			return new VertexDeclaration(elements);
		}
		#endregion

		#region Device 
		/// <summary>
		/// The comparison checks only the buffer, so a call with the same buffer and a different
		/// offset makes no device call unless OverrideProperties is set; null unbinds the stream.
		/// </summary>
		public void SetVertexBuffer(int stream, IPhysicalGraphicsBuffer buffer, int offset) {
			if (currentVertexBuffer[stream] != buffer || OverrideProperties) {
				Microsoft.DirectX.Direct3D.VertexBuffer vBuffer;
				if (buffer == null) {
					vBuffer = null;
				} else {
					vBuffer = ((VertexBuffer)buffer).GetDXBuffer();
				}
				dxDevice.SetStreamSource(stream, vBuffer, offset);
				currentVertexBuffer[stream] = buffer;
			}
		}

		/// <summary>
		/// A non-null texture must implement IDirectXTexture; binding goes through the state
		/// manager, and null clears the stage.
		/// </summary>
		public void SetTexture(int stage, ITexture tex) {
			BaseTexture t = null;
			if (tex != null) {
				IDirectXTexture dx = (IDirectXTexture)tex;
				t = dx.DXTexture;
			}
			stateManager.SetTexture(stage, t);
		}
		#endregion
		#region Draw
		/// <summary>
		/// A zero count returns without flushing; otherwise pending state manager changes are
		/// flushed first. Primitives are always a triangle list, so startVertex 6 with
		/// primitiveCount 2 reads vertices 6 to 11.
		/// </summary>
		public void Draw(int startVertex, int primitiveCount) {
			if (primitiveCount != 0) {
				if (StateManager.Changes != null)
				StateManager.FlushChanges();
				dxDevice.DrawPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleList, startVertex, primitiveCount);
			}
		}
		/// <summary>
		/// Uses the same flush rule as Draw; each triangle reads three indices from startIndex on,
		/// and baseVertex is added to each index before the vertex is fetched.
		/// </summary>
		public void DrawIndexed(int baseVertex, int minVertex, int numVertices, int startIndex, int primitiveCount) {
			if (primitiveCount != 0) {
				if (StateManager.Changes != null)
				StateManager.FlushChanges();
				dxDevice.DrawIndexedPrimitives(Microsoft.DirectX.Direct3D.PrimitiveType.TriangleList, baseVertex, minVertex, numVertices, startIndex, primitiveCount);
			}
		}
		#endregion
		#region Constructor/Dispose/CreatePresentationParameters
		/// <summary>
		/// Registered resources are disposed first, while the device still exists, and then the
		/// surfaces and the device itself.
		/// </summary>
		public void Dispose() {
			DisposeObjects();
			CleanUp(true);
		}
		/// <summary>
		/// Full screen uses the closest listed mode, or the first listed mode if none matches.
		/// Windowed mode uses the desktop mode with the size from the settings. It also sets
		/// stencilFormat as a side effect.
		/// </summary>
		Microsoft.DirectX.Direct3D.PresentParameters CreatePresentParameters(GraphicsSettings settings) {
			Control control = settings.Control;

			Microsoft.DirectX.Direct3D.PresentParameters presentParams = new Microsoft.DirectX.Direct3D.PresentParameters();
			presentParams.Windowed = !settings.FullScreen;

			DisplayMode dm;
			if (settings.FullScreen) {
				dm = DisplayModes.Find(settings.Width, settings.Height, settings.BitsPerPixel, settings.RefreshRate);
				// This fallback needs at least one listed mode; with none, dm stays None and the
				// check below throws.
				if (dm == DisplayMode.None && DisplayModes.Count != 0) {
					dm = DisplayModes[0];
				}
				presentParams.FullScreenRefreshRateInHz = dm.RefreshRate;
				presentParams.BackBufferWidth = dm.Width;
				presentParams.BackBufferHeight = dm.Height;
				// Full screen passes the top-level control as the device window, while windowed
				// mode passes the control's own handle.
				presentParams.DeviceWindow = control.TopLevelControl;
			} else {
				dm = CurrentDisplayMode;
				presentParams.BackBufferWidth = settings.Width;
				presentParams.BackBufferHeight = settings.Height;
				presentParams.DeviceWindowHandle = control.Handle;
				presentParams.FullScreenRefreshRateInHz = 0;
			}
			if (dm == DisplayMode.None) {
				throw new NotSupportedException("DisplayMode == DisplayMode.None");
			}

			presentParams.BackBufferCount = 1;
			presentParams.PresentationInterval = DirectXUtil.Convert(settings.PresentInterval);
			presentParams.PresentFlag = PresentFlag.DiscardDepthStencil;

			Microsoft.DirectX.Direct3D.Format backBufferFormat = DirectXUtil.Convert(dm.Format);
			Microsoft.DirectX.Direct3D.Format displayFormat = DirectXUtil.Convert(dm.Format);
			int k;
			// If the adapter rejects this display and back buffer pair, the back buffer alone
			// falls back by bit depth; k receives the result code that is logged.
			if (!Microsoft.DirectX.Direct3D.Manager.CheckDeviceType(adapterIndex, deviceType, displayFormat, backBufferFormat, !settings.FullScreen, out k)) {
				Log.Warning("Device Check failed: " + backBufferFormat + k);
				// failed for this format
				// try other backbuffer format
				if (settings.BitsPerPixel == 32) {
					backBufferFormat = Microsoft.DirectX.Direct3D.Format.A8R8G8B8;

				} else {
					backBufferFormat = Microsoft.DirectX.Direct3D.Format.R5G6B5;
				}
			}
			presentParams.BackBufferFormat = backBufferFormat;
			presentParams.MultiSample = MultiSampleType.None;
			presentParams.SwapEffect = SwapEffect.Discard;
			presentParams.EnableAutoDepthStencil = true;

			// The requested depth format is used only if it passes both support and back-buffer
			// match checks; the D16 fallback is not checked.
			if (CheckDepthFormat(settings.DepthFormat, backBufferFormat)) {
				presentParams.AutoDepthStencilFormat = DirectXUtil.ConvertDepth(settings.DepthFormat);
			} else {
				presentParams.AutoDepthStencilFormat = Microsoft.DirectX.Direct3D.DepthFormat.D16;
			}
			stencilFormat = DirectXUtil.StencilBits(presentParams.AutoDepthStencilFormat) != 0;
			return presentParams;
		}
		#endregion
		#region CheckFormat
		/// <summary>
		/// Checks format support against the current desktop format, taken as the adapter format.
		/// </summary>
		public bool CheckFormat(Graphics.Format format, TextureUsage usage, ResourceType resourceType)
		{
			return Manager.CheckDeviceFormat(
				adapterIndex,
				deviceType,
				ai.CurrentDisplayMode.Format,
				DirectXUtil.Convert(usage),
				DirectXUtil.Convert(resourceType),
				DirectXUtil.Convert(format));
		}
		/// <summary>
		/// Runs in two stages: the format must first be supported as a depth-stencil surface, and
		/// only then is it matched against the given back buffer format.
		/// </summary>
		public bool CheckDepthFormat(Graphics.Format format, Microsoft.DirectX.Direct3D.Format backBufferFormat) {
			if (CheckFormat(format, TextureUsage.DepthStencil, ResourceType.Surface)) {
				return Manager.CheckDepthStencilMatch( 
					adapterIndex,
					deviceType,
					ai.CurrentDisplayMode.Format,
					backBufferFormat,
					DirectXUtil.ConvertDepth(format));
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Asks Direct3D to evict managed resources from video memory; the resources themselves are
		/// not disposed.
		/// </summary>
		public void DisposeManagedResources() {
			dxDevice.EvictManagedResources();
		}
		/// <summary>
		/// With disposeDevice false, as in Reset, the surfaces are disposed but the device is kept
		/// so it can be reset.
		/// </summary>
		void CleanUp(bool disposeDevice) {
			if (backBuffer != null) {
				backBuffer.Dispose();
			}
			if (depthStencilBuffer != null) {
				depthStencilBuffer.Dispose();
			}
			if (renderTarget != null) {
				renderTarget.Dispose();
			}

			if (dxDevice != null) {
				if (disposeDevice) {
					dxDevice.Dispose();

					dxDevice = null;
				}
			}
		}

		/// <summary>
		/// Runs in this order: release resources, drop surfaces, rebuild present parameters, reset,
		/// rebuild surfaces, then recover. Each failure path sleeps 200 ms and returns false, so
		/// the caller can simply call Reset again later.
		/// </summary>
		public bool Reset() {
			ReleaseObjects();
			CleanUp(false);

			Microsoft.DirectX.Direct3D.PresentParameters presentParams = CreatePresentParameters(settings);
			resolution.Width = presentParams.BackBufferWidth;
			resolution.Height = presentParams.BackBufferHeight;

			int sleepTime = 200;
			int d;
			// A lost device cannot be reset yet, so the code waits and reports failure instead of
			// calling Reset.
			dxDevice.CheckCooperativeLevel(out d);
			// D3DERR_DEVICELOST
			if (d == -2005530520) {
				System.Threading.Thread.Sleep(sleepTime);
				return false;
			}
			try {
				dxDevice.Reset(new Microsoft.DirectX.Direct3D.PresentParameters[]{presentParams});
			} catch (DeviceLostException) {
				Log.Warning("Reset: DeviceLostException");
				System.Threading.Thread.Sleep(sleepTime);
				return false;
			} catch (DriverInternalErrorException) {
				Log.Warning("Reset: DriverInternalErrorException");
				System.Threading.Thread.Sleep(sleepTime);
				return false;
			} catch (InvalidCallException) {
				System.Threading.Thread.Sleep(sleepTime);
				Log.Warning("Reset: InvalidCallException");
				return false;
			} catch (System.NullReferenceException) {
				System.Threading.Thread.Sleep(sleepTime);
				Log.Warning("Reset: NullReferenceException");
				return false;
			}
			
			// New wrappers are needed because the surfaces were disposed in CleanUp; renderTarget
			// is set on the field, so no SetRenderTarget call is made.
			backBuffer = new Surface(dxDevice.GetBackBuffer(0, 0, BackBufferType.Mono));
			depthStencilBuffer = new Surface(dxDevice.DepthStencilSurface);
			renderTarget = backBuffer;

			// Lets each live resource rebuild after the reset, then replays the cached device
			// bindings.
			RecoverObjects();	
			return true;
		}
		
		public bool Switch(GraphicsSettings settings) {
			Control control = settings.Control;
			dxDeviceControl = control;
			fullScreen = settings.FullScreen;
			this.settings = settings;
			if (dxDevice != null) {
				// The same device type with no forced recreate takes the cheaper Reset path and
				// returns its result.
				if (deviceType == Convert(settings.DeviceType) && !forceRecreate) {
					return Reset();
				}
			}
			ReleaseObjects();
			CleanUp(true);

			deviceType = Convert(settings.DeviceType);
			// Select creation flags
			CreateFlags createFlags;
			// Pure falls through to the Hardware and Mixed checks, which compare against the
			// requested mode. So Pure on a card without pure support ends with software
			// processing, and Hardware without hardware transform and lighting does too.
			try {
				Microsoft.DirectX.Direct3D.Caps caps = Manager.GetDeviceCaps(settings.DeviceIndex, deviceType);
				if (settings.VertexProcessing == VertexProcessing.Pure && caps.DeviceCaps.SupportsPureDevice) {
					createFlags = CreateFlags.PureDevice | CreateFlags.HardwareVertexProcessing;
				} else if (settings.VertexProcessing == VertexProcessing.Hardware && caps.DeviceCaps.SupportsHardwareTransformAndLight) {
					createFlags = CreateFlags.HardwareVertexProcessing;
				} else if (settings.VertexProcessing == VertexProcessing.Mixed) {
					createFlags = CreateFlags.MixedVertexProcessing;
				} else {
					createFlags = CreateFlags.SoftwareVertexProcessing;
				}
			} catch(System.Exception e) {
				Log.Warning("GetDeviceCaps exception! " + e.ToString());
				createFlags = CreateFlags.SoftwareVertexProcessing;
			}

			Microsoft.DirectX.Direct3D.PresentParameters presentParams = CreatePresentParameters(settings);
			resolution.Width = presentParams.BackBufferWidth;
			resolution.Height = presentParams.BackBufferHeight;

			// MultiThreaded and FpuPreserve are added to whatever flags were chosen.
			createFlags |= CreateFlags.MultiThreaded | CreateFlags.FpuPreserve;
			// Turns off Managed DirectX's automatic event handling, so resets and resource
			// lifetimes go only through this class's own recoverable passes.
			Microsoft.DirectX.Direct3D.Device.IsUsingEventHandlers = false;
			dxDevice =  new Microsoft.DirectX.Direct3D.Device(
				ai.Adapter,
				deviceType,
				presentParams.DeviceWindow,
				createFlags,
				new Microsoft.DirectX.Direct3D.PresentParameters[] {
				presentParams
				});

			Log.Spam("AvailableVidMem: " + dxDevice.AvailableTextureMemory);
			Log.Spam("Adapter: " + ai.Adapter);
			Log.Spam("DeviceType: " + deviceType);
			Log.Spam("CreateFlags: " + createFlags);
			Log.Spam("PresentParameters: " + presentParams);
			Log.Spam("Control: " + presentParams.DeviceWindowHandle);
			DX = dxDevice;
			Self = this;
			backBuffer = new Surface(dxDevice.GetBackBuffer(0, 0, BackBufferType.Mono));
			depthStencilBuffer = new Surface(dxDevice.DepthStencilSurface);
			// Set through the property so slot 0 is bound and Resolution matches the back buffer.
			RenderTarget = backBuffer;
			// The state objects are created only on the first Switch; later switches keep them,
			// and RecoverDevice replays the state manager onto the new device.
			if (stateManager == null) {
				stateManager = new StateManager();
				DXStateManager = stateManager;
				pixelShaderConstants = new PixelShaderConstants();
				vertexShaderConstants = new VertexShaderConstants();
				renderStates = new RenderStates();
				samplerStates = new SamplerStates();
				DXEffectCompiler = (EffectCompiler)EffectCompiler;
			}

			// Caps must be filled before RecreateObjects, which rebuilds every registered resource
			// on the new device.
			FillCaps();
			
			RecreateObjects();
			return true;
		}
		#region FillCaps
		/// <summary>
		/// Logs a warning for each missing feature or below-threshold limit and never throws, then
		/// copies selected caps into Capabilities. RequiresPowerOfTwo is set to true whatever the
		/// caps report.
		/// </summary>
		void FillCaps() {
			Microsoft.DirectX.Direct3D.Caps caps = dxDevice.DeviceCaps;

			Warning(caps.DriverCaps.SupportsDynamicTextures, "SupportsDynamicTextures");
			Warning(caps.DriverCaps.SupportsAlphaFullscreenFlipOrDiscard, "SupportsAlphaFullscreenFlipOrDiscard");
			Warning(caps.DriverCaps.SupportsCopyToVideoMemory, "SupportsCopyToVideoMemory");
			
			Warning(caps.MaxPrimitiveCount >= 256000, "MaxPrimitiveCount: " + caps.MaxPrimitiveCount);
			Warning(caps.MaxSimultaneousTextures >= 4, "MaxSimultaneousTextures: " + caps.MaxSimultaneousTextures);
			Warning(caps.MaxTextureBlendStages >= 4, "MaxTextureBlendStages: " + caps.MaxTextureBlendStages);
			Warning(caps.MaxTextureHeight >= 2048, "MaxTextureHeight: " + caps.MaxTextureHeight);
			Warning(caps.MaxTextureWidth >= 2048, "MaxTextureWidth: " + caps.MaxTextureWidth);
			Warning(caps.MaxVertexIndex >= 256000, "MaxVertexIndex: " + caps.MaxVertexIndex);

			Warning(caps.PrimitiveMiscCaps.SupportsBlendOperation, "SupportsBlendOperation");
			Warning(caps.PrimitiveMiscCaps.SupportsColorWrite, "SupportsColorWrite");
			Warning(caps.PrimitiveMiscCaps.SupportsCullClockwise, "SupportsCullClockwise");
			Warning(caps.PrimitiveMiscCaps.SupportsCullCounterClockwise, "SupportsCullCounterClockwise");
			Warning(caps.PrimitiveMiscCaps.SupportsCullNone, "SupportsCullNone");

			Warning(caps.RasterCaps.SupportsDepthBias, "SupportsDepthBias");
			Warning(caps.RasterCaps.SupportsScissorTest, "SupportsScissorTest");
			Warning(caps.RasterCaps.SupportsZBufferTest, "SupportsZBufferTest");

			Warning(caps.DeviceCaps.CanDrawSystemToNonLocal, "CanDrawSystemToNonLocal");			
			Warning(caps.DeviceCaps.SupportsPureDevice, "PureDevice");			
			Warning(caps.DeviceCaps.SupportsHardwareRasterization, "HardwareRasterization");			

			Warning(caps.TextureCaps.SupportsAlpha, "Alpha blending");			
			
			Warning(caps.TextureCaps.SupportsMipMap, "MipMapping");			
			Warning(!caps.TextureCaps.SupportsSquareOnly, "Non-square textures");			

			Warning(caps.TextureFilterCaps.SupportsMagnifyPoint, "MagnifyPoint!");
			Warning(caps.TextureFilterCaps.SupportsMagnifyLinear, "MagnifyLinear!");
			Warning(caps.TextureFilterCaps.SupportsMinifyPoint, "MinifyPoing!");
			Warning(caps.TextureFilterCaps.SupportsMinifyLinear, "MinifyLinear!");
			Warning(caps.TextureFilterCaps.SupportsMipMapPoint, "MipMapPoint!");
			Warning(caps.TextureFilterCaps.SupportsMipMapLinear, "MipMapLinear!");

			Warning(caps.AlphaCompareCaps.SupportsAlways, "AlphaAlways");
			Warning(caps.AlphaCompareCaps.SupportsEqual, "AlphaEqual");
			Warning(caps.AlphaCompareCaps.SupportsGreater, "AlphaGreater");
			Warning(caps.AlphaCompareCaps.SupportsGreaterEqual, "AlphaGreaterEqual");
			Warning(caps.AlphaCompareCaps.SupportsLess, "AlphaLess");
			Warning(caps.AlphaCompareCaps.SupportsLessEqual, "AlphaLessEqual");
			Warning(caps.AlphaCompareCaps.SupportsNever, "AlphaNever");
			Warning(caps.AlphaCompareCaps.SupportsNotEqual, "NotEqual");

			Warning(caps.ZCompareCaps.SupportsAlways, "ZAlways");
			Warning(caps.ZCompareCaps.SupportsEqual, "ZEqual");
			Warning(caps.ZCompareCaps.SupportsGreater, "ZGreater");
			Warning(caps.ZCompareCaps.SupportsGreaterEqual, "ZGreaterEquals");
			Warning(caps.ZCompareCaps.SupportsLess, "ZLess");
			Warning(caps.ZCompareCaps.SupportsLessEqual, "ZLessEqual");
			Warning(caps.ZCompareCaps.SupportsNever, "ZNever");
			Warning(caps.ZCompareCaps.SupportsNotEqual, "ZNotEqual");

			Warning(caps.TextureAddressCaps.SupportsClamp, "Texture.Clamp");
			Warning(caps.TextureAddressCaps.SupportsWrap, "Texture.Wrap");

			Warning(caps.StencilCaps.SupportsDecrement, "Stencil.Decrement");
			Warning(caps.StencilCaps.SupportsIncrement, "Stencil.Increment");
			Warning(caps.StencilCaps.SupportsKeep, "Stencil.Keep");
			Warning(caps.StencilCaps.SupportsReplace, "Stencil.Replace");

			Warning(caps.MaxStreams >= 16, "MaxStreams");
			Warning(caps.VertexShaderVersion >= new Version(1, 1), "VS_1_1");
			Warning(caps.PixelShaderVersion >= new Version(1, 1), "PS_1_1");
			Warning(caps.DriverCaps.CanAutoGenerateMipMap, "AutoGenerateMipMap");

			capabilities.VertexShaderVersion = caps.VertexShaderVersion;
			capabilities.PixelShaderVersion = caps.PixelShaderVersion;
			capabilities.SupportsTwoSidedStencil = caps.StencilCaps.SupportsTwoSided;
			capabilities.SupportsStreamOffset = caps.DeviceCaps.SupportsStreamOffset;
			capabilities.RequiresPowerOfTwo = true;
			capabilities.SupportsAutoGenerateMipMap = caps.DriverCaps.CanAutoGenerateMipMap;

			// Needed by shaders.
			capabilities.VertexConstants = caps.MaxVertexShaderConst;
			Warning(caps.MaxVertexShaderConst >= 192, "MaxVertexShaderConst: " + caps.MaxVertexShaderConst);
		}

		void Requires(bool condition, string text) {
			if (!condition) {
				throw new Exception("Your graphics card doesn't support: " + text);
			}
		}
		/// <summary>
		/// Logs only when the condition is false, so a supported feature produces no output.
		/// </summary>
		void Warning(bool condition, string text) {
			if (!condition) {
				Log.Warning("Your graphics card doesn't support: " + text);
			}
		}
		#endregion
		/// <summary>
		/// Any type other than Hal or RefRast maps to NullReference.
		/// </summary>
		Microsoft.DirectX.Direct3D.DeviceType Convert(Core.DeviceType type) {
			if (type == Graphics.Core.DeviceType.Hal) {
				return Microsoft.DirectX.Direct3D.DeviceType.Hardware;
			} else if(type == Graphics.Core.DeviceType.RefRast) {
				return Microsoft.DirectX.Direct3D.DeviceType.Reference;
			} else {
				return Microsoft.DirectX.Direct3D.DeviceType.NullReference;
			}
		}
		
		private void dxDevice_DeviceResizing(object sender, System.ComponentModel.CancelEventArgs e) {
			e.Cancel = true;
		}
		/// <summary>
		/// Calls Release on each live resource and keeps only the live entries. It then forces a
		/// collection and waits for finalizers, so unreachable objects are finalized before the
		/// device is reset or disposed.
		/// </summary>
		void ReleaseObjects() {
			ArrayList recovered = new ArrayList();
			foreach (WeakReference r in recoverables) {
				object o = r.Target;
				if (o != null) {
					((IRecoverAble)o).Release();
					recovered.Add(r);
				}
			}
			recoverables = recovered;
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}
		/// <summary>
		/// Used after a new device is created; each live resource rebuilds itself, and then the
		/// device bindings are replayed.
		/// </summary>
		void RecreateObjects() {
			Log.Spam("Recreate!");
			ArrayList recovered = new ArrayList();
			foreach (WeakReference r in recoverables) {
				object o = r.Target;
				if (o != null) {
					Log.Spam("Recreate: " + o.GetType());
					((IRecoverAble)o).Recreate();
					recovered.Add(r);
				}
			}	
			recoverables = recovered;
			RecoverDevice();
		}
		/// <summary>
		/// Disposes each live entry that implements IDisposable; the list is not pruned here.
		/// </summary>
		void DisposeObjects() {
			foreach (WeakReference r in recoverables) {
				object o = r.Target;
				if (o != null) {
					IDisposable disp = (o as IDisposable);
					if (disp != null) {
						disp.Dispose();
					}
				}
			}	
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}
		/// <summary>
		/// Used after a successful Reset; it differs from RecreateObjects only in calling Recover
		/// on each live resource.
		/// </summary>
		void RecoverObjects() {
			ArrayList recovered = new ArrayList();
			foreach (WeakReference r in recoverables) {
				object o = r.Target;
				if (o != null) {
					((IRecoverAble)o).Recover();
					recovered.Add(r);
				}
			}	
			recoverables = recovered;
			RecoverDevice();
		}
		/// <summary>
		/// Setting overrideProperties makes every setter below skip its equality check and reissue
		/// the call. Vertex streams are rebound with offset 0 whatever offset was used before, and
		/// null entries unbind their streams.
		/// </summary>
		public void RecoverDevice() {
			overrideProperties = true;
			
			if (stateManager != null) {
				stateManager.Recover();
			}

			if (currentIndexBuffer != null) {
				IndexBuffer = currentIndexBuffer;
			}
			for (int i = 0; i < currentVertexBuffer.Length; ++i) {
				SetVertexBuffer(i, currentVertexBuffer[i], 0);
			}
			if (currentVertexDeclaration != null) {
				VertexDeclaration = currentVertexDeclaration;
			}
			overrideProperties = false;
		}

		/// <summary>
		/// Only a weak reference is stored, so the caller must hold its own reference or the object
		/// is dropped at the next pass.
		/// </summary>
		public void AddRecoverable(IRecoverAble recoverable) {
			recoverables.Add(new WeakReference(recoverable));
		}
	}
}
