/*
 * Triangle of three vertices with a parallel array of per-vertex flags marking boundary edges.
 */
namespace ICApplication
{
	public interface ITriangle
	{
		IVertex[] Vertices { get; }
		bool[] BoundingEdges { get; }
	}

}
