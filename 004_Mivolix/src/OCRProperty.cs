/*
 * Holds one OCR result: the recognized text, cut to a maximum length when built, and the detection
 * rectangle. GetData hands these out by key, and can also give the rectangle as four corner
 * points.
 */
using DcRect = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle;
using DcPt = Mivolix.DocumentCaptureCore.ImagingCore.DcPoint;
using Mivolix.Imaging.Filter;

//Filter property output
public class OCRProperty : IImageProperty
{
    private string m_text;
    private DcRect m_rcDetect;

    public OCRProperty(string text, Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle rcDetect, int nMaxLength)
    {
        m_text = text;

        int iLength = 0;
        if (text.Length < nMaxLength)
        {
            iLength = m_text.Length;
        }
        else
        {
            iLength = nMaxLength;
        }
        // Both branches above give the same length, so the text is cut to at most nMaxLength
        // characters; a zero or negative limit gives an empty string. Example: "ABCDE" with limit
        // 3 becomes "ABC". The text must not be null.
        int length = (iLength > 0) ? ((m_text.Length < nMaxLength) ? m_text.Length : nMaxLength) : 0;
        m_text = m_text.Substring(0, length);

        m_rcDetect = rcDetect;
    }


    #region implement of IImageProperty/////
    public virtual object GetData(string keyName)
    {
        // Keys are compared case-sensitively; any other key falls through to null.
        if (string.Compare("Text", keyName) == 0)
        {
            return m_text;
        }
        else if (string.Compare("Rectangle", keyName) == 0)
        {
            return m_rcDetect;
        }
        else if (string.Compare("DetectedArea", keyName) == 0)
        {
			DcPt point1 = m_rcDetect.Location;

			DcPt point2 = m_rcDetect.Location;
			point2.X = point2.X + m_rcDetect.Width;

			DcPt point3 = m_rcDetect.Location;
			point3.X = point3.X + m_rcDetect.Width;
			point3.Y = point3.Y + m_rcDetect.Height;

			DcPt point4 = m_rcDetect.Location;
			point4.Y = point4.Y + m_rcDetect.Height;

			// Example: location (10,20), width 30, height 5 gives (10,20), (40,20), (40,25),
			// (10,25).
			DcPt[] pArray = new DcPt[4];
			pArray[0] = point1;
			pArray[1] = point2;
			pArray[2] = point3;
			pArray[3] = point4;

			return pArray;
        }

        //Unused data. Return null.
        return null;
    }
    #endregion
}//public class OCRProperty : IImageProperty
