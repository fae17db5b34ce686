/*
 * Describes one saved file handed to an action: a fixed file name plus an optional string-keyed
 * property bag, such as the RelativeDir value that the job runner sets.
 */
namespace DocumentCaptureCore
{
    using System;
    using System.Collections.Generic;
    using Mivolix.Action;

    /// <summary>
    /// Information of target file.
    /// </summary>
    public class TargetFileInfo : IFileInfo
    {
        /// <summary>
        /// Filename.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Property Dictionary.
        /// </summary>
        private Dictionary<string, object> propDict;
        /// <summary>
        /// Initializes a new instance of the TargetFileInfo class.
        /// </summary>
        /// <param name="file">Filename.</param>
        public TargetFileInfo(string file)
        {
            // The name is stored as given and cannot be changed afterwards.
            fileName = file;
        }
        /// <summary>
        /// Gets file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }
        /// <summary>
        /// Gets the value associated with the specified key. If no value can be found, return null.
        /// </summary>
        /// <param name="name">Property key.</param>
        /// <returns>Value.</returns>
        public object GetProperty(String name)
        {
            // The dictionary stays null until the first SetProperty call, so until then every
            // lookup returns null.
            if (propDict != null)
            {
                if (propDict.ContainsKey(name))
                {
                    return propDict[name];
                }
            }

            return null;
        }
        /// <summary>
        /// Set Property.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public void SetProperty(string key, string value)
        {
            // The dictionary is created on the first SetProperty call.
            if (propDict == null)
            {
                propDict = new Dictionary<string, object>();
            }

            // The indexer assignment adds a new key or replaces the value of an existing one.
            propDict[key] = value;
        }
    }
}
