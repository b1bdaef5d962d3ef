namespace ICApplication
{

	/// <summary>
	/// ITriangle implementation
	/// </summary>
	public class Triangle : ITriangle
	{
		// From ITriangle
		private IVertex[] vertices = new IVertex[3];
		/// <summary>
		/// Filled in place through the array by Triangulator.
		/// </summary>
		private bool[] boundingEdges = new bool[3];
		// Local stuff
		public Triangle() { }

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
