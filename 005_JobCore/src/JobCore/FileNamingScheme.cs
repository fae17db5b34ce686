/*
 * Holds an ordered list of naming items and renders them into one relative path. Items flagged as
 * directories become folder levels, each followed by the directory separator, and the other items
 * are joined into the file name. Items are saved to an INI document with one section per item. On
 * load, each item is rebuilt by matching its stored TypeId against a static set of prototypes in
 * Create. Save and Load reopen the file each time, so other sections already in it are kept. The
 * internal overloads prefix every section name with a parent section, so several schemes can share
 * one file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using ImageIO;

namespace JobCore {
    public class FileNamingScheme {
        private const string SaveKey = "File Naming Scheme";
        /// <summary>
        /// Order matters: ToString and the saved Item0, Item1, ... sections both follow this list
        /// order.
        /// </summary>
        private List<INamingSchemeItem> items = new List<INamingSchemeItem>();
        /// <summary>
        /// Shared by all instances and filled once by InitPrototype; Create uses only each entry's
        /// TypeId and runtime type, never its state.
        /// </summary>
        private static List<INamingSchemeItem> itemPrototypes;

        public int Count {
            get { return items.Count; }
        }

        public FileNamingScheme() {
            InitPrototype();
        }

        /// <summary>
        /// Deep copy: every item is cloned, so editing the new scheme's items leaves the source
        /// scheme untouched.
        /// </summary>
        public FileNamingScheme(FileNamingScheme fileNamingScheme) {
            foreach (var item in fileNamingScheme.items) {
                items.Add((INamingSchemeItem) item.Clone());
            }
        }

        public void Add(INamingSchemeItem item) {
            items.Add(item);
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            int i = 0;

            INamingSchemeItem previousItem = null;
            foreach (INamingSchemeItem item in items) {
                // Each item's text is escaped on its own before any separator is appended, so a
                // slash inside item text becomes '_' while the separator added below survives.
                string text = PathUtility.CreateEscasedFileName(item.ToString());
                // Insert underbar after date time for readability if previous item is file
                if (previousItem != null) {
                    // Example: a file-level date item followed by a 3-digit counter at 7 gives the
                    // date text, then '_', then '007'; a date item flagged as a folder gives the
                    // date text and a separator with no '_'.
                    if (!previousItem.IsDirectory) {
                        if (previousItem is DateTimeCharacterNamingItem) {
                            if (i > 0) {
                                sb.Append("_");
                            }
                        }
                    }
                }

                sb.Append(text);
                if (item.IsDirectory) {
                    sb.Append(Path.DirectorySeparatorChar);
                }
                previousItem = item;
                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Fills the prototype list on first use; later calls do nothing.
        /// </summary>
        private static void InitPrototype() {
            if (itemPrototypes == null) {
                itemPrototypes = new List<INamingSchemeItem>();
                // The time passed here does not matter to Create, which builds new instances
                // through the parameterless constructor.
                itemPrototypes.Add(new DateTimeCharacterNamingItem(DateTime.Now));
                itemPrototypes.Add(new FixedStringCharacterNamingItem(false));
                itemPrototypes.Add(new CounterCharacterNamingItem(3, 1));
                itemPrototypes.Add(new BarcodeCharacterNamingItem());
                itemPrototypes.Add(new OcrCharacterNamingItem());
            }
        }

        /// <summary>
        /// Loads the existing file first so that sections belonging to other settings are written
        /// back unchanged by document.Save.
        /// </summary>
        public void Save(string fileName) {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            document.SetValueAsInt(SaveKey, "ItemCount", items.Count);
            for (int i = 0; i < items.Count; i++) {
                // Item sections are numbered from 0 (FileName.Item0, FileName.Item1, ...), and
                // Load reads the same names up to ItemCount.
                string name = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                INamingSchemeItem item = items[i];
                item.Save(document, name);

                document.SetValueAsString(name, "TypeId", item.TypeId.ToString());
                document.SetValueAsInt(name, "IsFolder", item.IsDirectory ? 1 : 0);
            }

            document.Save(fileName);
        }

        internal void Save(string file, string parentSection) {
            IniDocument document = new IniDocument();
            document.Load(file);
            // Example: parentSection Job1 gives the count section Job1.File Naming Scheme and item
            // sections Job1.FileName.Item0 and up, matching the internal Load overload.
            string key = parentSection + "." + SaveKey;
            document.SetValueAsInt(key, "ItemCount", items.Count);
            for (int i = 0; i < items.Count; i++) {
                string name = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                INamingSchemeItem item = items[i];
                item.Save(document, name);

                document.SetValueAsString(name, "TypeId", item.TypeId.ToString());
                document.SetValueAsInt(name, "IsFolder", item.IsDirectory ? 1 : 0);
            }
            document.Save(file);
        }

        /// <summary>
        /// Replaces the current items with those read from fileName; if no count is stored, the
        /// scheme ends up empty.
        /// </summary>
        public void Load(string fileName) {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            int itemCount = document.GetValueAsInt(SaveKey, "ItemCount", 0);
            items.Clear();
            for (int i = 0; i < itemCount; i++) {
                string name = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                // A missing TypeId reads as Guid.Empty and that index is skipped; a value that is
                // not a GUID makes the Guid constructor throw FormatException.
                Guid typeId = new Guid(document.GetValueAsString(name, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty) {
                    INamingSchemeItem item = Create(typeId);
                    // Create returns null for an unknown TypeId and that item is skipped, so the
                    // loaded list can hold fewer items than ItemCount.
                    if (item != null) {
                        item.Load(document, name);
                        items.Add(item);
                    }
                }
            }
        }

        internal void Load(string fileName, string parentSection) {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            string key = parentSection + "." + SaveKey;
            int itemCount = document.GetValueAsInt(key, "ItemCount", 0);
            items.Clear();
            for (int i = 0; i < itemCount; i++) {
                string name = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                Guid typeId = new Guid(document.GetValueAsString(name, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty) {
                    INamingSchemeItem item = Create(typeId);
                    if (item != null) {
                        item.Load(document, name);
                        items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a fresh default instance of the prototype type whose TypeId matches, or null
        /// when none does; this needs a public parameterless constructor, which all five prototype
        /// types have.
        /// </summary>
        public static INamingSchemeItem Create(Guid typeId) {
            if (itemPrototypes == null) {
                InitPrototype();
            }
            foreach (INamingSchemeItem item in itemPrototypes) {
                if (item.TypeId == typeId) {
                    return (INamingSchemeItem) Activator.CreateInstance(item.GetType());
                }
            }

            return null;
        }

        public INamingSchemeItem GetItem(int i) {
            if (i >= 0 && i < items.Count) {
                return items[i];
            }
            // Any index outside the list, including a negative one, throws
            // IndexOutOfRangeException.
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Returns the first item of that type in list order, or null when the scheme holds none.
        /// </summary>
        public INamingSchemeItem GetItem(Guid typeId) {
            foreach (INamingSchemeItem item in items) {
                if (item.TypeId == typeId) {
                    return item;
                }
            }

            return null;

        }
    }
}
