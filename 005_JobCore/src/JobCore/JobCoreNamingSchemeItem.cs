/*
 * Declares the contracts for filter and file name settings that save to and load from a named
 * section of a file, for an indexed image database with per-image properties, and for the callback
 * that returns a FileNameCreationMode during saving.
 */
using System;
using System.Drawing;

namespace JobCore
{
    public interface IFileNameSetting : ICloneable
    {
        void Save(string fileName);

        void Save(string fileName, string sectionName);

        void Load(string fileName, string sectionName);
    }

    public interface IImageFilterSetting : ICloneable
    {
        Mivolix.Imaging.Filter.IImageFilter CreateFilter();

        /// <summary>
        /// Used as a lookup key; the job runner finds a blank page filter in job separation by this
        /// id.
        /// </summary>
        Guid TypeId { get; }

        void Save(string fileName, string sectionName);

        void Load(string fileName, string sectionName);
    }

    public interface IImageDatabaseLock : IDisposable
    {
        void Lock();

        void Unlock();
    }

    public interface IImageDatabase
    {
        /// <summary>
        /// The job runner stores the keys "IsBlank" and "Duplex.Backside" here, both as bool
        /// values.
        /// </summary>
        void SetImageProperty(int index, string keyword, object value);

        object GetImageProperty(int index, string keyword);

        void ClearAllImageProperties();

        int ItemCount { get; }

        Image GetImage(int imageIndex);

        Size GetImageSize(int imageIndex);

        float GetResolutionX(int imageIndex);

        float GetResolutionY(int imageIndex);
    }

    public delegate FileNameCreationMode FileNameRequiredDelegate();
}
