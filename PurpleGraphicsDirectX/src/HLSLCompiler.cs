/*
 * Compiles HLSL vertex and pixel shaders from streams or from files opened through a replaceable
 * file system. Each stream compile uses entry point main with profile vs_1_1 or ps_1_1 and wraps
 * the bytecode in a VertexShader or PixelShader. FillConstants then turns the compiler's constant
 * table into wrapped constants that record each register index. The error text from the last
 * compile is kept for CompilationError.
 */
using System.IO;
using Purple.Graphics.Core;
using DX_D3D = Microsoft.DirectX.Direct3D;
using DX = Microsoft.DirectX;
using Purple.IO;

namespace Purple.Graphics.DirectX 
{
	/// <summary>
	/// Summary description for HLSLCompiler.
	/// </summary>
	public class HLSLCompiler : Purple.Graphics.Core.IShaderCompiler, IFileSystemContainer
	{
		public IFileSystem FileSystem {
			get { return this.fileSystem; }
			set { this.fileSystem = value; }
		}

		private string compilationErrors = "";
		/// <summary>
		/// Defaults to RefFileSystem.Instance, and the file-name overloads open files through
		/// whatever is assigned here.
		/// </summary>
		private IFileSystem fileSystem = Purple.IO.RefFileSystem.Instance;

		internal HLSLCompiler()
		{
		}

		public IVertexShader CompileVertexShader(Stream stream)
		{
			this.compilationErrors = "";
			DX_D3D.ShaderFlags flags = DX_D3D.ShaderFlags.None;
			DX_D3D.ConstantTable constantTable;
			
			IVertexShader shader = null;
			// The bytecode stream is disposed when this block ends, after the shader object has
			// been built from it.
			using (DX.GraphicsStream bytecode = Microsoft.DirectX.Direct3D.ShaderLoader.CompileShaderFromStream(stream, "main",
					   null, null, "vs_1_1", flags, out compilationErrors, out constantTable)) {
				
				if (bytecode != null)
					shader = new VertexShader(bytecode);
			}
			
			// Constants are read only after a successful compile; on failure null is returned and
			// the errors stay in CompilationError.
			if(shader != null)
				FillConstants(shader, constantTable);
			
			return shader;
		}

		/// <summary>
		/// Each top-level constant gets a new ShaderConstant and a wrapper whose mapping is its
		/// register index, which the shaders later use as the start register.
		/// </summary>
		private void  FillConstants(IShader shader, Microsoft.DirectX.Direct3D.ConstantTable table)
		{
			DX_D3D.ConstantTableDescription desc = table.Description;
			int constants = desc.Constants;
			for (int index = 0; index < constants; index++)
			{
				DX_D3D.EffectHandle handle = table.GetConstant(null, index);

				// Asks for a single description and takes the first entry.
				DX_D3D.ConstantDescription cDesc = table.GetConstantDescription(handle, 1)[0];
				DX_D3D.ParameterType type = cDesc.ParameterType;
				DX_D3D.ParameterClass parameterClass = cDesc.Class;
				DX_D3D.RegisterSet set = cDesc.RegisterSet;
				ShaderConstant constant = new ShaderConstant(cDesc.Name);
				ShaderConstantWrapper wrapper = new ShaderConstantWrapper(constant, cDesc.RegisterIndex);
				shader.Constants.Add(wrapper);
				if(constant.Values == null)
				{
					DX.GraphicsStream str = cDesc.DefaultData;
					// A zero data pointer means there is no default, so four zero floats per
					// register are used: a constant spanning 4 registers gets 16 zeros. With a
					// default, Length/4 gives the float count.
					if(str.InternalData.ToInt32() != 0)
						constant.Set(str.Read(typeof(float), (int)str.Length/4) as float[]);
					else
						constant.Set(new float[cDesc.RegisterCount*4]);
				}
				if(parameterClass == DX_D3D.ParameterClass.Struct)
				{
					if(constant.Children.Count == 0)
					{
						for (int childIndex = 0; childIndex < cDesc.StructMembers; childIndex++)
						{
							DX_D3D.EffectHandle childHandle = table.GetConstant(handle, childIndex);
							DX_D3D.ConstantDescription childDesc = table.GetConstantDescription(childHandle, 1)[0];
							type = childDesc.ParameterType;
							parameterClass = childDesc.Class;
							set = childDesc.RegisterSet;
							// A child's offset is counted from the struct's first register, so a
							// member at register 7 in a struct starting at 5 gets 2, while its
							// wrapper keeps the absolute 7.
							IShaderConstant child = constant.AddChild(childDesc.Name, childDesc.RegisterIndex - cDesc.RegisterIndex);
							wrapper.Children.Add(new ShaderConstantWrapper(child, childDesc.RegisterIndex));
						}
					}
				}
			}
		}

		public IVertexShader CompileVertexShader(string fileName)
		{
			// The using block closes the stream even if compiling throws.
			using (Stream stream = this.fileSystem.Open(fileName))
			{
				IVertexShader vs = CompileVertexShader(stream);
				stream.Close();
				return vs;
			}
		}

		public IPixelShader CompilePixelShader(Stream stream)
		{
			this.compilationErrors = "";
			DX_D3D.ShaderFlags flags = DX_D3D.ShaderFlags.None;
			DX_D3D.ConstantTable constantTable;
			
			IPixelShader shader = null;
			using (DX.GraphicsStream bytecode = Microsoft.DirectX.Direct3D.ShaderLoader.CompileShaderFromStream(stream, "main", 
					   null, null, "ps_1_1", flags, out compilationErrors, out constantTable)) {
				
				if (bytecode != null)
					shader = new PixelShader(bytecode);
			}
			if(shader != null)
				FillConstants(shader, constantTable);
			
			return shader;
		}

		public IPixelShader CompilePixelShader(string fileName)
		{
			using (Stream stream = this.fileSystem.Open(fileName))
			{
				IPixelShader ps = CompilePixelShader(stream);
				stream.Close();
				return ps;
			}
		}

		public string CompilationError
		{
			get { return compilationErrors; }
		}
	}
}
