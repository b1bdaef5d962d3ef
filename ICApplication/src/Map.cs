/*
 * Keeps a map's areas and polygons in sorted lists keyed by their numbers, and caches figures
 * derived from them: extents, total expanse, and average and maximum area expanse and influence. A
 * cached figure of -1, or extents equal to MapVertex.Empty, means the figure is recomputed on the
 * next property read. Adding areas or polygons widens or resets these caches. Every removal goes
 * through RemovePolygon, whose OnMapChanged resets extents and expanse figures and raises
 * MapChanged. Tesselate triangulates the polygons in number order, tracking progress and an abort
 * flag, and SetState clears triangles when a finished map goes back to untesselated.
 */
using System;
using System.Collections;

namespace ICApplication {
    public class Map {
        #region public enums

        /// <summary>
        /// Tesselating and FinishedTesselation are set by Tesselate; the other states reach the map
        /// only through callers of SetState.
        /// </summary>
        public enum States {
            NotTesselated,
            WaitingForTesselation,
            Tesselating,
            FinishedTesselation
        }
        #endregion

        #region public events

        /// <summary>
        /// Raised by OnMapChanged after the caches are reset, which happens on every polygon
        /// removal.
        /// </summary>
        public event EventHandler MapChanged;
        #endregion

        #region protected fields

        //sorted list of areas
        protected SortedList areas = new SortedList();
        //sorted list of polygons
        protected SortedList polygons = new SortedList();
        //did polygons change?
        protected bool polygonsChanged = false;

        //minimum and maximum of map.
        protected MapVertex minimum = MapVertex.Empty;
        protected MapVertex maximum = MapVertex.Empty;
        /// <summary>
        /// -1 marks the figure as not yet computed; the properties below recompute any negative
        /// value.
        /// </summary>
        protected float expanse = -1;
        protected float averageExpanse = -1;
        protected float averageAreaInfluence = -1;
        protected float maxAreaExpanse = -1;
        protected float maxAreaInfluence = -1;

        protected IMapReader mapReader = null;

        /// <summary>
        /// Reset to zero at the start of each Tesselate run and raised after each polygon.
        /// </summary>
        protected int polygonsTesselated = 0;
        /// <summary>
        /// Checked after each polygon in Tesselate, which resets it to false at its start, so an
        /// abort requested before a run begins has no effect.
        /// </summary>
        protected bool isAbortTesselating = false;

        /// <summary>
        /// Changed only through SetState, which Tesselate calls at its start and end.
        /// </summary>
        protected States state = States.NotTesselated;

        #endregion

        #region constructors

        /// <summary>
        /// Initialize this map.
        /// </summary>
        public Map() {
        }
        /// <summary>
        /// Initialize a map with polygons.
        /// </summary>
        /// <param name="addPolygons">The polygons to initialize this map with.</param>
        public Map(IList addPolygons) {
            // The list may hold MapPolygons or DictionaryEntries whose values are polygons, as
            // AddPolygons accepts.
            AddPolygons(addPolygons);
        }
        #endregion

        #region public methods

