/*
 * Declares the Direct3D device state a manager sets and reads: pixel and vertex shaders with their
 * boolean, integer and float constants, render states, per-stage sampler and texture-stage states,
 * textures, transforms and the vertex format. Getters exist for shaders, render states, sampler
 * states and textures, but not for texture-stage states, transforms or the vertex format.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Purple.Graphics.DirectX {
	internal interface IDXStateManager: IRecoverAble {

		void SetPixelShader(PixelShader pixelShader);

		PixelShader GetPixelShader();

		/// <summary>
		/// Each shader-constant setter takes a start register, a data stream and a register count;
		/// the boolean, Int32 and Single variants differ only in constant type.
		/// </summary>
		void SetPixelShaderConstantBoolean(int registerIndex, GraphicsStream constantData, int registerCount);

		void SetPixelShaderConstantInt32(int registerIndex, GraphicsStream constantData, int registerCount);

		void SetPixelShaderConstantSingle(int registerIndex, GraphicsStream constantData, int registerCount);

		void SetRenderState(RenderStates renderState, int stateValue);

		int GetRenderState(RenderStates renderState);

		void SetSamplerState(int samplerStage, SamplerStageStates state, int value);

		int GetSamplerState(int samplerStage, SamplerStageStates samplerStageState);

		void SetTexture(int textureStage, BaseTexture texture);

		BaseTexture GetTexture(int textureStage);

		void SetTextureStageState(int textureStage, TextureStageStates state, int value);

		void SetTransform(TransformType transformType, ref Matrix transform);

		void SetVertexFormat(VertexFormats vertexFormat);

		void SetVertexShader(VertexShader vertexShader);

		VertexShader GetVertexShader();

		void SetVertexShaderConstantBoolean(int registerIndex, GraphicsStream constantData, int registerCount);

		void SetVertexShaderConstantInt32(int registerIndex, GraphicsStream constantData, int registerCount);

		void SetVertexShaderConstantSingle(int registerIndex, GraphicsStream constantData, int registerCount);
	}
}
