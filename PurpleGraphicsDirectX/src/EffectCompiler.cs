/*
 * Turns effect streams into engine Effect objects built on Direct3D effects. Compile calls
 * CompileD3D, which creates the native effect on the shared device and attaches the device's state
 * manager. It then rewinds the stream and gives both to a new Effect, and FillEffect walks the
 * native description. FillEffect registers each top-level parameter through FillConstant, which
 * recurses into struct members and reuses shared constants from the ShaderConstants.Instance
 * table. It then builds techniques and passes with their annotations. Each compile resets and then
 * overwrites the error text that CompilationError reports.
 */
using System;
using System.IO;
using System.Collections;
using Purple.Graphics.Effect;
using DX_D3D = Microsoft.DirectX.Direct3D;
using DX = Microsoft.DirectX;

namespace Purple.Graphics.DirectX 
{
	public class EffectCompiler : IEffectCompiler
	{
		/// <summary>
		/// Passed to both precompilation and effect creation, so NotCloneable applies to everything
		/// this compiler builds.
		/// </summary>
		DX_D3D.ShaderFlags flags = DX_D3D.ShaderFlags.NotCloneable;
		/// <summary>
		/// Reset to empty at the start of each compile and then replaced by Direct3D's out error
		/// text, so it only describes the most recent call.
		/// </summary>
		string compilationErrors = "";

		internal EffectCompiler() 
		{
		}

		/// <summary>
		/// Produces the compiled effect as a stream rather than a live effect, and returns null
		/// when the Direct3D compiler object can't be created, with the reason left in
		/// CompilationError.
		/// </summary>
		public Stream PreCompile(Stream stream)
		{
			compilationErrors = "";
			DX_D3D.EffectCompiler compiler = DX_D3D.EffectCompiler.FromStream(stream, null, null, this.flags, out compilationErrors);
			if(compiler == null)
				return null;
			Stream effect = compiler.CompileEffect();
			// The compiler object is released once its output stream has been obtained.
			compiler.Dispose();
			return effect;
		}

		/// <summary>
		/// Does exactly the same work as Compile.
		/// </summary>
		public IEffect Load(Stream stream)
		{
			return this.Compile(stream);
		}

		/// <summary>
		/// Creates the native effect on the shared Device.DX device, and returns null on failure
		/// with Direct3D's message left in compilationErrors.
		/// </summary>
		internal DX_D3D.Effect CompileD3D(Stream stream)
		{
			compilationErrors = "";
			DX_D3D.Effect ec = DX_D3D.Effect.FromStream(Device.DX, stream, null, null, this.flags, null, out compilationErrors);

			if(ec == null)
				return null;

			// With the device's state manager assigned, the effect issues its state changes
			// through that object instead of setting them on the device directly.
			ec.StateManager = Device.DXStateManager;
			return ec;
		}

		public IEffect Compile(Stream stream)
		{
			DX_D3D.Effect ec = this.CompileD3D(stream);
			if(ec == null)
				return null;
			
			// FromStream has consumed the stream, so it is rewound before Effect receives it,
			// which requires a seekable stream.
			stream.Position = 0;
			Effect effect = new Effect(ec, stream);
			this.FillEffect(effect, ec);
			return effect;
		}
		
		public string CompilationError
		{
			get { return compilationErrors; }
		}

		internal void FillEffect(Effect effect, DX_D3D.Effect ec)
		{
			int parameterCount = ec.Description.Parameters;
			for(int i = 0; i < parameterCount; i++)
			{
				// A null parent handle selects top-level parameters by index.
				DX_D3D.EffectHandle handle = ec.GetParameter(null, i);
				// Passes the effect's own constants as the wrapper list and the global
				// ShaderConstants.Instance table as the constant list.
				this.FillConstant(effect, effect.Constants, ShaderConstants.Instance, ec, handle);
			}

			int techniqueCount = ec.Description.Techniques;
			// TechniqueHandles runs parallel to effect.Techniques, so entry i holds the native
			// handle of the i-th technique added.
			effect.TechniqueHandles = new DX_D3D.EffectHandle[techniqueCount];
			for(int i = 0; i < techniqueCount; i++) 
			{
				DX_D3D.EffectHandle techniqueHandle = ec.GetTechnique(i);
				DX_D3D.TechniqueDescription technique = ec.GetTechniqueDescription(techniqueHandle);
				Technique newTechnique = this.FillTechnique(ec, techniqueHandle);
				for(int j = 0; j < technique.Passes; j++)
				{
					DX_D3D.EffectHandle passHandle = ec.GetPass(techniqueHandle, j);
					DX_D3D.PassDescription pass = ec.GetPassDescription(passHandle);
					newTechnique.Passes.Add(this.FillPass(ec, passHandle));
				}
				effect.Techniques.Add(newTechnique);
				effect.TechniqueHandles[i] = techniqueHandle;
			}
			
			// The starting technique is searched for from index 0.
			effect.TechniqueIndex = effect.FindNextValidTechnique(0);

		}

