// Stand-in for the engine library (Purple), which is not available: shader constants, their
// plug-in wrappers (constant + where the plug-in puts it: an effect handle or a register) and
// the constant lists.
using System;
using System.Collections;
using Purple.Graphics.Core;

namespace Purple.Graphics
{
	public interface IShaderConstant
	{
		string Name { get; }
		object Values { get; }
		ShaderConstants Children { get; }
		void Set(float[] values);
		void Set(int[] values);
		void Set(bool[] values);
		void Set(ITexture2d texture);
		void Set(Purple.Math.Vector4 vector);
		void Set(Purple.Math.Matrix4 matrix);
		/// <summary>Called to bring the constant up to date before it is used.</summary>
		event ShaderConstantHandler UpdateHandler;
	}

	public delegate void ShaderConstantHandler(IShaderConstant constant);

	/// <summary>A named constant: a float, int or bool array or a texture.</summary>
	public class ShaderConstant : IShaderConstant
	{
		readonly string name;
		object values;
		readonly ShaderConstants children = new ShaderConstants();

		public ShaderConstant(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }
		public object Values { get { return values; } }
		public ShaderConstants Children { get { return children; } }
		public void Set(float[] values) { this.values = values; }
		public void Set(int[] values) { this.values = values; }
		public void Set(bool[] values) { this.values = values; }
		public void Set(ITexture2d texture) { this.values = texture; }
		public void Set(Purple.Math.Vector4 v) { this.values = new float[] { v.X, v.Y, v.Z, v.W }; }
		public void Set(Purple.Math.Matrix4 m) { this.values = new float[] { m.A1, m.A2, m.A3, m.A4, m.B1, m.B2, m.B3, m.B4, m.C1, m.C2, m.C3, m.C4, m.D1, m.D2, m.D3, m.D4 }; }
		public event ShaderConstantHandler UpdateHandler;

		/// <summary>Raises UpdateHandler, so its subscribers can set the constant's values.</summary>
		internal void OnUpdate()
		{
			if (UpdateHandler != null)
				UpdateHandler(this);
		}

		/// <summary>Adds a struct member that lies offset registers after this constant.</summary>
		public IShaderConstant AddChild(string name, int offset)
		{
			ShaderConstant child = new ShaderConstant(name);
			children.Add(child);
			return child;
		}
	}

	/// <summary>A constant as one plug-in object sees it: the constant and its mapping
	/// (effect handle or register number); values are the constant's.</summary>
	public class ShaderConstantWrapper : IShaderConstant
	{
		readonly IShaderConstant constant;
		readonly object mappingObject;
		readonly ShaderConstants children = new ShaderConstants();
		readonly SortedList annotations = new SortedList();

		public ShaderConstantWrapper(IShaderConstant constant, object mappingObject)
		{
			this.constant = constant;
			this.mappingObject = mappingObject;
		}

		public string Name { get { return constant.Name; } }
		public object Values { get { return constant.Values; } }
		public object MappingObject { get { return mappingObject; } }
		public ShaderConstants Children { get { return children; } }
		public SortedList Annotations { get { return annotations; } }
		public void Set(float[] values) { constant.Set(values); }
		public void Set(int[] values) { constant.Set(values); }
		public void Set(bool[] values) { constant.Set(values); }
		public void Set(ITexture2d texture) { constant.Set(texture); }
		public void Set(Purple.Math.Vector4 vector) { constant.Set(vector); }
		public void Set(Purple.Math.Matrix4 matrix) { constant.Set(matrix); }
		public event ShaderConstantHandler UpdateHandler { add { constant.UpdateHandler += value; } remove { constant.UpdateHandler -= value; } }

		public ShaderConstantType ConstantType
		{
			get
			{
				object v = constant.Values;
				return v is float[] ? ShaderConstantType.Float4 : v is int[] ? ShaderConstantType.Integer4 :
					v is bool[] ? ShaderConstantType.Boolean : v is ITexture ? ShaderConstantType.Texture : ShaderConstantType.None;
			}
		}

		/// <summary>Brings the constant up to date before it is used (raises its UpdateHandler); the
		/// values are read through, so there is nothing to copy.</summary>
		public void Update()
		{
			ShaderConstant c = constant as ShaderConstant;
			if (c != null)
				c.OnUpdate();
		}
	}

	public class ShaderConstants : CollectionBase
	{
		/// <summary>Constants shared between all effects, by name.</summary>
		public static readonly ShaderConstants Instance = new ShaderConstants();

		public IShaderConstant this[int index]
		{
			get { return (IShaderConstant)List[index]; }
		}

		public IShaderConstant this[string name]
		{
			get
			{
				foreach (IShaderConstant c in List)
					if (c.Name == name)
						return c;
				return null;
			}
		}

		public void Add(IShaderConstant constant)
		{
			List.Add(constant);
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}
	}
}
