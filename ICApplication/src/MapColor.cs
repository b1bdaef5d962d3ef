namespace ICApplication {
    /// <summary>
    /// This class provides a datatype for representing a rgb color.values are a number between 0 and 1.
    /// </summary>
    public class MapColor {
        #region fields
        /// <summary>
        /// Transparency of the color. 1 means it has no transparency at all; 0 means the color is not visible.
        /// </summary>
        protected float alpha = 0;
        /// <summary>
        /// Red rgb component of the color.
        /// </summary>
        protected float red = 0;
        /// <summary>
        /// Green rgb component of the color.
        /// </summary>
        protected float green = 0;
        /// <summary>
        /// Blue rgb component of the color.
        /// </summary>
        protected float blue = 0;
        #endregion
        #region constructors
        /// <summary>
        /// Initializes a new instance with <see cref="red"/> = 0, <see cref="blue"/> = 0, and <see cref="green"/> = 0. 
        /// </summary>
        public MapColor() {
        }
        /// <summary>
        /// Initializes a new instance with the red, green and blue values set to the specified values and the
        /// alpha parameter set to 1, meaning it is not transparent.
        /// </summary>
        /// <param name="red">The red value of this color instance.</param>
        /// <param name="green">The green value of this color instance.</param>
        /// <param name="blue">The blue value of this color instance.</param>
        public MapColor(float red, float green, float blue) : this(red, green, blue, 1f) {
        }
        /// <summary>
        /// Initializes a new instance with the red, green and blue values set to the specified values.
        /// </summary>
        /// <param name="setRed">The red value of this color instance.</param>
        /// <param name="setGreen">The green value of this color instance.</param>
        /// <param name="setBlue">The blue value of this color instance.</param>
        /// <param name="setAlpha">The transparancy of this color instance.</param>
        public MapColor(float setRed, float setGreen, float setBlue, float setAlpha) {
            // Components are between 0 and 1, as used by the drawing code. Values outside that
            // range are stored without clamping.
            red = setRed;
            green = setGreen;
            blue = setBlue;
            alpha = setAlpha;
        }
        #endregion

        #region properties
        /// <summary>
        /// Each static property builds a new instance, so changing a returned colour never affects
        /// the others.
        /// </summary>
        public static MapColor RED {
            get { return new MapColor(1, 0, 0); }
        }
        public static MapColor GREEN {
            get { return new MapColor(0, 1, 0); }
        }
        public static MapColor BLUE {
            get { return new MapColor(0, 0, 1); }
        }
        public static MapColor YELLOW {
            get { return new MapColor(1, 1, 0); }
        }
        public static MapColor PURPLE {
            get { return new MapColor(1, 0, 1); }
        }
        public static MapColor CYAN {
            get { return new MapColor(0, 1, 1); }
        }
        public static MapColor WHITE {
            get { return new MapColor(1, 1, 1); }
        }
        public static MapColor BLACK {
            get { return new MapColor(0, 0, 0); }
        }
        public static MapColor GREY {
            get { return new MapColor(.5f, .5f, .5f); }
        }
        public static MapColor DARKRED {
            get { return new MapColor(.5f, 0, 0); }
        }
        public static MapColor DARKGREEN {
            get { return new MapColor(0, .5f, 0); }
        }
        public static MapColor DARKBLUE {
            get { return new MapColor(0, 0, .5f); }
        }
        public static MapColor DARKYELLOW {
            get { return new MapColor(.5f, .5f, 0); }
        }
        public static MapColor DARKPURPLE {
            get { return new MapColor(.5f, 0, .5f); }
        }
        public static MapColor DARKCYAN {
            get { return new MapColor(0, .5f, .5f); }
        }
        
        /// <summary>
        /// Gets or sets the transparency level of this color.
        /// </summary>
        public float Alpha {
            get { return alpha; }
            set { alpha = value; }
        }
        /// <summary>
        /// Gets or sets the red value of this color.  
        /// </summary>  
        public float Red {
            get { return red; }
            set { red = value; }
        }
        /// <summary>
        /// Gets or sets the green value of this color. 
        /// </summary>  
        public float Green {
            get { return green; }
            set { green = value; }
        }
        /// <summary>
        /// Gets or sets the blue value of this color. 
        /// </summary>  
        public float Blue {
            get { return blue; }
            set { blue = value; }
        }
        #endregion
    }
}
