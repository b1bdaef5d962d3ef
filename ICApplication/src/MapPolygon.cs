using System;
using System.Collections;

namespace ICApplication {
    /// <summary>
    /// This class represents a polygon (or a contour) in the map.
    /// </summary>
    /// <remarks>This polygon is part of a <see cref="MapArea"/>.</remarks>
    public class MapPolygon : IComparable, ICollection, IContour {
        /// <summary>
        /// A counter for the polygons, to give them a unique number
        /// </summary>
        protected static int polygonCounter = 0;
        /// <summary>
        /// A shared placeholder polygon with no area that reports no vertices.
        /// </summary>
        public static ReadonlyMapPolygon Empty {
            get { return empty; }
        }
        static readonly ReadonlyMapPolygon empty = new ReadonlyMapPolygon(null);

        #region constructors
        /// <summary>
        /// Numbers come from a global counter, so each new polygon gets the next free number.
        /// </summary>
        public MapPolygon(MapArea setMapArea) : 
            this(setMapArea, ++polygonCounter) {
        }
        #endregion

        #region events
        public event EventHandler PolygonChanged;
        #endregion

        #region fields
        /// <summary>
        /// The vertices of this polygon.
        /// </summary>
        protected ArrayList vertices = new ArrayList();
        /// <summary>
        /// The minimum vertex in this polygon.
        /// </summary>
        protected MapVertex minimum = MapVertex.Empty;
        /// <summary>
        /// The maximum vertex in this polygon.
        /// </summary>
        protected MapVertex maximum = MapVertex.Empty;
        /// <summary>
        /// To whch maps this polygon belongs.
        /// </summary>
        protected SortedList belongsto = new SortedList();

        /// <summary>
        /// The expanse of this polygon.
        /// </summary>
        protected float expanse = -1;
        /// <summary>
        /// The unique number of this polygon.
        /// </summary>
        protected int polygonNumber = -1;
        /// <summary>
        /// The area of which this polygon is a part of.
        /// </summary>
        protected MapArea mapArea = null;
        /// <summary>
        /// The triangles of this polygon.
        /// </summary>
        protected ArrayList triangles = null;
        #endregion

        #region constructors

        /// <summary>
        /// Initialize this polygon.
        /// </summary>
        /// <param name="setMapArea">The <see cref="MapArea"/> to whcih this polygon belongs.</param>
        /// <param name="setPolygonNumber">The number of this polygon.</param>
        public MapPolygon(MapArea setMapArea, int setPolygonNumber) {
            polygonNumber = setPolygonNumber;
            mapArea = setMapArea;
            // A polygon registers itself with its area on construction. It must have its number
            // before this, because the area uses it as the key.
            if(Area != null)
                Area.AddPolygon(this);
        }
        /// <summary>
        /// Initialize this polygon.
        /// </summary>
        /// <param name="setMapArea">The <see cref="MapArea"/> to which this polygon belongs.</param>
        /// <param name="addVertices">The vertices to add to this polygon.</param>
        public MapPolygon(MapArea setMapArea, IList addVertices) : 
            this(setMapArea, ++polygonCounter, addVertices) {
        }
        /// <summary>
        /// Initialize this polygon.
        /// </summary>
        /// <param name="setMapArea">The <see cref="MapArea"/> to which this polygon belongs.</param>
        /// <param name="setPolygonNumber">The number of this polygon.</param>
        /// <param name="addVertices">The vertices to add to this polygon.</param>
        public MapPolygon(MapArea setMapArea, int setPolygonNumber, IList addVertices) : 
            this(setMapArea, setPolygonNumber) {
            AddVertices(addVertices);
        }
        #endregion

        /// <summary>
        /// Deconstruct this polygon, and remove it from the mapArea to which it belongs.
        /// </summary>
        ~MapPolygon() {
            if(Area != null)
                Area.RemovePolygon(this);
        }

