/*
 * Cloneable file name settings; Save has an overload without a section name, while Load always
 * takes one.
 */
namespace DocumentCapture
{
    using System;

    public interface IFileNameSetting : ICloneable
    {
        void Save(string fileName);

        void Save(string fileName, string sectionName);
        
        void Load(string fileName, string sectionName);
    }
}
