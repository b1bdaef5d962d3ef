/*
 * Exposes the device's fixed-function render states as typed properties: blending, culling, depth,
 * stencil, fill mode, color writes, depth bias and dithering. Nothing is cached here, so every get
 * queries the shared Direct3D state manager and every set writes to it at once. Enumerated states
 * go through DirectXUtil.Convert in each direction, and booleans become 1 or 0. The float depth
 * bias is carried as its raw bit pattern in an int.
 */
namespace Purple.Graphics.DirectX {
	public class RenderStates : Core.IRenderStates {
		/// <summary>
		/// Taken from Device.DXStateManager when the object is built, and used unchanged
		/// afterwards.
		/// </summary>
		IStateManager stateManager;
		internal RenderStates() {
			stateManager = Device.DXStateManager;
		}
		/// <summary>
		/// Direct3D applies the source and destination factors only while AlphaEnable is on,
		/// combining them as source times SourceBlend plus destination times DestinationBlend.
		/// </summary>
		public Core.Blend SourceBlend {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Blend)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.SourceBlend));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.SourceBlend, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.Blend DestinationBlend {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Blend)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DestinationBlend));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DestinationBlend, (int)DirectXUtil.Convert(value));
			}
		}
		public bool Clipping {
			get {
				// Any non-zero value reads as true; the boolean setters in this class write only 1
				// or 0.
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.Clipping) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.Clipping, (value == true) ? 1 : 0);
			}
		}
		public CullMode CullMode {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Cull)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CullMode));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CullMode, (int)DirectXUtil.Convert(value));
			}
		}
		public bool ZBuffer {
			get {
				// Backed by ZEnable. Writing true stores 1, while a stored Direct3D w-buffer value
				// of 2 would also read back as true.
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZEnable) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZEnable, (value == true) ? 1 : 0);
			}
		}
		public Core.Compare ZBufferFunction {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Compare)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZBufferFunction));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZBufferFunction, (int)DirectXUtil.Convert(value));
			}
		}
		public bool StencilTest {
			get {
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilEnable) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilEnable, (value == true) ? 1 : 0);
			}
		}
		/// <summary>
		/// Stencil operations for clockwise faces, or for all faces when two-sided mode is off.
		/// StencilFail applies when the stencil test fails, StencilZBufferFail when it passes but
		/// the depth test fails, and StencilPass when both pass.
		/// </summary>
		public Core.StencilOperation StencilFail {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilFail));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilFail, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.StencilOperation StencilPass {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilPass));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilPass, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.StencilOperation StencilZBufferFail {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilZBufferFail));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilZBufferFail, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.Compare StencilFunction {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Compare)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilFunction));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilFunction, (int)DirectXUtil.Convert(value));
			}
		}
		/// <summary>
		/// Masks and the reference pass through as raw ints. Direct3D ANDs StencilMask with both
		/// the reference and the stored stencil value before comparing, and StencilWriteMask limits
		/// which bits an operation writes.
		/// </summary>
		public int StencilMask {
			get {
				return stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilMask);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilMask, value);
			}
		}
		public int StencilWriteMask {
			get {
				return stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilWriteMask);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilWriteMask, value);
			}
		}
		public Core.ShadeMode ShadeMode {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.ShadeMode)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ShadeMode));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ShadeMode, (int)DirectXUtil.Convert(value));
			}
		}
		public bool ZBufferWriteEnable {
			get {
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZBufferWriteEnable) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ZBufferWriteEnable, (value == true) ? 1 : 0);
			}
		}
		public int StencilReference {
			get {
				return stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilReference);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.StencilReference, value);
			}
		}
		/// <summary>
		/// When true, Direct3D uses the CounterClockwise stencil states below for counter-clockwise
		/// triangles and the plain stencil states for clockwise ones; when false, the
		/// CounterClockwise states are ignored.
		/// </summary>
		public bool TwoSidedStencilMode {
			get {
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.TwoSidedStencilMode) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.TwoSidedStencilMode, (value == true) ? 1 : 0);
			}
		}
		public Core.Compare CounterClockwiseStencilFunction {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.Compare)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilFunction));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilFunction, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.StencilOperation CounterClockwiseStencilZBufferFail {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilZBufferFail));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilZBufferFail, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.StencilOperation CounterClockwiseStencilFail {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilFail));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilFail, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.StencilOperation CounterClockwiseStencilPass {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.StencilOperation)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilPass));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.CounterClockwiseStencilPass, (int)DirectXUtil.Convert(value));
			}
		}
		public bool AlphaEnable {
			get {
				return (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.AlphaBlendEnable) != 0);
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.AlphaBlendEnable, (value == true) ? 1 : 0);
			}
		}
		/// <summary>
		/// Direct3D fill modes are 1 point, 2 wireframe and 3 solid, so only mode 2 reads as true
		/// and point fill also reads as false.
		/// </summary>
		public bool Wireframe {
			get {
				int mode = stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.FillMode);
				return (mode == 2);			
			}
			set {
				// Clearing the flag selects solid fill (3), not point fill.
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.FillMode, (value == true) ? 2 : 3);
			}
		}
		/// <summary>
		/// The Direct3D value is a set of channel flags, cast to its ColorWriteEnable enum before
		/// being converted to Core.ColorChannels.
		/// </summary>
		public Core.ColorChannels ColorWriteEnable {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.ColorWriteEnable)stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ColorWriteEnable));
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.ColorWriteEnable, (int)DirectXUtil.Convert(value));
			}
		}
		/// <summary>
		/// Direct3D keeps this float state in an int slot, so the value is moved as its bit pattern
		/// rather than converted numerically.
		/// </summary>
		public float DepthBias {
			get {
				int iDepthBias = stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DepthBias);
				// Reinterprets the stored bits, so 1056964608 reads back as 0.5f.
				return System.BitConverter.ToSingle(System.BitConverter.GetBytes(iDepthBias), 0);
			}
			set {
				// For example, 0.5f becomes 1056964608, which the getter turns back into exactly
				// 0.5f.
				int iDepthBias = System.BitConverter.ToInt32(System.BitConverter.GetBytes(value), 0);
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DepthBias, iDepthBias);
			}
		}
		public bool Dither {
			get {
				// Backed by DitherEnable; like the other boolean states, any non-zero value counts
				// as enabled.
				return  (stateManager.GetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DitherEnable) != 0); 
			}
			set {
				stateManager.SetRenderState(Microsoft.DirectX.Direct3D.RenderStates.DitherEnable, (value == true) ? 1 : 0);
			}
		}
	}
}