        #region public methods
        /// <summary>
        /// Add vertices to this MapPolygon.
        /// </summary>
        /// <param name="addVertices">Vertices can be either MapVertices, or DictionaryEntries.
        /// <see cref="AddVertex"/></param>
        public void AddVertices(IList addVertices) {
            if(addVertices == null)
                return;
            if(addVertices.Count == 0)
                return;
            // Dictionary input supplies vertices as keys, unlike RemoveVertices, which reads
            // values.
            if(addVertices[0] is DictionaryEntry || addVertices.GetEnumerator() is IDictionaryEnumerator) {//DictionaryEntries
                foreach(DictionaryEntry entry in addVertices)
                    AddVertex(entry.Key as MapVertex);
            }
            else {//must be MapVertices
                foreach(MapVertex vertex in addVertices)
                    AddVertex(vertex);
            }
        }
        /// <summary>
        /// Add vertex to the polygon.
        /// </summary>
        /// <param name="vertex">The vertex to add.</param>
        public void AddVertex(MapVertex vertex) {
            // Coordinates are shared through the pool, so the stored vertex may be an existing
            // instance rather than the argument.
            vertex = MapVertexPool.Instance.Get(vertex);
            vertices.Add(vertex);
            expanse = -1;
            ClearTriangles();
            triangles = null;
            // The extents are widened in place. The first vertex copies into new instances so that
            // later widening never moves a pooled vertex; extents reset by a change are left to be
            // recalculated from all vertices.
            if(minimum != MapVertex.Empty) {
                if(vertex.X < minimum.X) minimum.X = vertex.X;
                if(vertex.Y < minimum.Y) minimum.Y = vertex.Y;
                if(vertex.X > maximum.X) maximum.X = vertex.X;
                if(vertex.Y > maximum.Y) maximum.Y = vertex.Y;
            }
            else if(vertices.Count == 1) {
                minimum = new MapVertex(vertex);
                maximum = new MapVertex(vertex);
            }
            if(!vertex.BelongsTo.Contains(PolygonNumber))
                vertex.BelongsTo.Add(PolygonNumber, this);
            // Each call adds another handler, so adding the same vertex twice makes one change
            // fire twice.
            vertex.VertexChanged += new EventHandler(DoVertexChanged);
        }
        /// <summary>
        /// Add a vertex with coordinates to the polygon. If no vertex with these coordinates exists in this polygon, a new vertex is created
        /// and added. Otherwise, the existing vertex will be used.
        /// </summary>
        /// <param name="x">x-coordinate of the vertex.</param>
        /// <param name="y">y-coordinate of the vertex.</param>
        public void AddVertex(float x, float y) {
            MapVertex vertex = new MapVertex(x, y);
            AddVertex(vertex);
        }
        /// <summary>
        /// Remove vertices from the polygon.
        /// </summary>
        /// <param name="vertices">Vertices can either be <see cref="MapVertex"/>es, or DictionaryEntries.
        /// <see cref="RemoveVertex"/></param>
        public void RemoveVertices(IList vertices) {
            if(vertices == null)
                return;
            if(vertices.Count == 0)
                return;
            if(vertices[0] is DictionaryEntry || vertices.GetEnumerator() is IDictionaryEnumerator) {//DictionaryEntries
                ArrayList toRemove = new ArrayList(vertices);
                foreach(DictionaryEntry entry in toRemove)
                    RemoveVertex(entry.Value as MapVertex);
                toRemove.Clear();
            }
            else {//must be MapVertices
                ArrayList toRemove = new ArrayList(vertices);
                foreach(MapVertex vertex in toRemove)
                    RemoveVertex(vertex);
                toRemove.Clear();
            }
        }
        /// <summary>
        /// Remove vertex from the polygon.
        /// </summary>
        /// <param name="vertex">The vertex to remove.</param>
        public void RemoveVertex(MapVertex vertex) {
            // The event fires only if the vertex was in this polygon. Pool release and
            // unsubscribing happen in either case.
            if(vertices.Contains(vertex)) {
                vertices.Remove(vertex);
                OnPolygonChanged();
            }
            if(vertex.BelongsTo.Contains(PolygonNumber))
                vertex.BelongsTo.Remove(PolygonNumber);
            vertex.VertexChanged -= new EventHandler(DoVertexChanged);
            MapVertexPool.Instance.Remove(vertex);
        }
        public bool HasVertex(MapVertex vertex) {
            return vertices.Contains(vertex);
        }
        /// <summary>
        /// Tesselate this polygon by dividing it in triangles.
        /// </summary>
        public void Tesselate() {
            Triangulator tria = new Triangulator();
            ArrayList contours = new ArrayList();
            contours.Add(this);
            // The triangle list is reused in place, so references to Triangles stay valid across
            // tesselation until a change of shape drops the list.
            if(triangles != null) triangles.Clear(); else triangles = new ArrayList();
            tria.FromContoursToTriangles(contours, triangles);
            for(int counter = 0; counter < triangles.Count; counter++) {
                // The triangles returned by the triangulator are replaced by MapTriangle wrappers,
                // and each vertex is linked to its triangle.
                triangles[counter] = new MapTriangle(triangles[counter] as ITriangle, this);
                foreach(MapVertex vertex in (triangles[counter] as MapTriangle).Vertices) {
                    vertex.UseInTriangle(triangles[counter] as MapTriangle);
                }
            }
            contours = null;
        }
        /// <summary>
        /// Drops the triangles, also from their vertices, without tesselating a polygon that has
        /// none yet.
        /// </summary>
        public void ClearTriangles() {
            if(triangles == null)
                return;
            foreach(MapTriangle triangle in triangles)
                foreach(MapVertex vertex in triangle.Vertices)
                    vertex.InTriangles.Remove(triangle);
            triangles.Clear();
        }
        public int GetTriangleCount() {
            return Triangles.Count;
        }
        public MapVertex this[int index] {
            get { return (MapVertex)vertices[index]; }
            set {
                // The old vertex is released as in RemoveVertex and the new one registered as in
                // AddVertex.
                MapVertex vertex = (MapVertex)vertices[index];
                if(vertex.BelongsTo.Contains(PolygonNumber))
                    vertex.BelongsTo.Remove(PolygonNumber);
                vertex.VertexChanged -= new EventHandler(DoVertexChanged);
                MapVertexPool.Instance.Remove(vertex);
                vertex = MapVertexPool.Instance.Get(value);
                vertices[index] = vertex;
                if(!vertex.BelongsTo.Contains(PolygonNumber))
                    vertex.BelongsTo.Add(PolygonNumber, this);
                vertex.VertexChanged += new EventHandler(DoVertexChanged);
                OnPolygonChanged();
            }
        }
        #endregion

