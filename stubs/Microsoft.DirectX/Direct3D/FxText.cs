// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is not available: reads
// the parts of HLSL / .fx source text that the effect and constant-table stand-ins report:
// global variables (type, name, semantic, register, initial values) and techniques with their
// passes. Nothing is compiled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
	internal class FxVariable
	{
		public string Name;
		public string Semantic;
		public ParameterClass Class;
		public ParameterType Type;
		public int Rows = 1;
		public int Columns = 1;
		public bool Shared;
		public int Register;
		public float[] Values;
		public string Text;
	}

	internal class FxTechnique
	{
		public string Name;
		public List<string> Passes = new List<string>();
	}

	internal class FxText
	{
		public List<FxVariable> Variables = new List<FxVariable>();
		public List<FxTechnique> Techniques = new List<FxTechnique>();

		static readonly Regex declaration = new Regex(@"^((?:shared|uniform|static|const|extern)\s+)*(\w+)\s+(\w+)\s*(?::\s*(\w+)\s*(?:\(\s*\w?(\d+)\s*\))?)?\s*(?:<[^>]*>)?\s*(?:=\s*(.*))?$", RegexOptions.Singleline);
		static readonly Regex technique = new Regex(@"^technique\w*\s+(\w+)");
		static readonly Regex pass = new Regex(@"\bpass\s+(\w+)");
		static readonly Regex number = new Regex(@"[-+]?\d*\.?\d+(?:[eE][-+]?\d+)?");

		public static FxText Read(Stream stream)
		{
			return Parse(new StreamReader(stream).ReadToEnd());
		}

		/// <summary>Splits the source into top-level statements (each with the block that follows it) and reads them.</summary>
		public static FxText Parse(string source)
		{
			FxText fx = new FxText();
			// Only comments are stripped and no preprocessor runs, unlike the effect compiler, so
			// a #define or #include line becomes the start of the next statement, and that
			// statement then fails the declaration match.
			string text = Regex.Replace(source, @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
			StringBuilder statement = new StringBuilder();
			int depth = 0;
			int blockStart = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '{' && depth++ == 0)
					blockStart = i + 1;
				else if (c == '}' && --depth == 0)
				{
					fx.Add(statement.ToString().Trim(), text.Substring(blockStart, i - blockStart));
					statement.Length = 0;
				}
				else if (depth == 0 && c == ';')
				{
					fx.Add(statement.ToString().Trim(), null);
					statement.Length = 0;
				}
				else if (depth == 0)
					statement.Append(c);
			}
			// Nothing is compiled, so registers follow declaration order. A variable without
			// register(cN) starts where the previous one ended and takes one register per row, or
			// per column for a matrix; for example, two float4x4 at the top get registers 0 and 4.
			int register = 0;
			foreach (FxVariable v in fx.Variables)
			{
				if (v.Register < 0)
					v.Register = register;
				register = v.Register + Math.Max(1, v.Class == ParameterClass.MatrixColumns ? v.Columns : v.Rows);
			}
			return fx;
		}

		void Add(string statement, string block)
		{
			Match m = technique.Match(statement);
			if (m.Success)
			{
				FxTechnique t = new FxTechnique { Name = m.Groups[1].Value };
				foreach (Match p in pass.Matches(block))
					t.Passes.Add(p.Groups[1].Value);
				Techniques.Add(t);
				return;
			}
			if (block != null && statement.Contains("(") && !statement.Contains("="))
				return; // a function
			m = declaration.Match(statement);
			if (!m.Success || m.Groups[2].Value == "struct")
				return;
			FxVariable v = new FxVariable { Name = m.Groups[3].Value, Shared = m.Groups[1].Value.Contains("shared"), Register = -1 };
			if (!SetType(v, m.Groups[2].Value))
				return;
			if (m.Groups[5].Success)
				v.Register = int.Parse(m.Groups[5].Value);
			else if (m.Groups[4].Success)
				v.Semantic = m.Groups[4].Value;
			string init = m.Groups[6].Value + (block ?? "");
			if (v.Type == ParameterType.String)
				v.Text = init.Trim().Trim('"');
			else
			{
				v.Values = new float[v.Rows * v.Columns];
				MatchCollection numbers = number.Matches(Regex.Replace(init, @"^\s*\w+\d(x\d)?\s*\(", ""));
				for (int i = 0; i < numbers.Count && i < v.Values.Length; i++)
					v.Values[i] = float.Parse(numbers[i].Value, CultureInfo.InvariantCulture);
				if (init.Trim() == "true")
					v.Values[0] = 1;
			}
			Variables.Add(v);
		}

		static bool SetType(FxVariable v, string type)
		{
			Match m = Regex.Match(type, @"^(float|half|int|bool)(\d)?(?:x(\d))?$");
			if (m.Success)
			{
				v.Type = m.Groups[1].Value == "int" ? ParameterType.Int : m.Groups[1].Value == "bool" ? ParameterType.Bool : ParameterType.Float;
				if (m.Groups[3].Success)
				{
					v.Class = ParameterClass.MatrixColumns;
					v.Rows = int.Parse(m.Groups[2].Value);
					v.Columns = int.Parse(m.Groups[3].Value);
				}
				else if (m.Groups[2].Success)
				{
					v.Class = ParameterClass.Vector;
					v.Columns = int.Parse(m.Groups[2].Value);
				}
				else
					v.Class = ParameterClass.Scalar;
				return true;
			}
			v.Class = ParameterClass.Object;
			switch (type.ToLowerInvariant())
			{
				case "string": v.Type = ParameterType.String; return true;
				case "texture": v.Type = ParameterType.Texture; return true;
				case "texture2d": v.Type = ParameterType.Texture2D; return true;
				case "texturecube": v.Type = ParameterType.TextureCube; return true;
				case "sampler": v.Type = ParameterType.Sampler; return true;
				case "sampler2d": v.Type = ParameterType.Sampler2D; return true;
				case "samplercube": v.Type = ParameterType.SamplerCube; return true;
			}
			return false;
		}
	}
}
