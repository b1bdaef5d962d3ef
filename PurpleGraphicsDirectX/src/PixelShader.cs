/*
 * Holds a compiled Direct3D pixel shader and its wrapped constants and applies both to the engine
 * device. Apply makes this the device's pixel shader and then calls UploadConstants.
 * UploadConstants refreshes each wrapper and sends its values to the register stored in the
 * wrapper, sending a struct's children in place of the parent.
 */
using System;
using DX_D3D = Microsoft.DirectX.Direct3D;
using Purple.Graphics.Core;
using Purple.Graphics.Effect;

namespace Purple.Graphics.DirectX
{
	public class PixelShader : IPixelShader
	{
		private DX_D3D.PixelShader dxShader;
		/// <summary>
		/// Holds the machine code for the current pixel shader.
		/// </summary>
		private int[] code;

		public void Save()
		{
			throw new NotSupportedException("No save for shaders!");
		}

		internal DX_D3D.PixelShader DxShader
		{
			get { return this.dxShader; }
		}

		internal PixelShader(Microsoft.DirectX.GraphicsStream stream)
		{
			this.dxShader = new DX_D3D.PixelShader(Device.DX, stream);
			// Both constructors read the function bytecode back from the native shader.
			this.code = this.dxShader.GetFunction();
		}

		public PixelShader(DX_D3D.PixelShader shader)
		{
			this.dxShader = shader;
			this.code = this.dxShader.GetFunction();
		}

		public IRenderState Clone()
		{
			// The clone shares the same native shader and starts with an empty constant list.
			return new PixelShader(this.dxShader);
		}

		#region IApply #########################################################
		public void Apply()
		{
			Purple.Graphics.Device.Instance.PixelShader = this;
			this.UploadConstants();
		}


		public void UploadConstants()
		{
			for(int i = 0; i < this.constants.Count; i++)
			{
				ShaderConstantWrapper constant = (this.constants[i] as ShaderConstantWrapper);
				// Update runs on the parent even when only its children are sent.
				constant.Update();

				if(constant.Children.Count > 0)
				{
					for(int j = 0; j < constant.Children.Count; j++)
						this.Set(constant.Children[j] as ShaderConstantWrapper);
				}
				else
					this.Set(constant);
			}
		}

		private void Set(ShaderConstantWrapper constant)
		{
			// MappingObject must be a boxed int register index, as HLSLCompiler.FillConstants
			// stores it.
			int shaderRegister = (int)constant.MappingObject;
			// Only Float4, Integer4 and Boolean are supported, and any other type throws.
			if(constant.ConstantType == ShaderConstantType.Float4)
				Purple.Graphics.Device.Instance.PixelShaderConstants.Set(shaderRegister, constant.Values as float[]);
			else if(constant.ConstantType == ShaderConstantType.Integer4)
				Purple.Graphics.Device.Instance.PixelShaderConstants.Set(shaderRegister, constant.Values as int[]);
			else if(constant.ConstantType == ShaderConstantType.Boolean)
				Purple.Graphics.Device.Instance.PixelShaderConstants.Set(shaderRegister, constant.Values as bool[]);
			else
				throw new NotSupportedException("ShaderConstant ValueType not supported: " + constant.ConstantType);
		}		
		#endregion


		#region ShaderConstant ####################################################
		private ShaderConstants constants = new ShaderConstants();
		public ShaderConstants Constants
		{
			get { return this.constants; }
		}	
		#endregion

	}
}
