/*
 * Writes queued images as PNG files. AddFile collects the images in order. Save asks the name
 * generator for a name by index, adds .png, writes the file, reports progress and records the name
 * in the store. Cancel sets a flag that is checked before each page, so saving stops at the next
 * page. A page that throws is skipped and its name is not recorded.
 */
using System;
using System.Collections.Generic;
using Mivolix.Imaging.IO;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing;

namespace JobCore
{
    class PngEncoder : IFileEncoder
    {
        private List<IImageFile> files = new List<IImageFile>();
        bool cancelRequested = false;
        #region IFileEncoder メンバ

        public void AddFile(IImageFile imageFile)
        {
            files.Add(imageFile);
        }

        public void Cancel()
        {
            cancelRequested = true;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            for (int i = 0; i < files.Count; ++i)
            {
                string saveFileName = nameSource.CreateFileName(i);
                try
                {
                    if (cancelRequested)
                    {
                        break;
                    }
                    Bitmap bmp = files[i].GetBitmap();
                    saveFileName += ".png";
                    bmp.Save(saveFileName, ImageFormat.Png);
                    if (ProgressChanged != null)
                    {
                        // Progress is reported after each page is written. Example: four files
                        // give 0, 25, 50 and 75, so no 100% report is ever sent.
                        ProgressChanged(null, new ProgressChangedEventArgs(i * 100 / files.Count, saveFileName));
                    }
                    nameStore.AddFileName(saveFileName);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Encoder properties are accepted and ignored.
        /// </summary>
        public void SetEncoderProperty(string key, object value)
        {
        }

        #endregion
    }
}
