/*
 * Exposes a contour's vertices as an untyped collection, which the triangulator reads item by item
 * as IVertex.
 */
namespace ICApplication
{
	public interface IContour 
	{
		System.Collections.ICollection Vertices { get; }
	}

}
