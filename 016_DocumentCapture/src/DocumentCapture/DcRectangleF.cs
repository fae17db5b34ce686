/*
 * A plain floating-point rectangle value made of an upper-left corner plus a width and height,
 * with no checks and no derived edges. Because it is a struct, it is copied on assignment, so
 * setting a property on a copy leaves the original unchanged.
 */
namespace DocumentCapture
{
    /// <summary>
    /// Stores a set of four floating-point numbers that represent the location and size of a rectangle.
    /// </summary>
    public struct DcRectangleF
    {
        /// <summary>
        /// Coordinate X.
        /// </summary>
        private float x;
        /// <summary>
        /// Coordinate Y.
        /// </summary>
        private float y;
        /// <summary>
        /// Width.
        /// </summary>
        private float width;
        /// <summary>
        /// Height.
        /// </summary>
        private float height;
        /// <summary>
        /// Initializes a new instance of the DcRectangleF structure with the specified location and size.
        /// </summary>
        /// <param name="x">Coordinate X.</param>
        /// <param name="y">Coordinate Y.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public DcRectangleF(float x, float y, float width, float height)
        {
            // Values are stored as given, and negative or zero sizes are accepted.
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
        /// <summary>
        /// Gets or sets the width of this DcRectangle.
        /// </summary>
        public float Width
        {
            get
            {
                return width;
            }

            set
            {
                // Changing the width keeps X fixed, so only the right edge moves.
                width = value;
            }
        }
        /// <summary>
        /// Gets or sets the height of this DcRectangle structure.
        /// </summary>
        public float Height
        {
            get
            {
                return height;
            }

            set
            {
                // Changing the height keeps Y fixed, so only the bottom edge moves.
                height = value;
            }
        }
        /// <summary>
        /// Gets or sets the x-coordinate of the upper-left corner of this DcRectangleF structure.
        /// </summary>
        public float X
        {
            get
            {
                return x;
            }

            set
            {
                // Changing X keeps the width, so the whole rectangle shifts sideways.
                x = value;
            }
        }
        /// <summary>
        /// Gets or sets the y-coordinate of the upper-left corner of this DcRectangle structure.
        /// </summary>
        public float Y
        {
            get
            {
                return y;
            }

            set
            {
                // Changing Y keeps the height, so the whole rectangle shifts vertically.
                y = value;
            }
        }
        /// <summary>
        /// Gets a DcRectangleF structure value.
        /// </summary>
        public static DcRectangleF Empty
        {
            get
            {
                // Each read returns a new all-zero rectangle whose fields equal those of
                // default(DcRectangleF).
                return new DcRectangleF(0, 0, 0, 0);
            }
        }
    }
}
