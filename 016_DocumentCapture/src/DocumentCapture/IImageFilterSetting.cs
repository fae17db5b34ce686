/*
 * Cloneable filter parameters that build an IImageFilter, identified by TypeId, and saved to or
 * loaded from a named section of a file.
 */
namespace DocumentCapture
{
    using System;
    using Mivolix.Imaging.Filter;

    public interface IImageFilterSetting : ICloneable
    {
        IImageFilter CreateFilter();

        Guid TypeId { get; }

        void Save(string fileName, string sectionName);

        void Load(string fileName, string sectionName);
    }
}
