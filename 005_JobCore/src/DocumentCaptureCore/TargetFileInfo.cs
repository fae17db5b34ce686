/*
 * Carries a file path plus optional named string properties for the IFileInfo interface.
 */
using System.Collections.Generic;
using Mivolix.Action;

namespace DocumentCaptureCore
{
    public class TargetFileInfo : IFileInfo
    {
        string fileName;

        public string FileName { get { return fileName; } }

        /// <summary>
        /// Stays null until the first SetProperty call creates it.
        /// </summary>
        Dictionary<string, object> propDict;

        public TargetFileInfo(string file)
        {
            this.fileName = file;
        }

        public object GetProperty(string name)
        {
            // Returns null both for a name never set and when no property has been set at all.
            if (propDict != null && propDict.ContainsKey(name))
            {
                return propDict[name];
            }
            return null;
        }

        public void SetProperty(string key, string value)
        {
            if (propDict == null)
            {
                propDict = new Dictionary<string, object>();
            }
            // Setting an existing key replaces its value.
            propDict[key] = value;
        }

    }
}
