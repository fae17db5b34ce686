/*
 * The blank-page job-separation filter. The runner loads it by name from BlankPageFilter.dll beside
 * DocumentCapture.Core.dll and sets Prop_DetectionLevel to a BlankPageDetectionLevel value (0 Off,
 * 1 Low, 2 Middle, 3 High). A page counts as blank when its share of dark pixels, away from a thin
 * margin where scanners leave edge shadows, stays under the level's limit; the higher the level,
 * the more marks a page may carry and still count as blank. A blank page reports one property with
 * "Text" (that marks it as a separator); a page with content, or any page at Off, reports none.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Mivolix.Imaging.Filter
{
    //Blank page detection filter
    public class BlankPageFilter : IImageFilter
    {
        #region Custom definition of filter parameters
        public static string Prop_DetectionLevel = "Prop_DetectionLevel";
        #endregion

        #region local variable
        //Largest share of dark pixels a blank page may have, by detection level (Off, Low, Middle, High)
        private static readonly double[] s_maxDarkRatio = { -1.0, 0.001, 0.005, 0.01 };

        //Share of the width and height left out on each side
        private const double MarginRatio = 0.05;

        //Pixels darker than this luminance count as marks
        private const int DarkLuminance = 128;

        private int m_detectionLevel = 1;
        private bool m_isBlank;
        #endregion

        #region IImageFilter member
        //Filter ID (GUID text)
        public virtual Guid Id
        {
            get { return new Guid("{0E7A4D92-5C1B-4F63-A8D0-2B9E6F3C4A71}"); }
        }

        //Suspend the filter process
        public virtual void Cancel()
        {
        }

        public virtual event ProgressChangedEventHandler ProgressChanged;

        //One property when the last page was blank, else none
        public virtual int PropertyCount
        {
            get { return m_isBlank ? 1 : 0; }
        }

        public virtual IImageProperty GetProperty(int index)
        {
            return m_isBlank ? new BlankPageProperty() : null;
        }

        //Set a filter property; a value of another type leaves the setting as it was
        public virtual void SetFilterProperty(string key, object value)
        {
            try
            {
                if (Prop_DetectionLevel.Equals(key))
                {
                    m_detectionLevel = (int)value;
                }
            }
            catch (InvalidCastException)
            {
            }
        }

        //Decide whether the page is blank
        public virtual void ProcessImage(Bitmap bmp)
        {
            m_isBlank = false;
            if (m_detectionLevel <= 0 || m_detectionLevel >= s_maxDarkRatio.Length)
            {
                return;
            }

            int marginX = (int)(bmp.Width * MarginRatio);
            int marginY = (int)(bmp.Height * MarginRatio);
            Rectangle area = new Rectangle(marginX, marginY, bmp.Width - 2 * marginX, bmp.Height - 2 * marginY);
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            int[] pixels = new int[area.Width * area.Height];
            using (Bitmap region = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(region))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(bmp, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
                }
                BitmapData data = region.LockBits(new Rectangle(0, 0, area.Width, area.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < area.Height; y++)
                    {
                        Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * area.Width, area.Width);
                    }
                }
                finally
                {
                    region.UnlockBits(data);
                }
            }

            long darkCount = 0;
            foreach (int pixel in pixels)
            {
                int luminance = (299 * ((pixel >> 16) & 0xFF) + 587 * ((pixel >> 8) & 0xFF) + 114 * (pixel & 0xFF)) / 1000;
                if (luminance < DarkLuminance)
                {
                    darkCount++;
                }
            }
            m_isBlank = darkCount <= pixels.Length * s_maxDarkRatio[m_detectionLevel];

            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(100, null));
            }
        }
        #endregion
    }

    //The finding of a blank page
    public class BlankPageProperty : IImageProperty
    {
        //"Text" gives an empty text, which marks the page; other keys give null
        public virtual object GetData(string keyName)
        {
            if (string.Compare("Text", keyName) == 0)
            {
                return string.Empty;
            }
            return null;
        }
    }
}
