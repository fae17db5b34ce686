/*
 * The barcode job-separation filter (OBR: optical barcode recognition). The runner loads it by name
 * from OBRFilter.dll beside DocumentCapture.Core.dll, sets the barcode types and the search area
 * through SetFilterProperty, and reads every barcode found on a page as one property whose "Text"
 * is the barcode's content. The target area is given in inches and is turned into pixels with the
 * page's resolution. Barcodes are read with ZXing.Net.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ZXing;

namespace Mivolix.Imaging.Filter
{
    //Barcode reader filter
    public class OBRFilter : IImageFilter
    {
        #region Custom definition of filter parameters
        public static string Prop_DetectAllArea = "DetectAllArea_Enabled";
        public static string Prop_TargetArea = "TargetArea";
        public static string Prop_AllType = "AllType_Enabled";
        #endregion

        #region local variable
        //Barcode types of each enable key
        private static readonly Dictionary<string, BarcodeFormat[]> s_formats = new Dictionary<string, BarcodeFormat[]>
        {
            { "CODABAR_Enabled", new BarcodeFormat[] { BarcodeFormat.CODABAR } },
            { "CODE128_Enabled", new BarcodeFormat[] { BarcodeFormat.CODE_128 } },
            { "CODE39_Enabled", new BarcodeFormat[] { BarcodeFormat.CODE_39 } },
            { "ITF_Enabled", new BarcodeFormat[] { BarcodeFormat.ITF } },
            { "PDF417_Enabled", new BarcodeFormat[] { BarcodeFormat.PDF_417 } },
            { "QR_Enabled", new BarcodeFormat[] { BarcodeFormat.QR_CODE } },
            { "UPC_Enabled", new BarcodeFormat[] { BarcodeFormat.UPC_A, BarcodeFormat.UPC_E } },
        };

        //Enable key of each barcode type set to true
        private List<string> m_enabledTypes = new List<string>();
        private bool m_allType;
        private bool m_detectAllArea = true;
        private global::DocumentCapture.Core.DcRectangleF m_targetRectangle;

        //Barcodes found on the last page
        private List<IImageProperty> m_properties = new List<IImageProperty>();
        #endregion

        #region IImageFilter member
        //Filter ID (GUID text)
        public virtual Guid Id
        {
            get { return new Guid("{6B0F2C1E-3A57-4D8B-9E41-7C2D5F0A8B13}"); }
        }

        //Suspend the filter process
        public virtual void Cancel()
        {
        }

        public virtual event ProgressChangedEventHandler ProgressChanged;

        //The number of barcodes found on the last page
        public virtual int PropertyCount
        {
            get { return m_properties.Count; }
        }

        public virtual IImageProperty GetProperty(int index)
        {
            return m_properties[index];
        }

        //Set a filter property; a value of another type leaves the setting as it was
        public virtual void SetFilterProperty(string key, object value)
        {
            try
            {
                if (Prop_DetectAllArea.Equals(key))
                {
                    m_detectAllArea = (bool)value;
                }
                if (Prop_TargetArea.Equals(key))
                {
                    m_targetRectangle = (global::DocumentCapture.Core.DcRectangleF)value;
                }
                if (Prop_AllType.Equals(key))
                {
                    m_allType = (bool)value;
                }
                if (s_formats.ContainsKey(key))
                {
                    m_enabledTypes.Remove(key);
                    if ((bool)value)
                    {
                        m_enabledTypes.Add(key);
                    }
                }
            }
            catch (InvalidCastException)
            {
            }
        }

        //Read the barcodes of the page or of the target area
        public virtual void ProcessImage(Bitmap bmp)
        {
            m_properties.Clear();

            List<BarcodeFormat> formats = new List<BarcodeFormat>();
            foreach (KeyValuePair<string, BarcodeFormat[]> pair in s_formats)
            {
                if (m_allType || m_enabledTypes.Contains(pair.Key))
                {
                    formats.AddRange(pair.Value);
                }
            }

            Rectangle area = new Rectangle(0, 0, bmp.Width, bmp.Height);
            if (!m_detectAllArea)
            {
                area.Intersect(Rectangle.Round(new RectangleF(
                    (float)(m_targetRectangle.X * bmp.HorizontalResolution), (float)(m_targetRectangle.Y * bmp.VerticalResolution),
                    (float)(m_targetRectangle.Width * bmp.HorizontalResolution), (float)(m_targetRectangle.Height * bmp.VerticalResolution))));
            }
            if (formats.Count == 0 || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            Result[] results;
            using (Bitmap region = new Bitmap(area.Width, area.Height))
            {
                using (Graphics graphics = Graphics.FromImage(region))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(bmp, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
                }
                BarcodeReader reader = new BarcodeReader();
                reader.Options.PossibleFormats = formats;
                reader.Options.TryHarder = true;
                results = reader.DecodeMultiple(region);
            }

            if (results != null)
            {
                foreach (Result result in results)
                {
                    m_properties.Add(new OBRProperty(result.Text));
                }
            }

            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(100, null));
            }
        }
        #endregion
    }

    //One barcode found on the page
    public class OBRProperty : IImageProperty
    {
        private string m_text;

        public OBRProperty(string text)
        {
            m_text = text;
        }

        //"Text" gives the barcode's content; other keys give null
        public virtual object GetData(string keyName)
        {
            if (string.Compare("Text", keyName) == 0)
            {
                return m_text;
            }
            return null;
        }
    }
}
