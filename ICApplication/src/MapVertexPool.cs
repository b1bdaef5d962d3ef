/*
 * Interns MapVertex objects by coordinate so that equal x/y pairs share one instance. The
 * hashtable is keyed on the vertex itself, so lookups depend on MapVertex's cached hash code and
 * on its Equals, which compares X and Y.
 */
using System.Collections;

namespace ICApplication
{
	public class MapVertexPool
	{
		private static MapVertexPool instance = new MapVertexPool();
		Hashtable vertices = new Hashtable(100000);

		/// <summary>
		/// The constructor is public, so separate pools can exist besides Instance.
		/// </summary>
		public MapVertexPool() {}

		// use as we respect the Singleton pattern
		public static MapVertexPool Instance {
			get { return instance; }
		}

		/// <summary>
		/// Returns the pooled vertex with equal X and Y. If there is none, the argument itself
		/// becomes the pooled instance, so callers must keep the returned reference and not their
		/// own.
		/// </summary>
		public MapVertex Get(MapVertex vertex) {
			MapVertex returnedvertex = vertices[vertex] as MapVertex;
			if (returnedvertex == null) { // not found, need to add
				returnedvertex = vertex;
				vertices.Add(returnedvertex, returnedvertex);
			}
			return returnedvertex;
		}

		public MapVertex Get(float x, float y) {
			MapVertex vertex = new MapVertex(x, y);
			return this.Get(vertex) ;
		}

		/// <summary>
		/// Does nothing when no equal vertex is pooled.
		/// </summary>
		public void Remove(MapVertex vertex) {
			MapVertex returnedvertex = vertices[vertex] as MapVertex;
			if (returnedvertex != null) {
				vertices.Remove(returnedvertex);
			}
		}

		public void Remove(float x, float y) {
			this.Remove(new MapVertex(x, y));
		}

		public ICollection Vertices {
			get {
				return vertices.Keys;
			}
		}

	}

}
