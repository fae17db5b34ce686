/*
 * Cloneable naming scheme element persisted into a named IniDocument section; TypeId identifies
 * its kind and IsDirectory is a per-element flag.
 */
namespace DocumentCapture
{
    using System;

    public interface INamingSchemeItem : ICloneable
    {
        bool IsDirectory { get; }

        Guid TypeId { get; }

        void Save(IniDocument document, string sectionName);

        void Load(IniDocument document, string sectionName);
    }
}