        public void SetState(States newState) {
            // Switches on the current state: only the move from FinishedTesselation to
            // NotTesselated drops every polygon's triangles, also from their vertices; any other
            // move just stores the new state.
            switch(state) {
                case States.FinishedTesselation:
                    if(newState == States.NotTesselated)
                        foreach(MapPolygon polygon in polygons.Values)
                            polygon.ClearTriangles();
                    state = newState;
                    break;
                default:
                    state = newState;
                    break;
            }
        }
        /// <summary>
        /// Clear all polygons and areas.
        /// </summary>
        public void Clear() {
            // Copied first because RemoveArea removes entries from areas, which would break
            // enumeration of the live list.
            ArrayList toClear = new ArrayList(areas);
            foreach(DictionaryEntry entry in toClear)
                RemoveArea(entry.Value as MapArea);
            toClear.Clear();
            // Figures cached for the old areas (the average after the last removal divides by
            // zero) must not carry over to areas added later.
            expanse = averageExpanse = maxAreaExpanse = averageAreaInfluence = maxAreaInfluence = -1;
        }
        /// <summary>
        /// Add an area.
        /// </summary>
        /// <param name="area">The area to add.</param>
        public void AddArea(MapArea area) {
            // An area number already present keeps its existing area, but the given area's
            // polygons are still added to the map below.
            if(!areas.Contains(area.AreaNumber))
                areas.Add(area.AreaNumber, area);
            // A MapArea enumerates as a sorted list, so AddPolygons takes its DictionaryEntry
            // branch.
            AddPolygons(area);
            // All five figures are reset, influence included, since a new area changes the sums
            // and averages.
            expanse = averageExpanse = maxAreaExpanse = averageAreaInfluence = maxAreaInfluence = -1;
        }
        /// <summary>
        /// Remove an area.
        /// </summary>
        /// <param name="area">The area to remove.</param>
        public void RemoveArea(MapArea area) {
            // The total and the area's expanse are captured before the polygons go, because
            // removing them resets the caches through OnMapChanged and the area's own.
            float oldExpanse = -1;
            float areaExpanse = area.Expanse;
            // A positive expanse means the total is cached; only then is it adjusted below instead
            // of being left for recalculation.
            if(expanse > 0)
                oldExpanse = Expanse;
            RemovePolygons(area);
            // RemovePolygons has stripped each polygon's vertices and dropped it from the map;
            // this loop detaches each from the area, setting its Area to null. The copy is needed
            // because the area's own list shrinks during the loop.
            ArrayList toClear = new ArrayList(area);
            foreach(DictionaryEntry entry in toClear)
                area.RemovePolygon(entry.Value as MapPolygon);
            toClear.Clear();
            areas.Remove(area.AreaNumber);
            if(oldExpanse > 0) {
                // Example: a cached total of 30 and a removed area of 10 leave 20, and with 2
                // areas left the average becomes 10.
                expanse = oldExpanse - areaExpanse;
                averageExpanse = expanse / areas.Count;
                if(maxAreaExpanse == areaExpanse)//we deleted max; need to recalc
                    maxAreaExpanse = -1;
            }
        }
        /// <summary>
        /// Remove an area by its number.
        /// </summary>
        /// <param name="areaNumber">The number of the area that is to be removed.</param>
        public void RemoveArea(int areaNumber) {
            // An unknown number does nothing.
            if(areas.ContainsKey(areaNumber))
                RemoveArea(areas.GetByIndex(areas.IndexOfKey(areaNumber)) as MapArea);
        }
        /// <summary>
        /// Add polygons to this map.
        /// </summary>
        /// <param name="addPolygons">The polygons to add.</param>
        public void AddPolygons(IList addPolygons) {
            if(addPolygons == null)
                return;
            if(addPolygons.Count == 0)
                return;
            // Lists that enumerate as dictionaries, such as a MapArea or the sorted list from
            // Polygons, yield DictionaryEntries whose Value is the polygon; any other list must
            // hold MapPolygons, or the cast in the loop throws InvalidCastException.
            if(addPolygons[0] is DictionaryEntry || addPolygons.GetEnumerator() is IDictionaryEnumerator) {//DictionaryEntries
                foreach(DictionaryEntry entry in addPolygons)
                    AddPolygon(entry.Value as MapPolygon);
            }
            else {//must be MapPolygons
                foreach(MapPolygon polygon in addPolygons)
                    AddPolygon(polygon);
            }
        }
        /// <summary>
        /// Add a polygon to this map.
        /// </summary>
        /// <param name="polygon">The polygon to add.</param>
        public void AddPolygon(MapPolygon polygon) {
            // The first polygon sets the extents. Later polygons only widen them; extents reset by a
            // change are left to be recalculated from all polygons.
            if(minimum == MapVertex.Empty && polygons.Count == 0) {
                minimum = new MapVertex(polygon.Minimum);
                maximum = new MapVertex(polygon.Maximum);
            }
            else if(minimum != MapVertex.Empty) {
                if(polygon.Minimum.X < minimum.X) minimum.X = polygon.Minimum.X;
                if(polygon.Minimum.Y < minimum.Y) minimum.Y = polygon.Minimum.Y;
                if(polygon.Maximum.X > maximum.X) maximum.X = polygon.Maximum.X;
                if(polygon.Maximum.Y > maximum.Y) maximum.Y = polygon.Maximum.Y;
            }
            // The extents above are widened even for a polygon number already present; only a new
            // number is stored, linked back to this map and made to reset the expanse figures.
            if(!polygons.Contains(polygon.PolygonNumber)) {
                polygons.Add(polygon.PolygonNumber, polygon);
                if(!polygon.BelongsTo.Contains(this))
                    polygon.BelongsTo.Add(this, this);
                expanse = averageExpanse = maxAreaExpanse = -1;
            }
        }
        /// <summary>
        /// Remove polygons from this map.
        /// </summary>
        /// <param name="polygons">The polygons to remove.</param>
        public void RemovePolygons(IList polygons) {
            if(polygons == null)
                return;
            if(polygons.Count == 0)
                return;
            // Here polygons is the parameter, not the field. The list is copied before removal
            // because it may be this map's own Polygons list, which RemovePolygon shrinks.
            if(polygons[0] is DictionaryEntry || polygons.GetEnumerator() is IDictionaryEnumerator) {//DictionaryEntries
                ArrayList toRemove = new ArrayList(polygons);
                foreach(DictionaryEntry entry in toRemove)
                    RemovePolygon(entry.Value as MapPolygon);
                toRemove.Clear();
            }
            else {//must be MapPolygons
                ArrayList toRemove = new ArrayList(polygons);
                foreach(MapPolygon polygon in toRemove)
                    RemovePolygon(polygon);
                toRemove.Clear();
            }
        }
        /// <summary>
        /// Remove a polygon from this map.
        /// </summary>
        /// <param name="polygon">The polygon to remove.</param>
        public void RemovePolygon(MapPolygon polygon) {
            // Removing a polygon from the map also strips all its vertices and removes each from
            // the vertex pool, leaving the polygon empty.
            polygon.RemoveVertices(new ArrayList(polygon));
            if(polygons.Contains(polygon.PolygonNumber))
                polygons.Remove(polygon.PolygonNumber);
            if(polygon.BelongsTo.Contains(this))
                polygon.BelongsTo.Remove(this);
            // Raised even when the polygon was not in this map.
            OnMapChanged();
        }
        /// <summary>
        /// Tesselate this map.
        /// </summary>
        public void Tesselate() {
            SetState(States.Tesselating);
            isAbortTesselating = false;
            polygonsTesselated = 0;
            // Polygons are processed in ascending number, and the abort flag is checked only after
            // each one, so the polygon in progress finishes. Example: with five polygons and an
            // abort during the third, PolygonsTesselated ends at 3.
            foreach(DictionaryEntry entry in polygons) {
                (entry.Value as MapPolygon).Tesselate();
                polygonsTesselated++;
                if(isAbortTesselating) {
                    break;
                }
            }
            // Reached on abort too, so State alone does not tell whether every polygon was
            // tesselated.
            SetState(States.FinishedTesselation);
        }
        public MapArea GetArea(int areaNumber) {
            MapArea result = null;
            // Returns null for an unknown number.
            if(areas.ContainsKey(areaNumber))
                result = areas.GetByIndex(areas.IndexOfKey(areaNumber)) as MapArea;
            return result;
        }
        public int GetTrianglesCount() {
            int result = 0;
            // Triangles tesselates any polygon whose triangle list is null, so counting can
            // trigger tesselation.
            foreach(MapPolygon polygon in polygons.Values)
                result += polygon.GetTriangleCount();
            return result;
        }
        public void AbortTesselating() {
            // Only sets the flag; a running Tesselate sees it after its current polygon.
            isAbortTesselating = true;
        }
        /// <summary>
        /// Resets the cached map average and maximum influence.
        /// </summary>
        public void EnableInfluenceValue(int valueIndex, float ratio) {
            averageAreaInfluence = -1;
            maxAreaInfluence = -1;
            // An area with no entry at valueIndex in its InfluenceValues throws, leaving the areas
            // before it in number order already updated.
            foreach(MapArea area in areas.Values)
                area.EnableInfluenceValue(valueIndex, ratio);
        }
        public int GetInfluenceValuesCount() {
            int result = 0;
            // Takes the count from the first area in number order; the result is 0 when there are
            // no areas.
            if(areas.Count > 0)
                foreach(MapArea area in areas.Values) {
                    result = area.InfluenceValues.Count;
                    break;
                }
            return result;
        }

