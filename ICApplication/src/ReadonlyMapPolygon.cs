/*
 * Gives MapPolygon an inert variant: mutating methods do nothing and queries return empty values,
 * zero or null. MapPolygon.Empty is one such instance, with no area. Because these members are
 * declared with new, they apply only when called through a ReadonlyMapPolygon reference.
 */
using System;
using System.Collections;

namespace ICApplication {
	public class ReadonlyMapPolygon : MapPolygon {
		/// <summary>
		/// Takes the next number from the counter shared with MapPolygon.
		/// </summary>
		public ReadonlyMapPolygon(MapArea setMapArea) : 
			this(setMapArea, ++polygonCounter) {
		}

		public ReadonlyMapPolygon(MapArea setMapArea, int setPolygonNumber) : 
			base(setMapArea, setPolygonNumber) {
		}

		public new void AddVertices(IList vertices) {
		}

		public new void AddVertex(MapVertex vertex) {
		}

		public new void AddVertex(float x, float y) {
		}

		public new void RemoveVertices(IList vertices) {
		}

		public new void RemoveVertex(MapVertex vertex) {
		}

		MapVertex this[int index] {
			get { return MapVertex.Empty; }
		}
		MapVertex Minimum {
			get { return MapVertex.Empty; }
		}
		MapVertex Maximum {
			get { return MapVertex.Empty; }
		}
		SortedList BelongsTo {
			get { return null; }
		}

		#region collection
		public bool IsSynchronized { get { return true; } }
		public Int32 Count { get { return 0; } }
		public void CopyTo(Array array, Int32 index) { }
		public Object SyncRoot { get { return null; } }
		#endregion
		#region IEnumerable
		public IEnumerator GetEnumerator() { return null; }
		#endregion
		bool VerticesChanged {
			get { return false; }
		}
	}
}
