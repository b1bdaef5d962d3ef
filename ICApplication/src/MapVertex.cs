using System;
using System.Threading;
using System.Collections;

namespace ICApplication
{
	/// <summary>
	/// A simple primitive vertex
	/// </summary>
	public class MapVertex : IComparable, IVertex
	{
		private EventHandler vertexChanged = null;
		public event EventHandler VertexChanged {
			add { vertexChanged += value; }
			remove { vertexChanged -= value; }
		}

		/// <summary>
		/// Shared NaN vertex; NaN never compares equal, so Empty never equals any vertex, itself
		/// included.
		/// </summary>
		private static readonly ReadonlyMapVertex empty = new ReadonlyMapVertex(float.NaN, float.NaN);
		public static ReadonlyMapVertex Empty {
			get { return empty; }
		}

		private float x, y;
		public float X {
			get { return x; }
			// Setting X or Y leaves the cached hashcode unchanged, so a vertex moved while stored
			// in a Hashtable can no longer be found.
			set { if (x != value) { x = value; OnVertexChanged(); }  }
		}
		public float Y {
			get { return y; }
			set { if (y != value) { y = value; OnVertexChanged(); }  }
		}

		private int hashcode = -1;
		private SortedList belongsto = new SortedList();

		public float Z {
			get { return 0; }
		}

		public SortedList BelongsTo {
			get { return this.belongsto; }
		}


		Hashtable inTriangles = new Hashtable();
		public Hashtable InTriangles {
			get { return this.inTriangles; }
		}


		public MapVertex(float setX, float setY) {
			x = setX;
			y = setY;
			// quick-cache the hashcode because it removes a lot of processor time in next hashtable lookups
			// we only have 1.000.000 x-y resolution which is ok for GIS
			this.hashcode = (int)(x * 1000000) ^ (int)y;
		}

		public MapVertex(MapVertex clone) {
			x = clone.x;
			y = clone.y;
			// quick-cache the hashcode because it removes a lot of processor time in next hashtable lookups
			// we only have 1.000.000 x-y resolution which is ok for GIS
			this.hashcode = (int)(x * 1000000) ^ (int)y;
		}

		public override int GetHashCode() {
			return this.hashcode;
		}


		public void UseInTriangle(MapTriangle triangle) {
			if (triangle != null) {
				// Stores the offset from this vertex to the triangle's midpoint; adding the same
				// triangle twice throws.
				IVertex diff = new Point(triangle.MidPoint.X - this.X, triangle.MidPoint.Y - this.Y, triangle.MidPoint.Z - this.Z);
				this.inTriangles.Add(triangle, diff);
			}
		}


		/// <summary>
		/// Orders by X, then Y; a null or non-MapVertex argument throws.
		/// </summary>
		public int CompareTo(object obj) { // IComparable compare() method => allows Hashcodes and ordering based on X/Y
			if (X < (obj as MapVertex).X) return -1;
			else if (X == (obj as MapVertex).X) {
				if (Y == (obj as MapVertex).Y) return 0;
				else if (Y < (obj as MapVertex).Y) return -1;
			}
			return +1;
		}

		public override bool Equals(object obj) {
			return (obj is MapVertex && this.CompareTo(obj) == 0);
		}

		/// <summary>
		/// Increments atomically, so concurrent callers each get a distinct value; first value is
		/// 1.
		/// </summary>
		private static int globalHashIndex = 0;
		public static int GetNextGlobalHashIndex() {
			return Interlocked.Increment(ref globalHashIndex);
		}

		protected virtual void OnVertexChanged() {
			if (vertexChanged != null) vertexChanged(this, EventArgs.Empty);
		}

	}

}
