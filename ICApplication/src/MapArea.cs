using System;
using System.Collections;

namespace ICApplication {
    /// <summary>
    /// This class defines a province or an area of a map.
    /// </summary>
    public class MapArea : IList {
        #region fields
        /// <summary>
        /// Maximum of standard colors that can be accessed;
        /// </summary>
        static short maxStandardColors = 13;
        /// <summary>
        /// array of standard colors
        /// </summary>
        static MapColor[] standardColors = new MapColor[] {
            MapColor.RED, MapColor.YELLOW, MapColor.BLUE, 
            MapColor.CYAN, MapColor.PURPLE, MapColor.GREEN, 
            MapColor.GREY, MapColor.DARKRED, MapColor.DARKYELLOW, 
            MapColor.DARKBLUE, MapColor.DARKCYAN, MapColor.DARKPURPLE, 
            MapColor.DARKGREEN};

        /// <summary>
        /// A sorted arraylist containing the polygons in this area on their polygon number.
        /// </summary>
        protected SortedList polygons = new SortedList();
        /// <summary>
        /// The expanse of this area.
        /// </summary>
        protected float expanse = -1;

        /// <summary>
        /// Parallel lists: index i of useInfluenceValues is the ratio applied to
        /// influenceValues[i]. Index i of a disabled value holds 0.
        /// </summary>
        protected ArrayList influenceValues = new ArrayList();
        protected ArrayList useInfluenceValues = new ArrayList();
        protected ArrayList descriptions = new ArrayList();
        /// <summary>
        /// -1 marks the sum as not computed; NaN does the same for the weighted value.
        /// </summary>
        protected float influenceValue = -1;
        protected float weightedInfluenceValue = float.NaN;

