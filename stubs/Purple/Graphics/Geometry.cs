// Stand-in for the engine library (Purple), which is not available: a mesh as a list of subsets,
// each a vertex unit with the index stream of its triangles.
using System.Collections;
using Purple.Graphics.VertexStreams;

namespace Purple.Graphics.Geometry
{
	public class SubSet
	{
		public SubSet(VertexUnit vertexUnit, IndexStream indexStream)
		{
			VertexUnit = vertexUnit;
			IndexStream = indexStream;
		}

		public VertexUnit VertexUnit { get; private set; }
		public IndexStream IndexStream { get; private set; }
	}

	public class SubSets : CollectionBase
	{
		public void Add(SubSet subSet)
		{
			List.Add(subSet);
		}
	}

	public interface IMesh
	{
		SubSets SubSets { get; }
	}

	public class Mesh : IMesh
	{
		readonly SubSets subSets = new SubSets();
		readonly ArrayList textures = new ArrayList();

		/// <summary>The named textures (Purple.Graphics.Textures) the mesh is drawn with.</summary>
		public ArrayList Textures
		{
			get { return textures; }
		}

		public SubSets SubSets
		{
			get { return subSets; }
		}
	}
}
