/*
 * Value types for a rectangle with double fields and a size with float properties. As structs they
 * are copied on assignment, and their Empty members return all-zero values.
 */
using System;

namespace DocumentCapture.Core
{
    /// <summary>
    /// Rectangle with Double property instead of Int
    /// </summary>
    public struct DcRectangleF
    {
        private double x;
        private double y;
        private double width;
        private double height;

        public DcRectangleF(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
        public double Width { get { return width; } set { width = value; } }
        public double Height { get { return height; } set { height = value; } }
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public static DcRectangleF Empty { get { return new DcRectangleF(0, 0, 0, 0); } }
    }

    public struct DcSizeF
    {
        /// <summary>
        /// Never assigned, so it keeps the default zero width and height that Empty returns.
        /// </summary>
        private static DcSizeF szEmpty;

        /// <summary>
        /// The call to this() is needed so that the auto-property backing fields are assigned
        /// before the setters run, as C# requires in struct constructors.
        /// </summary>
        public DcSizeF(float width, float height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public float Height { get;set; }

        public float Width { get; set; }

        public static DcSizeF Empty
        {
            get
            {
                return szEmpty;
            }
        }
    }
}
