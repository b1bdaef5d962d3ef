using System;

using DX = Microsoft.DirectX;
using Direct3D = Microsoft.DirectX.Direct3D;

namespace Purple.Graphics.DirectX
{
	/// <summary>
	/// Handles the state of the graphics device.
	/// </summary>
	public interface IStateManager : Core.IStateManager, IRecoverAble
	{
		/// <summary>
		/// Sets the current pixel shader.
		/// </summary>
		/// <param name="pixelShader">The pixel shader to set.</param>
		void SetPixelShader(Direct3D.PixelShader pixelShader);

		/// <summary>
		/// Gets the active pixel shader.
		/// </summary>
		/// <returns>The currently active pixel shader.</returns>
		Direct3D.PixelShader GetPixelShader();

		/// <summary>
		/// Sets pixel-shader constants as an array of Boolean values.
		/// </summary>
		/// <param name="registerIndex">Fist Boolean of shader constant array to replace. One Boolean register = one Boolean value or 1 x 2</param>
		/// <param name="constantData">An array of Boolean values to place into the shader constant array.</param>
		/// <param name="registerCount">The number of Boolean registers to replace.</param>
		void SetPixelShaderConstantBoolean(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// Sets pixel-shader constants as an array of signed integer values.
		/// </summary>
		/// <param name="registerIndex">
		/// First 4D signed integer vector element in shader constant array to replace.
		/// One 4D signed integer register = four integers that form a 4D signed integer vector or 4 x 4.
		/// </param>
		/// <param name="constantData">An array of signed integers to place into the shader constant array.</param>
		/// <param name="registerCount">Number of 4D integer vector registers to replace.</param>
		void SetPixelShaderConstantInt32(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// Sets a floating-point single-precision value to one of the pixel-shader constant registers.
		/// </summary>
		/// <param name="registerIndex">
		/// First 4D floating pointer vector element in shader constant array to replace. 
		/// One 4D floating-point register = four floating-point values that form a 4D floating-point vector or 4 x 4 bytes.
		/// </param>
		/// <param name="constantData">An array of single-precision floating-point numbers to place into the shader constant array.</param>
		/// <param name="registerCount">Number of 4D floating-point vector registers to replace.</param>
		void SetPixelShaderConstantSingle(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// Sets a render state value for the device.
		/// </summary>
		/// <param name="renderState">Member of the Direct3D.RenderStates enumeration specifying the render state variable to set.</param>
		/// <param name="stateValue">New value to set for the specified render state normally depending on the renderState parameter.</param>
		void SetRenderState(Direct3D.RenderStates renderState, int stateValue);

		/// <summary>
		/// Gets a render state for the device.
		/// </summary>
		/// <param name="renderState">Member of the Direct3D.RenderStates enumeration specifying the render state variable to query.</param>
		/// <returns>The value of the queried render state.</returns>
		int GetRenderState(Direct3D.RenderStates renderState);
		/// <summary>
		/// Sets the state for a sampler.
		/// </summary>
		/// <param name="samplerStage">Stage number to which you are assigning state. 
		/// The number of passes available is defined by Max.Texture.BlendState largest value is 7.4</param>
		/// <param name="state">The device state variable whose value is being set.</param>
		/// <param name="value">The new value to set for the state.</param>
		void SetSamplerState(int samplerStage, Direct3D.SamplerStageStates state, int value);

		/// <summary>
		/// Gets the state for a sampler.
		/// </summary>
		/// <param name="samplerStage">Stage number for which to retrieve state. 
		/// The number of passes available is defined by Max.Texture.BlendState largest value is 7.4</param>
		/// <param name="samplerStageState">The device state variable whose value is being queried.</param>
		/// <returns>The value of the queried state.</returns>
		int GetSamplerState(int samplerStage, Direct3D.SamplerStageStates samplerStageState);

		/// <summary>
		/// Sets a single texture to a texture stage.
		/// </summary>
		/// <param name="textureStage">Texture stage into which you are assigning a texture.</param>
		/// <param name="texture">The new texture to assign to this stage.</param>
		void SetTexture(int textureStage, Direct3D.BaseTexture texture);

		/// <summary>
		/// Returns a texture assigned to a texture stage for a device.
		/// </summary>
		/// <param name="textureStage">Texture stage for which to retrieve state information.</param>
		/// <returns>The texture assigned to the given stage.</returns>
		Direct3D.BaseTexture GetTexture(int textureStage);

		/// <summary>
		/// Sets the state value for the currently assigned texture.
		/// </summary>
		/// <param name="textureStage">TextureStage to which is being assigned state, limited by Max.Texture.BlendState</param>
		/// <param name="state">State variable being assigned a new value.</param>
		/// <param name="value">The new value to assign to the state.</param>
		void SetTextureStageState(int textureStage, Direct3D.TextureStageStates state, int value);

		/// <summary>
		/// Sets a single device-transformation-state variable.
		/// </summary>
		/// <param name="transformType">Device-state variable that is being transformed.</param>
		/// <param name="transform">Transformation matrix with which to replace the current state.</param>
		void SetTransform(Direct3D.TransformType transformType, ref DX.Matrix transform);

		/// <summary>
		/// Sets the current vertex stream declaration.
		/// </summary>
		/// <param name="vertexFormat">The new vertex stream declaration.</param>
		void SetVertexFormat(Direct3D.VertexFormats vertexFormat);

		/// <summary>
		/// Sets the current vertex shader.
		/// </summary>
		/// <param name="vertexShader">The new current vertex shader.</param>
		void SetVertexShader(Direct3D.VertexShader vertexShader);

		/// <summary>
		/// Gets the current vertex shader object.
		/// </summary>
		/// <returns>Returns a vertex-shader object.</returns>
		Direct3D.VertexShader GetVertexShader();

		/// <summary>
		/// Sets vertex-shader constants as an array of Boolean values.
		/// </summary>
		/// <param name="registerIndex">Fist Boolean of shader constant array to replace. One Boolean register = one Boolean value or 1 x 2</param>
		/// <param name="constantData">An array of Boolean values to place into the shader constant array.</param>
		/// <param name="registerCount">The number of Boolean registers to replace.</param>
		void SetVertexShaderConstantBoolean(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// Sets vertex-shader constants as an array of signed integer values.
		/// </summary>
		/// <param name="registerIndex">
		/// First 4D signed integer vector element in shader constant array to replace.
		/// One 4D signed integer register = four integers that form a 4D signed integer vector or 4 x 4.
		/// </param>
		/// <param name="constantData">An array of signed integers to place into the shader constant array.</param>
		/// <param name="registerCount">Number of 4D integer vector registers to replace.</param>
		void SetVertexShaderConstantInt32(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// Sets a floating-point single-precision value to one of the vertex-shader constant registers.
		/// </summary>
		/// <param name="registerIndex">
		/// First 4D floating pointer vector element in shader constant array to replace. 
		/// One 4D floating-point register = four floating-point values that form a 4D floating-point vector or 4 x 4 bytes.
		/// </param>
		/// <param name="constantData">An array of single-precision floating-point numbers to place into the shader constant array.</param>
		/// <param name="registerCount">Number of 4D floating-point vector registers to replace.</param>
		void SetVertexShaderConstantSingle(int registerIndex, DX.GraphicsStream constantData, int registerCount);

		/// <summary>
		/// While set, state changes are collected here and reach the device with FlushChanges.
		/// </summary>
		StateChanges Changes { get; set; }

		/// <summary>
		/// Sends the collected state changes to the device.
		/// </summary>
		void FlushChanges();

		/// <summary>
		/// While set, the value each changed state had before is kept here.
		/// </summary>
		StateRollback Rollback { get; set; }

		/// <summary>
		/// Sets the states kept in Rollback back and ends the rollback.
		/// </summary>
		void FlushRollback();
	}
}
