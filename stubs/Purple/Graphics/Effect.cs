// Stand-in for the engine library (Purple), which is not available: effects as the graphics
// plug-in makes them (techniques with passes and annotations) and the effect compiler
// interface.
using System.Collections;
using System.IO;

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
}
