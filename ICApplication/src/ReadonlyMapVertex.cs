namespace ICApplication
{
	/// <summary>
	/// Hides X and Y setters only through this type; through a MapVertex reference they still can
	/// be set.
	/// </summary>
	public class ReadonlyMapVertex : MapVertex
	{
		public ReadonlyMapVertex(float setX, float setY) : base(setX, setY) {}

		// NOTE: We want a hidden property here!!
		public new float X {
			get { return base.X; }
			// no setter
		}

		// NOTE: We want a hidden property here!!
		public new float Y {
			get { return base.Y; }
			// no setter
		}

	}

}