        #endregion

        #region properties

        public States State {
            get { return state; }
        }
        /// <summary>
        /// The areas of this map.
        /// </summary>
        public ICollection Areas {
            get { return areas.Values; }
        }
        /// <summary>
        /// The polygons in this map.
        /// </summary>
        public ICollection Polygons {
            // Returns the sorted list itself, so enumerating it yields DictionaryEntries keyed by
            // polygon number, unlike Areas, which yields the areas.
            get { return polygons; }
        }
        /// <summary>
        /// The vertices in this map.
        /// </summary>
        public ICollection Vertices {
            // Served from the pool's single instance rather than gathered from this map's
            // polygons.
            get { return MapVertexPool.Instance.Vertices; }
        }
        public float AverageAreaExpanse {
            get { 
                if(averageExpanse < 0) 
                    CalcAvgAndMaxAreaExpanse();
                return averageExpanse; 
            }
        }
        public float MaxAreaExpanse {
            get { 
                // Computing the maximum also recomputes the average.
                if(maxAreaExpanse < 0) 
                    CalcAvgAndMaxAreaExpanse();
                return maxAreaExpanse; 
            }
        }
        public float AverageAreaInfluence {
            get {
                if(averageAreaInfluence < 0) 
                    CalcAvgAndMaxAreaInfluence();
                return averageAreaInfluence; 
            }
        }
        public float MaxAreaInfluence {
            get {
                if(maxAreaInfluence < 0) 
                    CalcAvgAndMaxAreaInfluence();
                return maxAreaInfluence; 
            }
        }
        public MapVertex Minimum {
            get {
                if(minimum == MapVertex.Empty)
                    CalcMinimumMaximum();
                return minimum;
            }
        }
        public MapVertex Maximum {
            get {
                // Maximum is recomputed only together with minimum, so both rely on minimum as the
                // marker.
                if(minimum == MapVertex.Empty)
                    CalcMinimumMaximum();
                return maximum;
            }
        }
        public float Expanse {
            get {
                if(expanse < 0)
                    CalcExpanse();
                return expanse;
            }
        }
        public int PolygonsTesselated {
            get { return polygonsTesselated; }
        }
        public bool IsTesselating {
            get { return State == States.Tesselating; }
        }
        #endregion
      
