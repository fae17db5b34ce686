/*
 * The common part of the encoders. AddFile queues the pages of one run in order. Save cuts them
 * into output files (one page per file, or a run's pages per file for multi-page formats), asks
 * the name generator for each file's name by the index of its first page in the run, skips the
 * file when the name is empty, adds the extension, encodes the pages in memory and writes the
 * file, then records its full path in the store. Progress goes from 0 to 100 over the run's pages.
 * Cancel stops before the next file. A page that the format cannot hold raises an IOException
 * whose Source is "Format Error"; a full disk raises one whose Source is "Disk Full". The bitmaps
 * belong to the image files and are never disposed here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mivolix.Imaging.IO
{
    internal abstract class ImageFileEncoder : IFileEncoder
    {
        /// <summary>
        /// Windows error codes ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL, carried in the low word
        /// of an IOException's HResult (Mono maps ENOSPC to them too).
        /// </summary>
        private const int ErrorHandleDiskFull = 39;
        private const int ErrorDiskFull = 112;

        protected List<IImageFile> files = new List<IImageFile>();
        private bool cancelRequested = false;

        /// <summary>
        /// The format's settings from the "FormatSettings" property; null leaves every default.
        /// </summary>
        private IFileEncoderSettings formatSettings;

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// File extension with its dot, as SaveSetting.GetFileExtension gives it for the format.
        /// </summary>
        protected abstract string Extension { get; }

        /// <summary>
        /// Number of pages written into one file; 1 for single-page formats.
        /// </summary>
        protected virtual int PagesPerFile
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Encodes the pages first .. first + count - 1 into the stream.
        /// </summary>
        protected abstract void Encode(Stream stream, int first, int count);

        public void AddFile(IImageFile imageFile)
        {
            files.Add(imageFile);
        }

        public void Cancel()
        {
            cancelRequested = true;
        }

        /// <summary>
        /// "FormatSettings" takes the format's settings; other properties ("RegistryBase") are
        /// accepted and ignored.
        /// </summary>
        public void SetEncoderProperty(string name, object value)
        {
            if (name == "FormatSettings")
            {
                formatSettings = value as IFileEncoderSettings;
            }
        }

        public void Save(IFileNameGenerator fileNameGenerator, IFileNameStore fileNameStore)
        {
            int pagesPerFile = Math.Max(1, PagesPerFile);
            for (int first = 0; first < files.Count; first += pagesPerFile)
            {
                if (cancelRequested)
                {
                    break;
                }
                int count = Math.Min(pagesPerFile, files.Count - first);
                string fileName = fileNameGenerator.CreateFileName(first);
                if (string.IsNullOrEmpty(fileName))
                {
                    ReportProgress(first + count - 1, null);
                    continue;
                }
                fileName += Extension;
                WriteFile(fileName, first, count);
                fileNameStore.AddFileName(fileName);
            }
        }

        private void WriteFile(string fileName, int first, int count)
        {
            byte[] data;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Encode(stream, first, count);
                    data = stream.ToArray();
                }
            }
            catch (Exception e)
            {
                IOException formatError = new IOException(e.Message, e);
                formatError.Source = "Format Error";
                throw formatError;
            }

            try
            {
                File.WriteAllBytes(fileName, data);
            }
            catch (IOException e)
            {
                int code = e.HResult & 0xFFFF;
                if (code == ErrorDiskFull || code == ErrorHandleDiskFull)
                {
                    e.Source = "Disk Full";
                }
                throw;
            }
        }

        /// <summary>
        /// Reports the share of the run's pages done once the page at pageIndex is encoded.
        /// </summary>
        protected void ReportProgress(int pageIndex, string fileName)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs((pageIndex + 1) * 100 / files.Count, fileName));
            }
        }

        /// <summary>
        /// The setting's value when it is set with the expected type, else the default.
        /// </summary>
        protected T GetSetting<T>(string key, T defaultValue)
        {
            object value = formatSettings != null ? formatSettings.GetValue(key) : null;
            return value is T ? (T)value : defaultValue;
        }

        protected static bool IsBlackAndWhite(Bitmap bitmap)
        {
            return bitmap.PixelFormat == PixelFormat.Format1bppIndexed;
        }

        protected static ImageCodecInfo GetCodec(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            throw new NotSupportedException(format.ToString());
        }
    }
}