		/// <summary>
		/// Stores each annotation value under its name. SortedList.Add throws on a duplicate name,
		/// and GetValue throws for types it can't convert.
		/// </summary>
		private void FillAnnotations(DX_D3D.Effect ec, DX_D3D.EffectHandle handle, int annotationsNum, System.Collections.SortedList annotations)
		{
			for(int i = 0; i < annotationsNum; i++)
			{
				DX_D3D.EffectHandle annotationHandle = ec.GetAnnotation(handle, i);
				DX_D3D.ParameterDescription annotationDesc = ec.GetParameterDescription(annotationHandle);
				object val = this.GetValue(ec, annotationHandle);
				annotations.Add(annotationDesc.Name, val);
			}
		}


		#region Constants ############################################################

		/// <summary>
		/// Reads a parameter's current value by class and type: scalar bool, int and float; float
		/// vectors and matrices through DirectXUtil.Convert; and strings. Row-major matrices are
		/// read transposed. Any other combination reaches the exception at the end.
		/// </summary>
		private object GetValue(DX_D3D.Effect ec, DX_D3D.EffectHandle handle)
		{
			DX_D3D.ParameterDescription desc = ec.GetParameterDescription(handle);
			DX_D3D.ParameterClass parameterClass = desc.Class;
			switch(parameterClass)
			{
				case DX_D3D.ParameterClass.Scalar:
					switch(desc.Type)
					{
						case DX_D3D.ParameterType.Bool:
							return ec.GetValueBoolean(handle);
						case DX_D3D.ParameterType.Int:
							return ec.GetValueInteger(handle);
						case DX_D3D.ParameterType.Float:
							return ec.GetValueFloat(handle);
					}
					break;
				case DX_D3D.ParameterClass.Vector:
					if(desc.Type == DX_D3D.ParameterType.Float)
						return DirectXUtil.Convert(ec.GetValueVector(handle));
					break;
				case DX_D3D.ParameterClass.MatrixColumns:
					if(desc.Type == DX_D3D.ParameterType.Float)
						return DirectXUtil.Convert(ec.GetValueMatrix(handle));
					break;
				case DX_D3D.ParameterClass.MatrixRows:
					if(desc.Type == DX_D3D.ParameterType.Float)
						return DirectXUtil.Convert(ec.GetValueMatrixTranspose(handle));
					break;
				case DX_D3D.ParameterClass.Object:
					if(desc.Type == DX_D3D.ParameterType.String)
						return ec.GetValueString(handle);
					break;
			}
			throw new GraphicsException("Effect Type not supported!");
		}

