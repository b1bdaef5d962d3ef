/*
 * Exposes the sampler settings of one texture stage as typed properties. Each property reads or
 * writes a single Direct3D sampler state through the shared state manager, and this class holds no
 * copy of the values. Enumerated settings pass through DirectXUtil.Convert in both directions,
 * booleans map to 1 and 0, and the level-of-detail bias float travels as its raw bit pattern in an
 * int. The stage index and state manager are fixed at construction, so every property call targets
 * the same stage.
 */
namespace Purple.Graphics.DirectX {
	public class DirectXSampler : Core.ISampler{
		/// <summary>
		/// Captured once in the constructor from Device.DXStateManager; every get and set goes
		/// through this instance.
		/// </summary>
		IStateManager stateManager;
		/// <summary>
		/// Zero-based sampler stage this object addresses; SamplerStates creates samplers for
		/// stages 0 to 7.
		/// </summary>
		int stage;
		public Core.TextureAddress AddressU {
			get {
				// The state comes back as a raw int, so it is cast to the Direct3D enum and then
				// converted to the Core enum; the setter runs the reverse path and stores the
				// Direct3D value as an int.
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureAddress)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressU));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressU, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.TextureAddress AddressV {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureAddress)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressV));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressV, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.TextureAddress AddressW {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureAddress)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressW));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.AddressW, (int)DirectXUtil.Convert(value));
			}
		}
		/// <summary>
		/// Passed through unconverted as the raw int the state manager stores.
		/// </summary>
		public int BorderColor{
			get {
				return stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.BorderColor);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.BorderColor, value);
			}
		}
		public int DMapOffset{
			get {
				return stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.DMapOffset);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.DMapOffset, value);
			}
		}
		public int ElementIndex{
			get {
				return stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.ElementIndex);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.ElementIndex, value);
			}
		}
		public Core.TextureFilter MagFilter {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureFilter)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MagFilter));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MagFilter, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.TextureFilter MinFilter {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureFilter)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MinFilter));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MinFilter, (int)DirectXUtil.Convert(value));
			}
		}
		public Core.TextureFilter MipFilter {
			get {
				return DirectXUtil.Convert((Microsoft.DirectX.Direct3D.TextureFilter)stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MipFilter));
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MipFilter, (int)DirectXUtil.Convert(value));
			}
		}
		public int MaxAnisotropy{
			get {
				return stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MaxAnisotropy);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MaxAnisotropy, value);
			}
		}
		public int MaxMipLevel{
			get {
				return stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MaxMipLevel);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MaxMipLevel, value);
			}
		}
		public float MipMapLevelOfDetailBias{
			get {
				// The state manager holds only ints, so the bias is kept as the float's bit
				// pattern rather than as a rounded number.
				int iBias = stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MipMapLodBias);
				// Reinterprets the stored bytes, so 1065353216 reads back as 1.0f, whereas a plain
				// cast would yield 1065353216.0f.
				return System.BitConverter.ToSingle(System.BitConverter.GetBytes(iBias), 0);
			}
			set {
				// Copies the float's bits into an int, so -0.5f is stored as -1090519040 and the
				// getter restores exactly -0.5f.
				int iBias = System.BitConverter.ToInt32(System.BitConverter.GetBytes(value), 0);
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.MipMapLodBias, iBias);
			}
		}
		public bool SrgbTexture{
			get {
				// Any non-zero stored value counts as enabled; the setter writes only 1 or 0.
				return (stateManager.GetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.SrgbTexture) != 0);
			}
			set {
				stateManager.SetSamplerState(stage, Microsoft.DirectX.Direct3D.SamplerStageStates.SrgbTexture, (value == true) ? 1 : 0);
			}
		}
		internal DirectXSampler(int stage) {
			// Takes whichever state manager the device exposes at this moment and keeps it for the
			// sampler's lifetime.
			stateManager = Device.DXStateManager;
			this.stage = stage;
			Init();
		}
		void Init() {
		}
		internal void Recover() {
		}
	}
}
