/*
 * The recognition half of OcrAbFilter: ProcessImage reads the text of the page, or of the target
 * area when DetectAllArea is off, with the tesseract OCR engine (its command line, English data),
 * limited to the enabled character types. The target area is given in inches and is turned into
 * pixels with the page's resolution. A page where nothing is read reports no property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    public partial class OcrAbFilter
    {
        //Characters of each character type, handed to the engine as its whitelist
        private const string NumericCharacters = "0123456789";
        private const string SmallAlphabetCharacters = "abcdefghijklmnopqrstuvwxyz";
        private const string CapitalAlphabetCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string SymbolCharacters = "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~";

        //Recognize the text of the page or of the target area
        public virtual void ProcessImage(Bitmap bmp)
        {
            m_isProcessed = false;
            m_text = string.Empty;
            m_rcDetect = DcRectangle.Empty;

            Rectangle area = new Rectangle(0, 0, bmp.Width, bmp.Height);
            if (!m_detectAllArea)
            {
                area.Intersect(Rectangle.Round(new RectangleF(
                    (float)(m_targetRectangle.X * bmp.HorizontalResolution), (float)(m_targetRectangle.Y * bmp.VerticalResolution),
                    (float)(m_targetRectangle.Width * bmp.HorizontalResolution), (float)(m_targetRectangle.Height * bmp.VerticalResolution))));
            }
            if (area.Width <= 0 || area.Height <= 0)
            {
                return;
            }

            string imageFile = Path.GetTempFileName();
            string configFile = Path.GetTempFileName();
            try
            {
                using (Bitmap region = new Bitmap(area.Width, area.Height))
                {
                    region.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
                    using (Graphics graphics = Graphics.FromImage(region))
                    {
                        graphics.Clear(Color.White);
                        graphics.DrawImage(bmp, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
                    }
                    region.Save(imageFile, ImageFormat.Png);
                }

                string whitelist = string.Empty;
                if (!m_allCharacterType)
                {
                    whitelist += m_numericEnabled ? NumericCharacters : string.Empty;
                    whitelist += m_smallAlphabetEnabled ? SmallAlphabetCharacters : string.Empty;
                    whitelist += m_capitalAlphabetEnabled ? CapitalAlphabetCharacters : string.Empty;
                    whitelist += m_symbolAlphabetEnabled ? SymbolCharacters : string.Empty;
                }
                File.WriteAllText(configFile, whitelist.Length > 0 ? "tessedit_char_whitelist " + whitelist + "\n" : string.Empty);

                ProcessStartInfo startInfo = new ProcessStartInfo("tesseract",
                    string.Format("\"{0}\" stdout -l eng --dpi {1} \"{2}\"", imageFile, (int)bmp.HorizontalResolution, configFile));
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                using (Process process = Process.Start(startInfo))
                {
                    process.BeginErrorReadLine();
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    m_text = string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            finally
            {
                File.Delete(imageFile);
                File.Delete(configFile);
            }

            m_rcDetect = new DcRectangle { Location = new DcPoint { X = area.X, Y = area.Y }, Width = area.Width, Height = area.Height };
            m_isProcessed = (m_text.Length > 0);
            raise_ProgressChanged(this, new ProgressChangedEventArgs(100, null));
        }
    }
}
