// Stand-in for the engine library (Purple), which is not available: effects as the graphics
// plug-in makes them (techniques with passes and annotations) and the effect compiler
// interface; the effect compiler facade (hands on to the plug-in's compiler) and Effect.Render,
// which draws a mesh through an effect's passes with the plug-in.
using System.Collections;
using System.IO;
using Purple.Graphics.Core;
using Purple.Graphics.Geometry;

namespace Purple.Graphics.Effect
{
	/// <summary>Something drawn in passes: Begin gives the number of passes.</summary>
	public interface IMultiPassApply
	{
		int Begin();
		void BeginPass(int pass);
		void EndPass();
		void End();
	}

	public interface IEffect
	{
		Techniques Techniques { get; }
		ShaderConstants Constants { get; }
	}

	public interface IEffectCompiler
	{
		IEffect Compile(Stream stream);
		string CompilationError { get; }
	}

	public class Pass
	{
		readonly SortedList annotations = new SortedList();

		public Pass(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public SortedList Annotations { get { return annotations; } }
	}

	public class Technique
	{
		readonly SortedList annotations = new SortedList();
		readonly ArrayList passes = new ArrayList();

		public Technique(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public SortedList Annotations { get { return annotations; } }
		public ArrayList Passes { get { return passes; } }
	}

	public class Techniques : CollectionBase
	{
		public Technique this[int index]
		{
			get { return (Technique)List[index]; }
		}

		public void Add(Technique technique)
		{
			List.Add(technique);
		}
	}

	/// <summary>Compiles effect files with the effect compiler of the current device's plug-in.</summary>
	public class EffectCompiler
	{
		public static readonly EffectCompiler Instance = new EffectCompiler();

		EffectCompiler()
		{
		}

		/// <summary>Opens the file (a relative path is taken relative to the program's folder, as the
		/// plug-in factory does) and compiles it; null when it does not compile.</summary>
		public IEffect Compile(string fileName)
		{
			using (Stream stream = File.OpenRead(Path.IsPathRooted(fileName) ? fileName : Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, fileName)))
				return Device.Instance.PlugIn.EffectCompiler.Compile(stream);
		}
	}

	public static class Effect
	{
		/// <summary>Draws each subset of the mesh: uploads its streams into the plug-in's buffers,
		/// then draws its triangles in every pass of the effect.</summary>
		public static void Render(IEffect effect, IMesh mesh)
		{
			IDevice device = Device.Instance.PlugIn;
			IMultiPassApply apply = (IMultiPassApply)effect;
			foreach (SubSet subSet in mesh.SubSets)
			{
				subSet.VertexUnit.Apply(device);
				subSet.IndexStream.Apply(device);
				int passes = apply.Begin();
				for (int i = 0; i < passes; i++)
				{
					apply.BeginPass(i);
					device.DrawIndexed(0, 0, subSet.VertexUnit.Size, 0, subSet.IndexStream.Size / 3);
					apply.EndPass();
				}
				apply.End();
			}
		}

		/// <summary>Has the object render itself in every pass of the effect.</summary>
		public static void Render(IEffect effect, IRenderAble renderAble)
		{
			Render(effect, new RenderHandler(renderAble.Render));
		}

		/// <summary>Calls the handler in every pass of the effect.</summary>
		public static void Render(IEffect effect, RenderHandler render)
		{
			IMultiPassApply apply = (IMultiPassApply)effect;
			int passes = apply.Begin();
			for (int i = 0; i < passes; i++)
			{
				apply.BeginPass(i);
				render(effect);
				apply.EndPass();
			}
			apply.End();
		}
	}
}
