/*
 * Holds the job-separation options of a scan profile, which are two on/off flags and an ordered
 * list of separator filters, and persists them in an INI file through IniDocument. Load and Save
 * each come in two forms: one uses the top-level "JobSeparation" section, the other nests it under
 * a parent section the caller supplies. Each filter reads and writes its own numbered item section
 * in the same file. SeparationFilterFactory turns each stored type id back into a filter object.
 * The job runner uses only the item at index 0 as the active separator filter, which is why
 * SelectFilter moves a chosen filter to the front.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Represents job separation setting.
    /// </summary>
    public class JobSeparationSetting
    {
        /// <summary>
        /// Section in setting file.
        /// </summary>
        private const string SaveKey = "JobSeparation";
        /// <summary>
        /// Gets or sets a value indicating whether use job separation or not.
        /// </summary>
        /// <value> true - use, false - not use. </value>
        public bool UseJobSeparation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether delete separator page or not.
        /// </summary>
        /// <value> true - delete, false - not delete. </value>
        public bool DeleteSeparatorPage { get; set; }
        /// <summary>
        /// Gets the filter count.
        /// </summary>
        public int FilterCount { get { return items.Count; } }
        /// <summary>
        /// Filter collection.
        /// </summary>
        private List<IImageFilterSetting> items = new List<IImageFilterSetting>();
        /// <summary>
        /// Initializes a new instance of the JobSeparationSetting class.
        /// </summary>
        public JobSeparationSetting()
        {
            // Both flags start off and the filter list starts empty, so a newly created setting
            // performs no separation.
            this.UseJobSeparation = false;
            this.DeleteSeparatorPage = false;
        }
        /// <summary>
        /// Initializes a new instance of the JobSeparationSetting class.
        /// </summary>
        /// <param name="fileName"> path of file. </param>
        public JobSeparationSetting(string fileName)
        {
            // Everything is read from the file; see Load for how missing keys and unknown filter
            // types are handled.
            this.Load(fileName);
        }
        /// <summary>
        /// Initializes a new instance of the JobSeparationSetting class.
        /// </summary>
        /// <param name="jobSeparationSetting"> instance of job separation setting. </param>
        public JobSeparationSetting(JobSeparationSetting jobSeparationSetting)
        {
            // Both flags are copied, and each filter is stored as the object returned by its
            // Clone, so the new list does not hold the source's filter references.
            this.UseJobSeparation = jobSeparationSetting.UseJobSeparation;
            this.DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;

            // Iterating through GetItem by index keeps the source order, so the copy has the same
            // front filter.
            for (int i = 0; i < jobSeparationSetting.FilterCount; ++i)
            {
                items.Add((IImageFilterSetting)jobSeparationSetting.GetItem(i).Clone());
            }
        }
        /// <summary>
        /// Add filter.
        /// </summary>
        /// <param name="filter"> filter. </param>
        public void AddFilter(IImageFilterSetting filter)
        {
            // A null filter is dropped silently, so FilterCount counts only real entries and later
            // code can index the list without null checks.
            if (filter != null)
            {
                items.Add(filter);
            }
        }
        /// <summary>
        /// Gets a filter that given index.
        /// </summary>
        /// <param name="index"> index of filter. </param>
        /// <returns> filter. </returns>
        public IImageFilterSetting GetItem(int index)
        {
            // Out-of-range indexes, including any index on an empty list, return null instead of
            // throwing.
            if (index < 0 || index >= items.Count)
            {
                return null;
            }

            return items[index];
        }
        /// <summary>
        /// Load from a file.
        /// </summary>
        /// <param name="fileName"> file path. </param>
        /// <exception cref="ArgumentException"> If file does not exist. </exception>
        public void Load(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // Flags are stored as integers; any non-zero value reads as true, and a missing key
            // falls back to 0, which is false.
            this.UseJobSeparation = doc.GetValueAsInt(SaveKey, "UseJobSeparation", 0) == 0 ? false : true;
            this.DeleteSeparatorPage = doc.GetValueAsInt(SaveKey, "DeleteSeparatorPage", 0) == 0 ? false : true;

            // ItemCount says how many item sections to read; with no key the count is 0 and the
            // list ends up empty.
            int count = doc.GetValueAsInt(SaveKey, "ItemCount", 0);
            // Clearing first makes Load replace the filters already held instead of appending to
            // them.
            this.items.Clear();
            for (int i = 0; i < count; ++i)
            {
                // Item sections are numbered from zero, for example ItemCount 2 reads
                // JobSeparation.Item0 and JobSeparation.Item1.
                string section = "JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
                string valueAsString = doc.GetValueAsString(section, "TypeId", Guid.Empty.ToString());
                // A TypeId that is not a valid GUID string makes this constructor throw
                // FormatException; a missing key gives the empty GUID, which is skipped below.
                Guid id = new Guid(valueAsString);
                if (id != Guid.Empty)
                {
                    // An unknown type id gives null from the factory and the entry is skipped, so
                    // the loaded list can be shorter than ItemCount and later filters move down
                    // one index.
                    IImageFilterSetting filter = SeparationFilterFactory.Create(id);
                    if (filter != null)
                    {
                        // The filter reads its own settings from the same file under its item
                        // section.
                        filter.Load(fileName, section);
                        this.items.Add(filter);
                    }
                }
            }
        }
        /// <summary>
        /// Load from a file.
        /// </summary>
        /// <param name="fileName"> file name. </param>
        /// <param name="parentSection"> parent section. </param>
        /// <exception cref="ArgumentException"> If file does not exist. </exception>
        internal void Load(string fileName, string parentSection)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // In the nested form, parentSection "Profile1" reads the flags from
            // "Profile1.JobSeparation" and the items from "Profile1.JobSeparation.Item0",
            // "Profile1.JobSeparation.Item1" and so on; the rules are otherwise the same as in the
            // top-level Load.
            string section = parentSection + "." + SaveKey;
            this.UseJobSeparation = doc.GetValueAsInt(section, "UseJobSeparation", 0) == 0 ? false : true;
            this.DeleteSeparatorPage = doc.GetValueAsInt(section, "DeleteSeparatorPage", 0) == 0 ? false : true;

            int count = doc.GetValueAsInt(section, "ItemCount", 0);
            this.items.Clear();
            for (int i = 0; i < count; ++i)
            {
                string itemParentSection = parentSection + "." + SaveKey + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                string valueAsString = doc.GetValueAsString(itemParentSection, "TypeId", Guid.Empty.ToString());
                Guid id = new Guid(valueAsString);
                if (id != Guid.Empty)
                {
                    IImageFilterSetting filter = SeparationFilterFactory.Create(id);
                    if (filter != null)
                    {
                        filter.Load(fileName, itemParentSection);
                        this.items.Add(filter);
                    }
                }
            }
        }
        /// <summary>
        /// Save to file.
        /// </summary>
        /// <param name="fileName"> file path. </param>
        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            // The existing file content is loaded first so that other sections survive the
            // rewrite.
            doc.Load(fileName);
            doc.SetValueAsInt(SaveKey, "UseJobSeparation", this.UseJobSeparation ? 1 : 0);
            doc.SetValueAsInt(SaveKey, "DeleteSeparatorPage", this.DeleteSeparatorPage ? 1 : 0);
            
            doc.SetValueAsInt(SaveKey, "ItemCount", this.items.Count);
            // The flags and the count are written to disk before the loop, in which each filter
            // writes its own section into the same file through its own Save call.
            doc.Save(fileName);

            for (int i = 0; i < items.Count; ++i)
            {
                // This uses the same zero-based naming that Load reads, for example the third
                // filter goes to JobSeparation.Item2.
                string section = "JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
                IImageFilterSetting filter = items[i];
                filter.Save(fileName, section);
                doc.SetValueAsString(section, "TypeId", filter.TypeId.ToString());
            }
        }
        /// <summary>
        /// Save to file.
        /// </summary>
        /// <param name="file"> file name. </param>
        /// <param name="parentSetction"> parent setction. </param>
        internal void Save(string file, string parentSetction)
        {
            IniDocument doc = new IniDocument();
            doc.Load(file);
            // This mirrors the nested Load: the flags and count go to parent + ".JobSeparation",
            // and each filter goes to parent + ".JobSeparation.Item" + index.
            string section = parentSetction + "." + SaveKey;
            doc.SetValueAsInt(section, "UseJobSeparation", this.UseJobSeparation ? 1 : 0);
            doc.SetValueAsInt(section, "DeleteSeparatorPage", this.DeleteSeparatorPage ? 1 : 0);
            
            doc.SetValueAsInt(section, "ItemCount", this.items.Count);
            doc.Save(file);

            for (int i = 0; i < items.Count; ++i)
            {
                string itemParentSection = parentSetction + "." + SaveKey + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                IImageFilterSetting filter = items[i];
                filter.Save(file, itemParentSection);
                doc.SetValueAsString(itemParentSection, "TypeId", filter.TypeId.ToString());
            }
        }
        /// <summary>
        /// Select filter.
        /// </summary>
        /// <param name="typeId">Type ID.</param>
        public void SelectFilter(Guid typeId)
        {
            // Example: with filters [A, B, C], selecting C's type id swaps indexes 0 and 2, giving
            // [C, B, A]. The first match at a non-zero index is swapped and the method returns; if
            // nothing matches, the order stays as it was.
            for (int i = 0; i < this.items.Count; i++)
            {
                if (items[i].TypeId == typeId)
                {
                    // A match that is already at index 0 needs no swap, so the loop goes on.
                    if (i != 0 && this.FilterCount > 1)
                    {
                        IImageFilterSetting tempFilter = this.items[i];

                        this.items[i] = this.items[0];
                        this.items[0] = tempFilter;

                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Get Item.
        /// </summary>
        /// <param name="typeId">Type Id.</param>
        /// <returns>Job Separation Item.</returns>
        public IImageFilterSetting GetItem(Guid typeId)
        {
            // A linear search returns the first filter with the given type id, or null when none
            // matches or the list is empty.
            for (int i = 0; i < this.items.Count; i++)
            {
                if (this.items[i].TypeId == typeId)
                {
                    return this.items[i];
                }
            }

            return null;
        }
    }
}
