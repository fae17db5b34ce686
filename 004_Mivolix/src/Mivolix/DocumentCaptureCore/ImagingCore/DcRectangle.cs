/*
 * Pixel position and rectangle of a recognition result, as the OCR filter reports them through
 * OCRProperty ("Rectangle", "DetectedArea"). Both are value types, so a copy can be moved freely.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    //Point of a pixel on the page
    public struct DcPoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    //Rectangle in pixels, given by its upper-left corner and its size
    public struct DcRectangle
    {
        public DcPoint Location { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public static DcRectangle Empty { get { return new DcRectangle(); } }
    }
}
