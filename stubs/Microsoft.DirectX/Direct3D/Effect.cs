// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: shaders,
// the shader loader and its constant table, effects and the effect compiler. Nothing is
// compiled: a shader "compiles" when its source has what the profile needs (the entry point
// for HLSL, a version instruction for assembly), and the effect and constant table report
// the variables, techniques and passes written in the source text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
	public class PixelShader
	{
		readonly int[] function;

		public PixelShader(Device device, GraphicsStream functionStream)
		{
			function = ShaderLoader.Function(functionStream);
		}

		public int[] GetFunction()
		{
			return function;
		}
	}

	public class VertexShader
	{
		readonly int[] function;

		public VertexShader(Device device, GraphicsStream functionStream)
		{
			function = ShaderLoader.Function(functionStream);
		}

		public int[] GetFunction()
		{
			return function;
		}
	}

	/// <summary>Handle of an effect or constant-table item: a variable, technique or pass.</summary>
	public class EffectHandle
	{
		internal readonly object Target;

		internal EffectHandle(object target)
		{
			Target = target;
		}
	}

	public struct ConstantTableDescription
	{
		public int Constants;
	}

	public struct ConstantDescription
	{
		public string Name;
		public ParameterClass Class;
		public ParameterType ParameterType;
		public RegisterSet RegisterSet;
		public int RegisterIndex;
		public int RegisterCount;
		public int StructMembers;
		public GraphicsStream DefaultData;
	}

	public class ConstantTable
	{
		readonly FxText fx;

		internal ConstantTable(FxText fx)
		{
			this.fx = fx;
		}

		public ConstantTableDescription Description
		{
			get { return new ConstantTableDescription { Constants = fx.Variables.Count }; }
		}

		/// <summary>
		/// The parent handle is ignored, so struct members cannot be reached through it, unlike the
		/// real constant table.
		/// </summary>
		public EffectHandle GetConstant(EffectHandle constant, int index)
		{
			return new EffectHandle(fx.Variables[index]);
		}

		public ConstantDescription[] GetConstantDescription(EffectHandle constant, int count)
		{
			FxVariable v = (FxVariable)constant.Target;
			byte[] data = new byte[v.Values == null ? 16 : v.Values.Length * 4];
			if (v.Values != null)
				Buffer.BlockCopy(v.Values, 0, data, 0, data.Length);
			return new ConstantDescription[] { new ConstantDescription {
				Name = v.Name, Class = v.Class, ParameterType = v.Type, RegisterIndex = v.Register,
				RegisterCount = v.Class == ParameterClass.MatrixColumns ? v.Columns : v.Rows,
				RegisterSet = v.Type == ParameterType.Bool ? RegisterSet.Bool : v.Type == ParameterType.Int ? RegisterSet.Int4 : v.Class == ParameterClass.Object ? RegisterSet.Sampler : RegisterSet.Float4,
				DefaultData = GraphicsStream.FromBytes(data) } };
		}
	}

	public static class ShaderLoader
	{
		internal static string ReadText(Stream stream)
		{
			return new StreamReader(stream).ReadToEnd();
		}

		/// <summary>The "bytecode" is the source text itself.</summary>
		static GraphicsStream Code(string source)
		{
			return GraphicsStream.FromBytes(Encoding.UTF8.GetBytes(source));
		}

		internal static int[] Function(GraphicsStream stream)
		{
			// Pads the remaining length up to whole ints: 5 bytes give an 8-byte buffer and two
			// ints, with the last three bytes zero. The result is the source text, not the
			// compiled token stream a real shader gives.
			byte[] bytes = new byte[(stream.Length - stream.Position + 3) / 4 * 4];
			stream.Read(bytes, 0, (int)(stream.Length - stream.Position));
			int[] function = new int[bytes.Length / 4];
			Buffer.BlockCopy(bytes, 0, function, 0, bytes.Length);
			return function;
		}

		/// <summary>Assembly shader source needs its version instruction, e.g. vs.1.1 or ps.1.1.</summary>
		public static GraphicsStream FromString(string source, object defines, ShaderFlags flags, out string errors)
		{
			errors = "";
			if (System.Text.RegularExpressions.Regex.IsMatch(source, @"\b(vs|ps)[._]\d[._]\d"))
				return Code(source);
			errors = "error X5400: shader version instruction expected";
			return null;
		}

		public static GraphicsStream FromStream(Stream stream, object defines, object includeFile, ShaderFlags flags, out string errors)
		{
			return FromString(ReadText(stream), defines, flags, out errors);
		}

		/// <summary>HLSL source needs the entry point function; its global variables make the constant table.</summary>
		public static GraphicsStream CompileShaderFromStream(Stream stream, string entryPoint, object defines, object includeFile, string profile, ShaderFlags flags, out string errors, out ConstantTable constantTable)
		{
			string source = ReadText(stream);
			errors = "";
			constantTable = null;
			if (!System.Text.RegularExpressions.Regex.IsMatch(source, @"\b" + entryPoint + @"\s*\("))
			{
				errors = "error X3501: '" + entryPoint + "': entrypoint not found";
				return null;
			}
			constantTable = new ConstantTable(FxText.Parse(source));
			return Code(source);
		}
	}

	public abstract class EffectStateManager
	{
	}

	public struct EffectDescription
	{
		public int Parameters;
		public int Techniques;
	}

	public struct TechniqueDescription
	{
		public string Name;
		public int Passes;
		public int Annotations;
	}

	public struct PassDescription
	{
		public string Name;
		public int Annotations;
	}

	public struct ParameterDescription
	{
		public string Name;
		public string Semantic;
		public ParameterClass Class;
		public ParameterType Type;
		public ParameterFlags Flags;
		public int Rows;
		public int Columns;
		public int StructMembers;
		public int Annotations;
	}

	public class Effect : IDisposable
	{
		readonly FxText fx;
		readonly Dictionary<FxVariable, object> values = new Dictionary<FxVariable, object>();
		int pass = -1;

		Effect(FxText fx)
		{
			this.fx = fx;
			Technique = new EffectHandle(fx.Techniques[0]);
		}

		/// <summary>Reads the effect's variables, techniques and passes; an effect without a technique fails.</summary>
		public static Effect FromStream(Device device, Stream stream, object preprocessorDefines, object includeFile, ShaderFlags flags, object pool, out string compilationErrors)
		{
			FxText fx = FxText.Read(stream);
			compilationErrors = "";
			if (fx.Techniques.Count == 0)
			{
				compilationErrors = "error X3000: effect has no technique";
				return null;
			}
			return new Effect(fx);
		}

		public EffectStateManager StateManager { get; set; }
		public EffectHandle Technique { get; set; }

		public EffectDescription Description
		{
			get { return new EffectDescription { Parameters = fx.Variables.Count, Techniques = fx.Techniques.Count }; }
		}

		public EffectHandle GetParameter(EffectHandle parameter, int index)
		{
			return new EffectHandle(fx.Variables[index]);
		}

		public ParameterDescription GetParameterDescription(EffectHandle parameter)
		{
			FxVariable v = (FxVariable)parameter.Target;
			return new ParameterDescription { Name = v.Name, Semantic = v.Semantic, Class = v.Class, Type = v.Type,
				Flags = v.Shared ? ParameterFlags.Shared : ParameterFlags.None, Rows = v.Rows, Columns = v.Columns };
		}

		public EffectHandle GetTechnique(int index)
		{
			return new EffectHandle(fx.Techniques[index]);
		}

		public TechniqueDescription GetTechniqueDescription(EffectHandle technique)
		{
			FxTechnique t = (FxTechnique)technique.Target;
			return new TechniqueDescription { Name = t.Name, Passes = t.Passes.Count };
		}

		public EffectHandle GetPass(EffectHandle technique, int index)
		{
			return new EffectHandle(((FxTechnique)technique.Target).Passes[index]);
		}

		public PassDescription GetPassDescription(EffectHandle pass)
		{
			return new PassDescription { Name = (string)pass.Target };
		}

		public EffectHandle GetAnnotation(EffectHandle handle, int index)
		{
			throw new ArgumentOutOfRangeException("index");
		}

		/// <summary>
		/// Always true, while the real call checks the technique against the device's capabilities.
		/// </summary>
		public bool IsTechniqueValid(EffectHandle technique)
		{
			return true;
		}

		float[] Floats(EffectHandle handle)
		{
			FxVariable v = (FxVariable)handle.Target;
			object value;
			return values.TryGetValue(v, out value) && value is float[] ? (float[])value : v.Values;
		}

		public float[] GetValueFloatArray(EffectHandle handle, int count)
		{
			float[] result = new float[count];
			Array.Copy(Floats(handle), result, Math.Min(count, Floats(handle).Length));
			return result;
		}

		public int[] GetValueIntegerArray(EffectHandle handle, int count)
		{
			return Array.ConvertAll(GetValueFloatArray(handle, count), f => (int)f);
		}

		public bool[] GetValueBooleanArray(EffectHandle handle, int count)
		{
			return Array.ConvertAll(GetValueFloatArray(handle, count), f => f != 0);
		}

		public bool GetValueBoolean(EffectHandle handle) { return Floats(handle)[0] != 0; }
		public int GetValueInteger(EffectHandle handle) { return (int)Floats(handle)[0]; }
		public float GetValueFloat(EffectHandle handle) { return Floats(handle)[0]; }
		public string GetValueString(EffectHandle handle) { return ((FxVariable)handle.Target).Text; }

		public Vector4 GetValueVector(EffectHandle handle)
		{
			float[] f = GetValueFloatArray(handle, 4);
			return new Vector4(f[0], f[1], f[2], f[3]);
		}

		public Matrix GetValueMatrix(EffectHandle handle)
		{
			float[] f = GetValueFloatArray(handle, 16);
			return new Matrix { M11 = f[0], M12 = f[1], M13 = f[2], M14 = f[3], M21 = f[4], M22 = f[5], M23 = f[6], M24 = f[7],
				M31 = f[8], M32 = f[9], M33 = f[10], M34 = f[11], M41 = f[12], M42 = f[13], M43 = f[14], M44 = f[15] };
		}

		public Matrix GetValueMatrixTranspose(EffectHandle handle)
		{
			Matrix m = GetValueMatrix(handle);
			return new Matrix { M11 = m.M11, M12 = m.M21, M13 = m.M31, M14 = m.M41, M21 = m.M12, M22 = m.M22, M23 = m.M32, M24 = m.M42,
				M31 = m.M13, M32 = m.M23, M33 = m.M33, M34 = m.M43, M41 = m.M14, M42 = m.M24, M43 = m.M34, M44 = m.M44 };
		}

		public void SetValue(EffectHandle handle, float[] value) { values[(FxVariable)handle.Target] = value; }
		public void SetValue(EffectHandle handle, int[] value) { values[(FxVariable)handle.Target] = Array.ConvertAll(value, i => (float)i); }
		public void SetValue(EffectHandle handle, bool[] value) { values[(FxVariable)handle.Target] = Array.ConvertAll(value, b => b ? 1f : 0f); }
		public void SetValue(EffectHandle handle, BaseTexture texture) { values[(FxVariable)handle.Target] = texture; }

		/// <summary>Starts the current technique and gives its number of passes.</summary>
		public int Begin(FX flags)
		{
			return ((FxTechnique)Technique.Target).Passes.Count;
		}

		/// <summary>A pass outside the technique's passes, or a pass begun inside another, is an invalid call.</summary>
		public void BeginPass(int pass)
		{
			if (this.pass != -1 || pass < 0 || pass >= ((FxTechnique)Technique.Target).Passes.Count)
				throw new InvalidCallException();
			this.pass = pass;
		}

		/// <summary>
		/// Empty: set values stay only in the values table and reach no device, unlike the real
		/// call, which commits them inside a pass.
		/// </summary>
		public void CommitChanges() { }

		public void EndPass()
		{
			pass = -1;
		}

		public void End() { }
		public void OnLostDevice() { }
		public void OnResetDevice() { }
		public void Dispose() { }
	}

	public class EffectCompiler
	{
		readonly string source;

		EffectCompiler(string source)
		{
			this.source = source;
		}

		public static EffectCompiler FromStream(Stream stream, object defines, object includeFile, ShaderFlags flags, out string errors)
		{
			string source = ShaderLoader.ReadText(stream);
			errors = "";
			if (FxText.Parse(source).Techniques.Count == 0)
			{
				errors = "error X3000: effect has no technique";
				return null;
			}
			return new EffectCompiler(source);
		}

		/// <summary>
		/// Gives the source text as UTF-8, not the compiled effect binary the real compiler
		/// returns.
		/// </summary>
		public GraphicsStream CompileEffect()
		{
			return GraphicsStream.FromBytes(Encoding.UTF8.GetBytes(source));
		}

		public void Dispose() { }
	}
}
