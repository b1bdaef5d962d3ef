/*
 * Copies a tessellated triangle's vertices and edge flags into a triangle tied to its MapPolygon,
 * and caches its centroid on first request.
 */
namespace ICApplication
{
	public class MapTriangle : ITriangle
	{
		// From ITriangle
		private IVertex[] vertices = new IVertex[3];
		private bool[] boundingEdges = new bool[3];
		// Additional
		private IVertex midPoint = null;
		private MapPolygon parent = null;

		public MapTriangle(ITriangle triangle, MapPolygon parentPolygon) {
			parent = parentPolygon;
			for (int v = 0; v < 3; v++) {
				vertices[v] = triangle.Vertices[v];
				boundingEdges[v] = triangle.BoundingEdges[v];
			}
		}

		public MapPolygon Parent {
			get { return this.parent; }
		}

		public IVertex MidPoint {
			get {
				// Computed once and then cached, so later changes to vertex coordinates do not
				// move an already returned midpoint.
				if (midPoint == null) {
					float xmean = 0, ymean = 0, zmean = 0;
			
					// Every vertex must be a MapVertex here, because any other IVertex makes the
					// cast throw.
					foreach (MapVertex v in vertices) {
						xmean += v.X;
						ymean += v.Y;
						zmean += v.Z;
					}
				
					// For example, vertices (0,0), (3,0) and (0,3) give the midpoint (1,1,0).
					midPoint = new Point(xmean/3, ymean/3, zmean/3);
				}

				return midPoint;
			}
		}

		// From ITriangle implementation
		public IVertex[] Vertices {
			get {	return vertices;	}
		}

		// From ITriangle implementation
		bool[] ITriangle.BoundingEdges {
			get {	return boundingEdges;	}
		}

	}

}
