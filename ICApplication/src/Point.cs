namespace ICApplication
{

	/// <summary>
	/// IVertex implementation
	/// </summary>
	public class Point : IVertex
	{
		public float x, y, z;

		// accessors and properties as specified by IVertex
		public Point() {}
		/// <summary>
		/// Plain mutable point used for midpoints and offsets, not pooled.
		/// </summary>
		public Point(float setX, float setY, float setZ) {
			x = setX;
			y = setY;
			z = setZ;
		}
		
		// From IVertex implementation: accessors & properties
		public float X {
			get {  return x; }
			set {  x = value; }
		}

		public float Y {
			get {  return y; }
			set {  y = value; }
		}

		public float Z {
			get {  return z; }
			set {  z = value; }
		}

	}

}