        #region properties
        public MapVertex Minimum {
            get {
                if(minimum == MapVertex.Empty)
                    CalcMinimumMaximum();
                return minimum;
            }
        }
        public MapVertex Maximum {
            get {
                if(minimum == MapVertex.Empty)
                    CalcMinimumMaximum();
                return maximum;
            }
        }
        public SortedList BelongsTo {
            get { return belongsto; }
        }
        /// <summary>
        /// The number that represents this polygon.
        /// </summary>
        public int PolygonNumber {
            get { return polygonNumber; }
        }
        /// <summary>
        /// The area to which this polygon belongs.
        /// </summary>
        public MapArea Area {
            get { return mapArea; }
            set { mapArea = value; }
        }
        /// <summary>
        /// The expanse of this polygon.
        /// </summary>
        public float Expanse {
            get {
                if(expanse < 0)
                    CalcExpanse();
                return expanse;
            }
        }
        /// <summary>
        /// The vertices in this polygon. All functions of <see cref="ICollection"/> are also available.
        /// </summary>
        public ICollection Vertices {
            get { return vertices; }
        }
        /// <summary>
        /// The triangles of this polygon. When needed, this polygon will be tesselated to get the triangles.
        /// </summary>
        public IList Triangles {
            // Reading this tesselates the polygon if it has not been done yet, which can be slow.
            get {
                if(triangles == null)
                    Tesselate();
                return triangles;
            }
        }
        #endregion

        #region collection
        public bool IsSynchronized { get { return this.vertices.IsSynchronized; } }
        public Int32 Count { get { return this.vertices.Count; } }
        public void CopyTo(Array array, Int32 index) { this.vertices.CopyTo(array, index); }
        public Object SyncRoot { get { return this.vertices.SyncRoot; } }
        #endregion
        #region IEnumerable
        public IEnumerator GetEnumerator() { return this.vertices.GetEnumerator(); }
        #endregion
        #region IComparable
        /// <summary>
        /// Ordering and equality use only the polygon number. A non-polygon argument to CompareTo
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(Object obj) {
            if(this.PolygonNumber == (obj as MapPolygon).PolygonNumber)
                return 0;
            else if(this.PolygonNumber < (obj as MapPolygon).PolygonNumber)
                return -1;
            else
                return 1;
        }
        #endregion
        public override bool Equals(object obj) {
            return obj is MapPolygon && CompareTo(obj) == 0;
        }
        protected virtual void OnPolygonChanged() {
            expanse = -1;
            minimum = MapVertex.Empty;
            maximum = MapVertex.Empty;
            ClearTriangles();
            triangles = null;
            if(PolygonChanged != null)
                PolygonChanged(this, EventArgs.Empty);
        }
        private void CalcMinimumMaximum() {
            if(vertices.Count > 0) {
                minimum = new MapVertex((MapVertex)vertices[0]);
                maximum = new MapVertex((MapVertex)vertices[0]);
                foreach(MapVertex vertex in vertices) {
                    if(vertex.X < minimum.X) minimum.X = vertex.X;
                    if(vertex.Y < minimum.Y) minimum.Y = vertex.Y;
                    if(vertex.X > maximum.X) maximum.X = vertex.X;
                    if(vertex.Y > maximum.Y) maximum.Y = vertex.Y;
                }
            }
        }
        /// <summary>
        /// The shoelace formula in trapezoid form. The absolute value makes the result independent
        /// of winding. For example the unit square gives 1.
        /// </summary>
        private void CalcExpanse() {
            expanse = 0;
            int counter = 0;
            MapVertex nextvertex;
            IList toScan = vertices;
            foreach(MapVertex vertex in toScan) {
                if(counter < toScan.Count-1)
                    nextvertex = (MapVertex)toScan[counter+1];
                else
                    nextvertex = (MapVertex)toScan[0];
                expanse += 0.5f*(vertex.X+nextvertex.X)*(nextvertex.Y-vertex.Y);
                counter++;
            }
            // A polygon with fewer than three vertices gives 0.
            expanse = Math.Abs(expanse);
        }
        private void DoVertexChanged(Object sender, EventArgs args) {
            OnPolygonChanged();
        }
    }
}
