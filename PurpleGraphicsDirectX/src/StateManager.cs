/*
 * Caches Direct3D render, sampler and texture-stage states under packed long keys and sends a
 * value to the device only when it differs from the cached one. While Changes is set, Set queues
 * values there and FlushChanges applies them later. While Rollback is set, Set first records each
 * key's earlier value so that FlushRollback can replay it. Textures, transforms, shaders and the
 * vertex format skip both and go straight to the device. Recover sends everything cached again
 * after a reset.
 */
using System.Collections;
using DX = Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;

namespace Purple.Graphics.DirectX
{
	/// <summary>
	/// The device's state manager: keeps every render, sampler and texture-stage state, texture,
	/// shader and transform set, sends only changed values to the device, collects changes in
	/// Changes and old values in Rollback while those are set, and sends everything again on
	/// Recover.
	/// </summary>
	internal class StateManager : Direct3D.EffectStateManager, IStateManager
	{
		/// <summary>
		/// The kind sits in bits 48 and 49, above the stage (bits 32 to 47) and the state (low 32
		/// bits). For example, sampler stage 2 with MagFilter (5) packs to 1L &lt;&lt; 48 | 2L
		/// &lt;&lt; 32 | 5.
		/// </summary>
		const long RenderState = 0, SamplerState = 1L << 48, TextureStageState = 2L << 48;

		Hashtable states = new Hashtable();
		/// <summary>
		/// Indexed by texture stage, so SetTexture and GetTexture accept only stages 0 to 15; any
		/// other stage throws IndexOutOfRangeException.
		/// </summary>
		Direct3D.BaseTexture[] textures = new Direct3D.BaseTexture[16];
		Hashtable transforms = new Hashtable();
		Direct3D.PixelShader pixelShader;
		Direct3D.VertexShader vertexShader;
		Direct3D.VertexFormats vertexFormat;
		StateChanges changes;
		StateRollback rollback;

		public StateChanges Changes {
			get { return changes; }
			set { changes = value; }
		}

		public StateRollback Rollback {
			get { return rollback; }
			set { rollback = value; }
		}

		static long Key(long kind, int stage, int state)
		{
			// The uint cast stops a negative state from sign-extending over the stage and kind
			// bits.
			return kind | ((long)stage << 32) | (uint)state;
		}

		int Get(long key)
		{
			// A queued change wins over the applied value, so a read inside a change block sees
			// what will be sent. A key that was never set reads as 0.
			if (changes != null && changes.ContainsKey(key))
				return (int)changes[key];
			object value = states[key];
			if (value == null)
				return 0;
			return (int)value;
		}

		void Set(long key, int value)
		{
			// Only the first change to a key while Rollback is set records its old value, so a
			// replay restores the state from before the block, not an intermediate one.
			if (rollback != null && !rollback.ContainsKey(key))
				rollback[key] = Get(key);
			// With Changes set, the value is only queued and nothing reaches the device until
			// FlushChanges.
			if (changes != null)
				changes[key] = value;
			else
				Apply(key, value);
		}

		/// <summary>
		/// Sends a state to the device unless it already has this value.
		/// </summary>
		void Apply(long key, int value)
		{
			object old = states[key];
			// An unknown key is always sent, even with value 0, because old is null.
			if (old != null && (int)old == value)
				return;
			states[key] = value;
			Send(key, value);
		}

		static void Send(long key, int value)
		{
			int stage = (int)((key >> 32) & 0xFFFF);
			int state = (int)(key & 0xFFFFFFFF);
			// Masks the two kind bits; default covers TextureStageState and also kind 3.
			switch (key & (3L << 48)) {
				case RenderState:
					Device.DX.SetRenderState((Direct3D.RenderStates)state, value);
					break;
				case SamplerState:
					Device.DX.SetSamplerState(stage, (Direct3D.SamplerStageStates)state, value);
					break;
				default:
					Device.DX.SetTextureStageState(stage, (Direct3D.TextureStageStates)state, value);
					break;
			}
		}

		public void FlushChanges()
		{
			// Changes must be non-null here, because foreach over null throws.
			foreach (DictionaryEntry entry in changes)
				Apply((long)entry.Key, (int)entry.Value);
			changes.Clear();
		}

		public void FlushRollback()
		{
			// Rollback is detached before the replay, so Set adds no entries to the collection
			// being enumerated. Because the replay goes through Set, the restores are queued if
			// Changes is set and applied at once otherwise.
			StateRollback old = rollback;
			rollback = null;
			if (old == null)
				return;
			foreach (DictionaryEntry entry in old)
				Set((long)entry.Key, (int)entry.Value);
			old.Reset();
		}

