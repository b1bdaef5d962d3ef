/*
 * Wraps a Direct3D vertex shader together with its constants. Apply makes it the device's current
 * vertex shader and then sends every constant to its registers. Clone shares the same Direct3D
 * shader but starts with an empty constant set.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Purple;
using Purple.Graphics;
using Purple.Graphics.Core;

namespace Purple.Graphics.DirectX
{
	public class VertexShader : IVertexShader
	{
		private Microsoft.DirectX.Direct3D.VertexShader dxShader;

		private ShaderConstants constants = new ShaderConstants();

		private int[] code;

		private Purple.Graphics.Core.Semantic[] semantics;

		internal Microsoft.DirectX.Direct3D.VertexShader DxShader
		{
			get { return dxShader; }
		}

		public ShaderConstants Constants
		{
			get { return constants; }
		}

		internal VertexShader(GraphicsStream stream)
		{
			dxShader = new Microsoft.DirectX.Direct3D.VertexShader(Device.DX, stream);
			code = dxShader.GetFunction();
			semantics = null;
		}

		public VertexShader(Microsoft.DirectX.Direct3D.VertexShader shader)
		{
			this.dxShader = shader;
			this.code = dxShader.GetFunction();
			semantics = null;
		}

		public void Apply()
		{
			Purple.Graphics.Device.Instance.VertexShader = this;

			UploadConstants();
		}

		public void Save()
		{
			throw new System.NotSupportedException("No save for shaders!");
		}

		public IRenderState Clone()
		{
			return new VertexShader(dxShader);
		}

		/// <summary>
		/// Each constant is refreshed first. A constant with children sends only its children, each
		/// to its own register; otherwise it sends itself.
		/// </summary>
		public void UploadConstants()
		{
			for(int i = 0; i < constants.Count; ++i)
			{
				ShaderConstantWrapper constWrapper = (ShaderConstantWrapper)constants[i];
				constWrapper.Update();
				if(constWrapper.Children.Count != 0)
				{
					// Update children
					for(int j = 0; j < constWrapper.Children.Count; ++j)
					{
						ShaderConstantWrapper child = (ShaderConstantWrapper)constWrapper.Children[j];
						Set(child);
					}
				}
				else
				{
					// No children
					Set(constWrapper);
				}
			}
		}

		/// <summary>
		/// MappingObject holds the start register. Float4, Integer4 and Boolean values go to the
		/// matching device Set overload; any other type throws.
		/// </summary>
		private void Set(ShaderConstantWrapper constant)
		{
			int register = (int)constant.MappingObject;
			if(constant.ConstantType == ShaderConstantType.Float4)
			{
				Purple.Graphics.Device.Instance.VertexShaderConstants.Set(register, (float[])constant.Values);
			}
			else if(constant.ConstantType == ShaderConstantType.Integer4)
			{
				Purple.Graphics.Device.Instance.VertexShaderConstants.Set(register, (int[])constant.Values);
			}
			else if(constant.ConstantType == ShaderConstantType.Boolean)
			{
				Purple.Graphics.Device.Instance.VertexShaderConstants.Set(register, (bool[])constant.Values);
			}
			else
			{
				throw new System.NotSupportedException("ShaderConstant ValueType not supported: " + constant.ConstantType);
			}
		}
	}
}
