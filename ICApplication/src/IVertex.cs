/// TESSELATION CONCEPT:
/// Create unique Vertices (visual) 
/// Create visual structures from Vertice-indices (invisible)
/// Modify Vertices (indirectly modifies representation)
/// Avoid to create Polygons since they store no real info...

namespace ICApplication 
{
	/// <summary>
	/// We do only work with floats in this application!
	/// </summary>
	public interface IVertex
	{
		/// <summary>
		/// Only read access; Z is always 0 for MapVertex.
		/// </summary>
		float X { get; }
		float Y { get; }
		float Z { get; }
	}

}