        protected int areaNumber = -1;
        protected Map parent = null;
        protected MapColor color = null;
        #endregion
        #region constructors
        public MapArea(int setAreaNumber, Map setParent) {
            areaNumber = setAreaNumber;
            parent = setParent;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Add a polygon to this area.
        /// </summary>
        /// <param name="polygon">The polygon to add</param>
        public void AddPolygon(MapPolygon polygon) {
            // Adding a polygon resets the cached expanse, even when the number is already present.
            if(!polygons.Contains(polygon.PolygonNumber))
                polygons.Add(polygon.PolygonNumber, polygon);
            expanse = -1;
        }
        /// <summary>
        /// Remove a polygon from this area.
        /// </summary>
        /// <param name="polygon">The polygon to remove</param>
        public void RemovePolygon(MapPolygon polygon) {
            // Only detaches the polygon from this area when its number is found.
            if(polygons.Contains(polygon.PolygonNumber)) {
                polygons.Remove(polygon.PolygonNumber);
                polygon.Area = null;
                expanse = -1;
            }
        }

        /// <summary>
        /// Sets the ratio for one influence value, padding with 0 ratios up to the index. For
        /// example enabling index 2 on an empty list gives ratios 0, 0, ratio.
        /// </summary>
        public void EnableInfluenceValue(int valueIndex, float ratio) {
            // The index must be less than the number of influence values loaded into this area.
            if(valueIndex >= InfluenceValues.Count)
                throw new Exception("Trying to enable unknown influence-value!");
            while(useInfluenceValues.Count <= valueIndex)
                useInfluenceValues.Add(0.0f);
            useInfluenceValues[valueIndex] = ratio;
            influenceValue = -1;
            weightedInfluenceValue = float.NaN;
        }
        #endregion
        #region properties
        /// <summary>
        /// The influence values of this area.
        /// </summary>
        public IList InfluenceValues {
            get { return influenceValues; }
            set { influenceValues = new ArrayList(value); influenceValue = -1; weightedInfluenceValue = float.NaN; }
        }
        /// <summary>
        /// The expanse of this area.
        /// </summary>
        public float Expanse {
            get {
                if(expanse < 0)
                    CalcExpanse();
                return expanse;
            }
        }
        /// <summary>
        /// The unique number of this area.
        /// </summary>
        public int AreaNumber {
            get { return areaNumber; }
        }
        /// <summary>
        /// The influence-value of this area: its enabled influence values weighted by their ratios.
        /// </summary>
        public float InfluenceValue {
            get {
                if(influenceValue == -1) {
                    influenceValue = 0;
                    int counter = 0;
                    // Sum of value times ratio over the enabled indexes. For example values 10 and
                    // 20 with ratios 0.5 and 1 give 25. The values are cast to int, so they must
                    // be stored as boxed ints.
                    foreach(float ratio in useInfluenceValues) {
                        influenceValue += (int)influenceValues[counter] * (float)useInfluenceValues[counter];
                        counter++;
                    }
                }
                return influenceValue;
            }
        }
        /// <summary>
        /// The area's deviation from the expected influence for its size, scaled by the map's
        /// spread of influences. Cached until EnableInfluenceValue resets it.
        /// </summary>
        public float WeightedInfluenceValue {
            get {
                if(Single.IsNaN(weightedInfluenceValue)) {
                    float weight = 1;
                    // Expected influence is the map average per unit expanse times this area's
                    // expanse. For example an average influence of 50, an average expanse of 10
                    // and an expanse of 20 give 100. With influence 80 and a maximum of 70 the
                    // result is (100 - 80) / (70 - 50) = 1.
                    if(parent.MaxAreaInfluence - parent.AverageAreaInfluence > 0) {
                        double avgInfl = parent.AverageAreaInfluence;
                        double avgExp = parent.AverageAreaExpanse;
                        double ratio = avgInfl / avgExp;
                        ratio = ratio * Expanse;
                        ratio -= InfluenceValue;
                        ratio /= weight;
                        ratio /= parent.MaxAreaInfluence - parent.AverageAreaInfluence;
                        weightedInfluenceValue = (float)ratio;
                    }
                    else if(InfluenceValue == 0) weightedInfluenceValue = 0;
                    else if(parent.MaxAreaExpanse - parent.AverageAreaExpanse > 0) {
                        weightedInfluenceValue = (Expanse - parent.AverageAreaExpanse) / (weight * (parent.MaxAreaExpanse - parent.AverageAreaExpanse));
                    }
                    else weightedInfluenceValue = 0;
                }
                return weightedInfluenceValue;
            }
        }
        /// <summary>
        /// The colour cycles through the 13 standard colours by area number, so area 13 repeats
        /// area 0. A negative area number gives a negative index and throws.
        /// </summary>
        public MapColor Color {
            get {
                if(color == null)
                    color = standardColors[areaNumber % maxStandardColors];
                return color;
            }
        }
        public IList Descriptions {
            get { return descriptions; }
        }

        /// <summary>
        /// all functions of ICollection of the arraylist 'polygons' are available.
        /// please refer to that classes documentation.
        /// </summary>
        #region Collection
        public bool IsSynchronized { get { return this.polygons.IsSynchronized; } }
        public int Count { get { return this.polygons.Count; } }
        public void CopyTo(Array array, Int32 index) { this.polygons.CopyTo(array, index); }
        public Object SyncRoot { get { return this.polygons.SyncRoot; } }
        #endregion
        #region IEnumerable
        public IEnumerator GetEnumerator() { return this.polygons.GetEnumerator(); }
        #endregion
        #region Ilist
        public bool IsReadOnly { get { return this.polygons.IsReadOnly; } }
        public Object this[Int32 index] {
            get { return this.polygons.GetByIndex(index); }
            set { this.polygons.SetByIndex(index, value); }
        }
        public void RemoveAt(Int32 index) { this.polygons.RemoveAt(index); expanse = -1; }
        /// <summary>
        /// Insert replaces the value at the index rather than inserting, because the list is sorted
        /// by key.
        /// </summary>
        public void Insert(Int32 index, Object value) { this.polygons.SetByIndex(index, value); }
        public void Remove(Object value) { this.polygons.Remove(value); expanse = -1; }
        public bool Contains(Object value) { return this.polygons.Contains(value); }
        public void Clear() { this.polygons.Clear(); expanse = -1; }
        public Int32 IndexOf(Object value) { return this.polygons.IndexOfKey(value); }
        /// <summary>
        /// The object itself serves as the key, so it must be comparable with the other keys in the
        /// list.
        /// </summary>
        public Int32 Add(Object value) {
            this.polygons.Add(value, value);
            return this.polygons.IndexOfKey(value);
        }
        #endregion
        #region IList2
        public bool IsFixedSize { get { return this.polygons.IsFixedSize; } }
        #endregion
        #endregion

        /// <summary>
        /// The area expanse is the sum of its polygon expanses.
        /// </summary>
        private void CalcExpanse() {
            expanse = 0;
            foreach(DictionaryEntry entry in polygons)
                expanse += (entry.Value as MapPolygon).Expanse;
        }
    }
}