		/// <summary>
		/// Builds a constant plus a wrapper around it for one parameter, then adds the wrapper to
		/// wrapperConstants and the constant to constants. At top level these are the effect's list
		/// and the global table; for struct members they are the Children lists.
		/// </summary>
		private void FillConstant(Effect effect, ShaderConstants wrapperConstants, ShaderConstants constants, DX_D3D.Effect ec, DX_D3D.EffectHandle handle)
		{
			DX_D3D.ParameterDescription desc = ec.GetParameterDescription(handle);
			IShaderConstant constant;
			// The semantic, when present, becomes the constant's name, and the variable name is
			// used only without one.
			string name = desc.Semantic != null ? desc.Semantic : desc.Name;
			IShaderConstantHolder holder = effect;
			bool isGlobal = (desc.Flags & DX_D3D.ParameterFlags.Shared) == DX_D3D.ParameterFlags.Shared;
			// Only shared parameters reuse an existing global constant; a non-shared parameter
			// gets a new constant even if the name is already taken.
			if(isGlobal && constants.Contains(name))
				constant = constants[name];
			else
				constant = new ShaderConstant(name);


			// The wrapper ties the constant to this effect's parameter handle.
			ShaderConstantWrapper wrapper = new ShaderConstantWrapper(constant, handle);
			this.FillAnnotations(ec, handle, desc.Annotations, wrapper.Annotations);
			if (desc.Class == DX_D3D.ParameterClass.Struct)
			{
				for (int index = 0; index < desc.StructMembers; index++)
				{
					DX_D3D.EffectHandle structHandle = ec.GetParameter(handle, index);
					// The recursion targets the Children lists, so struct members are never added
					// to the global table directly.
					this.FillConstant(effect, wrapper.Children, constant.Children, ec, structHandle);
				}
			}
			else
			{
				switch (desc.Type)
				{
					case DX_D3D.ParameterType.Float:
						// The count is Columns*Rows, so a float4x4 reads 16 floats and a float3
						// reads 3.
						float[] floats =  ec.GetValueFloatArray(handle, desc.Columns * desc.Rows);
						constant.Set(floats);
						break;
					case DX_D3D.ParameterType.Int:
						int[] ints =  ec.GetValueIntegerArray(handle, desc.Columns * desc.Rows);
						constant.Set(ints);
						break;
					case DX_D3D.ParameterType.Bool:
						bool[] bools = ec.GetValueBooleanArray(handle, desc.Columns);
						constant.Set(bools);
						break;

						//Textures
					case DX_D3D.ParameterType.Texture:
					case DX_D3D.ParameterType.Texture1D:
					case DX_D3D.ParameterType.Texture2D:
					case DX_D3D.ParameterType.Texture3D:
					case DX_D3D.ParameterType.TextureCube:
						// Texture constants start with no texture assigned.
						Core.ITexture2d texture = null;
						constant.Set(texture);
						break;


						//Sampler
					case DX_D3D.ParameterType.Sampler:
					case DX_D3D.ParameterType.Sampler1D:
					case DX_D3D.ParameterType.Sampler2D:
					case DX_D3D.ParameterType.Sampler3D:
					case DX_D3D.ParameterType.SamplerCube:
						// Samplers get no value but still go on to registration below.
						break;

					case DX_D3D.ParameterType.Pixelshader:
					case DX_D3D.ParameterType.Vertexshader:
					case DX_D3D.ParameterType.String:
					case DX_D3D.ParameterType.Void:
						// These types return before registration, so neither the constant nor its
						// wrapper is added to any list.
						return;
					default:
						throw new NotImplementedException("ParameterType: " + desc.Type.ToString() + " not implemented yet!");
				}
			}
			if(constants != null)
			{
				// The first constant registered under a name is kept, and later ones with the same
				// name are skipped.
				if(!constants.Contains(constant.Name))
					constants.Add(constant);
			}
			else
				Log.Spam("CTable == null && textures != null");

			if(wrapperConstants != null)
			{
				if(!wrapperConstants.Contains (wrapper.Name))
					wrapperConstants.Add(wrapper);
			}
			else
				Log.Spam("wrapperConstants == null");
		}

		#endregion


		#region Muell

		private Technique FillTechnique(DX_D3D.Effect ec, DX_D3D.EffectHandle handle)
		{
			DX_D3D.TechniqueDescription desc = ec.GetTechniqueDescription(handle);
			Technique technique = new Technique(desc.Name);
			this.FillAnnotations(ec, handle, desc.Annotations, technique.Annotations);
			return technique;
		}

		private Pass FillPass(DX_D3D.Effect ec, DX_D3D.EffectHandle handle)
		{
			DX_D3D.PassDescription desc = ec.GetPassDescription(handle);
			Pass pass = new Pass(desc.Name);
			this.FillAnnotations(ec, handle, desc.Annotations, pass.Annotations);
			return pass;
		}
		#endregion
	}
}