        #region protected methods

        /// <summary>
        /// Example: areas with influence 2, 6 and 4 give a sum of 12, an average of 4 and a maximum
        /// of 6. The maximum starts at 0, so it never drops below 0.
        /// </summary>
        protected void CalcAvgAndMaxAreaInfluence() {
            averageAreaInfluence = 0;
            maxAreaInfluence = 0;
            foreach(MapArea area in areas.Values) {
                averageAreaInfluence += area.InfluenceValue;
                if(area.InfluenceValue > maxAreaInfluence) maxAreaInfluence = area.InfluenceValue;
            }
            averageAreaInfluence /= areas.Count;
        }
        protected void CalcAvgAndMaxAreaExpanse() {
            // The total Expanse is spread over the areas: a total of 30 over 3 areas gives 10.
            averageExpanse = Expanse/areas.Count;
            maxAreaExpanse = 0;
            foreach(MapArea area in areas.Values) 
                if(area.Expanse > maxAreaExpanse) maxAreaExpanse = area.Expanse;
        }
        /// <summary>
        /// Resets extents and expanse figures but not the influence caches; an override that skips
        /// this call leaves those caches stale.
        /// </summary>
        protected virtual void OnMapChanged() {
            minimum = MapVertex.Empty;
            maximum = MapVertex.Empty;
            expanse = -1;
            averageExpanse = -1;
            maxAreaExpanse = -1;
            if(MapChanged != null)
                MapChanged(this, EventArgs.Empty);
        }
        private void CalcMinimumMaximum() {
            // Runs only when the first polygon has vertices; otherwise the extents stay Empty and
            // are recomputed on every read. Starting from the first polygon's first vertex means
            // widening needs no sentinel values.
            if(polygons.Count > 0 && (polygons.GetByIndex(0) as MapPolygon).Count > 0) {
                minimum = new MapVertex((polygons.GetByIndex(0) as MapPolygon)[0]);
                maximum = new MapVertex((polygons.GetByIndex(0) as MapPolygon)[0]);
                foreach(MapPolygon polygon in polygons.Values) {
                    foreach(MapVertex vertex in polygon) {
                        if(vertex.X < minimum.X) minimum.X = vertex.X;
                        if(vertex.Y < minimum.Y) minimum.Y = vertex.Y;
                        if(vertex.X > maximum.X) maximum.X = vertex.X;
                        if(vertex.Y > maximum.Y) maximum.Y = vertex.Y;
                    }
                }
            }
        }
        private void CalcExpanse() {
            expanse = 0;
            // Only areas are summed, each as the sum of its polygons' expanses, so polygons added
            // to the map outside any area do not count.
            foreach(DictionaryEntry entry in areas)
                expanse += (entry.Value as MapArea).Expanse;
        }
        private void DoPolygonChanged() {
            OnMapChanged();
        }
        #endregion
    }
}
