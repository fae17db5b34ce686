/*
 * The encoder factory that the runner's FileEncodeManager loads from ImageEncoder.dll by the name
 * Mivolix.Imaging.IO.FileEncoderFactory. CreateEncoder gives one encoder per output run for the
 * file type; CreateEncoderUI gives the format's settings with their defaults (the keys the server
 * writes into a job's per-format settings), which the manager overwrites with the stored values
 * and hands to the encoder as its "FormatSettings" property. BMP (FileType.Clipboard) has none.
 */
using System;
using System.Collections.Generic;

namespace Mivolix.Imaging.IO
{
    public class FileEncoderFactory : IFileEncoderFactory
    {
        /// <summary>
        /// Any file type not listed below, not only FileType.Clipboard, falls to a BmpEncoder, so
        /// this method never returns null for an unknown type. CreateEncoderUI returns null
        /// instead.
        /// </summary>
        public IFileEncoder CreateEncoder(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Jpeg:
                    return new JpegEncoder();
                case FileType.Pdf:
                    return new PdfEncoder();
                case FileType.SingleTiff:
                    // The boolean is all that separates the single-page and multi-page TIFF cases
                    // here.
                    return new TiffEncoder(false);
                case FileType.MultiTiff:
                    return new TiffEncoder(true);
                default:
                    return new BmpEncoder();
            }
        }

        /// <summary>
        /// Each call builds a new settings object, so when a caller overwrites values they do not
        /// carry over into later calls.
        /// </summary>
        public IFileEncoderUI CreateEncoderUI(FileType fileType)
        {
            FileEncoderSettings settings = new FileEncoderSettings();
            switch (fileType)
            {
                case FileType.Jpeg:
                    // Keys are kept in the order they are set. For JPEG, Count is 3 and GetKey(0)
                    // returns JpegEncoder.QualityKey.
                    settings.SetValue(JpegEncoder.QualityKey, 84);
                    settings.SetValue("IsProgressive", false);
                    settings.SetValue("HasEmbedICCProfile", false);
                    break;
                case FileType.SingleTiff:
                case FileType.MultiTiff:
                    settings.SetValue("HasEmbedICCProfile", false);
                    settings.SetValue(TiffEncoder.BWCompressionKey, 1);
                    settings.SetValue(TiffEncoder.ColorCompressionKey, 1);
                    settings.SetValue("ByteOrder", 18761);
                    settings.SetValue("Quality", 84);
                    break;
                case FileType.Pdf:
                    settings.SetValue("AutoRotate", false);
                    settings.SetValue(PdfEncoder.CreateAllKey, true);
                    settings.SetValue("IsPdfA", false);
                    settings.SetValue(PdfEncoder.IsDenyEditKey, false);
                    settings.SetValue(PdfEncoder.IsDenyPrintKey, false);
                    settings.SetValue(PdfEncoder.OpenPasswordKey, string.Empty);
                    settings.SetValue(PdfEncoder.PrivilegesPasswordKey, string.Empty);
                    settings.SetValue("HasSearchText", false);
                    settings.SetValue("PaperOrientation", 0);
                    settings.SetValue("MarginUnit", 0);
                    settings.SetValue(PdfEncoder.CompressionKey, PdfEncoder.CompressionDct);
                    settings.SetValue(PdfEncoder.MaxPageNumberKey, 1);
                    break;
                // BMP and every other unlisted type get null rather than an empty settings object,
                // so callers must check for null.
                default:
                    return null;
            }
            return new FileEncoderUI(settings);
        }

        /// <summary>
        /// A format's settings: the keys keep the order in which they were first set.
        /// </summary>
        private class FileEncoderSettings : IFileEncoderSettings
        {
            /// <summary>
            /// keys and values always hold the same set of names. keys gives the index order for
            /// GetKey, and values gives the lookup.
            /// </summary>
            private List<string> keys = new List<string>();
            private Dictionary<string, object> values = new Dictionary<string, object>();

            public int Count
            {
                get
                {
                    return keys.Count;
                }
            }

            public string GetKey(int index)
            {
                // An index outside 0 to Count-1 throws the List's ArgumentOutOfRangeException.
                return keys[index];
            }

            public object GetValue(string key)
            {
                object value;
                // For a key that was never set, TryGetValue leaves value null, so the method
                // returns null rather than throwing.
                values.TryGetValue(key, out value);
                return value;
            }

            public void SetValue(string key, object value)
            {
                // Setting a key again replaces its value but keeps its first position. For
                // example, setting "Quality" twice leaves Count unchanged.
                if (!values.ContainsKey(key))
                {
                    keys.Add(key);
                }
                values[key] = value;
            }
        }

        private class FileEncoderUI : IFileEncoderUI
        {
            public FileEncoderUI(IFileEncoderSettings settings)
            {
                // The settings object is stored as given, not copied, so later SetValue calls on
                // it show through Settings.
                Settings = settings;
            }

            public IFileEncoderSettings Settings { get; private set; }
        }
    }
}
