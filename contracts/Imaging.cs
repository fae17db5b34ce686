/*
 * The image filter contract (job separation: barcode, OCR, blank page, fixed page count) and the
 * file encoder contract of ImageEncoder.dll. Filters and the encoder factory are loaded by name from
 * the runner's folder.
 */
namespace Mivolix.Imaging.Filter
{
    using System;
    using System.ComponentModel;
    using System.Drawing;

    public interface IImageFilter
    {
        Guid Id { get; }
        int PropertyCount { get; }
        event ProgressChangedEventHandler ProgressChanged;
        void SetFilterProperty(string name, object value);

        /// <summary>
        /// Examines one page; what is found is read afterwards through GetProperty.
        /// </summary>
        void ProcessImage(Bitmap image);
        IImageProperty GetProperty(int index);
        void Cancel();
    }

    /// <summary>
    /// One finding of a filter; "Text" gives the recognised text.
    /// </summary>
    public interface IImageProperty
    {
        object GetData(string name);
    }
}

namespace Mivolix.Imaging.IO
{
    using System.ComponentModel;
    using System.Drawing;

    public enum FileType
    {
        Clipboard,
        Jpeg,
        Pdf,
        SingleTiff,
        MultiTiff,
    }

    public interface IImageFile
    {
        string FileName { get; }

        /// <summary>
        /// The page's bitmap; it belongs to the image file and is not disposed by the caller.
        /// </summary>
        Bitmap GetBitmap();
        object GetProperty(string name);
    }

    /// <summary>
    /// Gives the path, without extension, of the file that starts at the given page of a run, or ""
    /// when the file is not to be saved.
    /// </summary>
    public interface IFileNameGenerator
    {
        string CreateFileName(int pageIndex);
    }

    public interface IFileNameStore
    {
        void AddFileName(string fileName);
    }

    public interface IFileEncoder
    {
        event ProgressChangedEventHandler ProgressChanged;
        void AddFile(IImageFile imageFile);
        void SetEncoderProperty(string name, object value);

        /// <summary>
        /// Writes the added pages; an IOException whose Source is "Disk Full" or "Format Error" tells
        /// the caller why.
        /// </summary>
        void Save(IFileNameGenerator fileNameGenerator, IFileNameStore fileNameStore);
        void Cancel();
    }

    /// <summary>
    /// The per-format settings of an encoder, by key; values are int, bool or string.
    /// </summary>
    public interface IFileEncoderSettings
    {
        int Count { get; }
        string GetKey(int index);
        object GetValue(string key);
        void SetValue(string key, object value);
    }

    public interface IFileEncoderUI
    {
        IFileEncoderSettings Settings { get; }
    }

    public interface IFileEncoderFactory
    {
        IFileEncoder CreateEncoder(FileType fileType);

        /// <summary>
        /// Returns the settings of the format, or null when it has none.
        /// </summary>
        IFileEncoderUI CreateEncoderUI(FileType fileType);
    }
}