		public void SetRenderState(Direct3D.RenderStates renderState, int stateValue)
		{
			Set(Key(RenderState, 0, (int)renderState), stateValue);
		}

		public int GetRenderState(Direct3D.RenderStates renderState)
		{
			return Get(Key(RenderState, 0, (int)renderState));
		}

		public void SetSamplerState(int samplerStage, Direct3D.SamplerStageStates state, int value)
		{
			Set(Key(SamplerState, samplerStage, (int)state), value);
		}

		public int GetSamplerState(int samplerStage, Direct3D.SamplerStageStates samplerStageState)
		{
			return Get(Key(SamplerState, samplerStage, (int)samplerStageState));
		}

		public void SetTextureStageState(int textureStage, Direct3D.TextureStageStates state, int value)
		{
			Set(Key(TextureStageState, textureStage, (int)state), value);
		}

		public void SetTexture(int textureStage, Direct3D.BaseTexture texture)
		{
			// These members send at once, with no equality check and no Changes or Rollback; the
			// kept copy serves only the Get methods and Recover.
			textures[textureStage] = texture;
			Device.DX.SetTexture(textureStage, texture);
		}

		public Direct3D.BaseTexture GetTexture(int textureStage)
		{
			return textures[textureStage];
		}

		public void SetTransform(Direct3D.TransformType transformType, ref DX.Matrix transform)
		{
			transforms[transformType] = transform;
			Device.DX.SetTransform(transformType, transform);
		}

		public void SetVertexFormat(Direct3D.VertexFormats vertexFormat)
		{
			this.vertexFormat = vertexFormat;
			Device.DX.VertexFormat = vertexFormat;
		}

		public void SetPixelShader(Direct3D.PixelShader pixelShader)
		{
			this.pixelShader = pixelShader;
			Device.DX.PixelShader = pixelShader;
		}

		public Direct3D.PixelShader GetPixelShader()
		{
			return pixelShader;
		}

		public void SetVertexShader(Direct3D.VertexShader vertexShader)
		{
			this.vertexShader = vertexShader;
			Device.DX.VertexShader = vertexShader;
		}

		public Direct3D.VertexShader GetVertexShader()
		{
			return vertexShader;
		}

		// The constant streams hold registerCount elements (not registers).
		public void SetPixelShaderConstantBoolean(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetPixelShaderConstant(registerIndex, Bools(constantData, registerCount));
		}

		public void SetPixelShaderConstantInt32(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetPixelShaderConstant(registerIndex, (int[])constantData.Read(typeof(int), registerCount));
		}

		public void SetPixelShaderConstantSingle(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetPixelShaderConstant(registerIndex, (float[])constantData.Read(typeof(float), registerCount));
		}

		public void SetVertexShaderConstantBoolean(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetVertexShaderConstant(registerIndex, Bools(constantData, registerCount));
		}

		public void SetVertexShaderConstantInt32(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetVertexShaderConstant(registerIndex, (int[])constantData.Read(typeof(int), registerCount));
		}

		public void SetVertexShaderConstantSingle(int registerIndex, DX.GraphicsStream constantData, int registerCount)
		{
			Device.DX.SetVertexShaderConstant(registerIndex, (float[])constantData.Read(typeof(float), registerCount));
		}

		static bool[] Bools(DX.GraphicsStream constantData, int count)
		{
			// Boolean constants arrive as 32-bit ints, and any nonzero value becomes true: 0, 1
			// and 2 give false, true and true.
			int[] ints = (int[])constantData.Read(typeof(int), count);
			bool[] bools = new bool[ints.Length];
			for (int i = 0; i < ints.Length; i++)
				bools[i] = ints[i] != 0;
			return bools;
		}

		#region IRecoverAble
		public void Release()
		{
		}

		/// <summary>
		/// A reset device has lost its states: every kept value is sent again.
		/// </summary>
		public void Recover()
		{
			// Send is called directly because Apply would skip every value as equal to the cache.
			// Queued Changes are not sent here.
			foreach (DictionaryEntry state in states)
				Send((long)state.Key, (int)state.Value);
			// Empty texture slots are skipped, but the shaders and the vertex format are sent even
			// when they are null or None.
			for (int i = 0; i < textures.Length; i++)
				if (textures[i] != null)
					Device.DX.SetTexture(i, textures[i]);
			foreach (DictionaryEntry transform in transforms)
				Device.DX.SetTransform((Direct3D.TransformType)transform.Key, (DX.Matrix)transform.Value);
			Device.DX.VertexFormat = vertexFormat;
			Device.DX.PixelShader = pixelShader;
			Device.DX.VertexShader = vertexShader;
		}

		public void Recreate()
		{
			Recover();
		}
		#endregion
	}
}
