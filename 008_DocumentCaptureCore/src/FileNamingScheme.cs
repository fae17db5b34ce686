/*
 * Keeps an ordered list of naming items (date, fixed text, counter, barcode and recognised text)
 * and joins their texts into a relative path and file name for a saved document. Items are saved
 * as numbered sections, each carrying a type GUID and a folder flag. Loading reads the count, maps
 * each GUID to an item type through a static list of prototype instances, creates a new instance
 * of that type and lets it read its own section. Items marked as directories end with a directory
 * separator, so they become folders in the joined path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DocumentCapture.Core
{
    /// <summary>
    /// "Zeor numbering","PostCode","Past and future dates" etc
    /// This class controlls properties of items.
    /// </summary>
    public class FileNamingScheme
    {
        //////////////
        // Member 

        private const string SaveKey = "File Naming Scheme";

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The order here is both the order of fragments in the generated name and the order of the
        /// numbered sections on disk.
        /// </summary>
        List<INamingSchemeItem> items = new List<INamingSchemeItem>();
        //////////////
        // Constructor

        public FileNamingScheme()
        {
            // Only fills the shared prototype list; the item list starts empty.
            InitPrototype();
        }

        /// <summary>
        /// Each source item is replaced by its Clone, so the two schemes never share item objects.
        /// </summary>
        public FileNamingScheme(FileNamingScheme fileNamingScheme)
        {
            foreach (var item in fileNamingScheme.items)
            {
                items.Add((INamingSchemeItem)item.Clone());
            }
        }
        //////////////
        // Method

        public void Add(INamingSchemeItem item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Fileを保存するときのfile path + nameを作る
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            INamingSchemeItem lastItem = null;
            // Each item's text is escaped before joining, so any character that is invalid in a
            // file name, directory separators included, becomes '_'. Only IsDirectory adds real
            // separators.
            foreach (INamingSchemeItem item in items)
            {
                // セパレータを除去する
                string fragment =
                    PathUtility.CreateEscasedFileName(item.ToString());

                // An underscore is added only after a date item that isn't a folder. Items A (such
                // a date) and B give "A_B", while a folder date A gives A, the separator, then B.
                if (lastItem != null &&
                    lastItem.IsDirectory == false &&
                    lastItem is DateTimeCharacterNamingItem &&
                    count > 0)
                {
                    sb.Append("_");
                }
                sb.Append(fragment);

                if (item.IsDirectory)
                {
                    // 撮影日をフォルダで保存するときはディレクトリを区切る
                    sb.Append(Path.DirectorySeparatorChar);
                }
                lastItem = item;
                count++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs once per process because the list is static and shared by all schemes. Create uses
        /// only the prototypes' types and TypeIds, not their state.
        /// </summary>
        private static void InitPrototype()
        {
            if (itemPrototypes == null)
            {
                itemPrototypes = new List<INamingSchemeItem>();

                itemPrototypes.Add(new DateTimeCharacterNamingItem(DateTime.Now));
                itemPrototypes.Add(new FixedStringCharacterNamingItem(false));
                itemPrototypes.Add(new CounterCharacterNamingItem(3, 1));
                itemPrototypes.Add(new BarcodeCharacterNamingItem());
                itemPrototypes.Add(new OcrCharacterNamingItem());
            }
        }

        /// <summary>
        /// Loads the existing file so unrelated sections are kept. It writes ItemCount under "File
        /// Naming Scheme" and each item under "FileName.Item0", "FileName.Item1" and so on. TypeId
        /// and IsFolder are written after the item's own Save, so these values win. Sections beyond
        /// the new count stay in the file, but Load never reads them because it stops at ItemCount.
        /// </summary>
        public void Save(string fileName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);
            document.SetValueAsInt(SaveKey, "ItemCount", items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                string saveKey = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);

                INamingSchemeItem item = items[i];
                item.Save(document, saveKey);
                document.SetValueAsString(saveKey, "TypeId", item.TypeId.ToString());
                document.SetValueAsInt(saveKey, "IsFolder", item.IsDirectory ? 1 : 0);
            }
            document.Save(fileName);
        }

        /// <summary>
        /// Same layout with a parentSection prefix; for "Job1", the count goes under "Job1.File
        /// Naming Scheme" and the items under "Job1.FileName.Item0" onward.
        /// </summary>
        internal void Save(string file, string parentSection)
        {
            IniDocument document = new IniDocument();
            document.Load(file);
            string sectionName = parentSection + "." + SaveKey;
            document.SetValueAsInt(sectionName, "ItemCount", items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                string saveKey = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);

                INamingSchemeItem item = items[i];
                item.Save(document, saveKey);
                document.SetValueAsString(saveKey, "TypeId", item.TypeId.ToString());
                document.SetValueAsInt(saveKey, "IsFolder", item.IsDirectory ? 1 : 0);
            }
            document.Save(file);
        }

        /// <summary>
        /// Replaces the whole list, and a missing or zero ItemCount gives an empty scheme. A
        /// section without TypeId falls back to the empty GUID and is skipped, as is a GUID with no
        /// matching prototype, so later items move up. TypeId text that isn't a GUID makes the Guid
        /// constructor throw FormatException.
        /// </summary>
        public void Load(string fileName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            int count = document.GetValueAsInt(SaveKey, "ItemCount", 0);

            items.Clear();

            for (int i = 0; i < count; i++)
            {
                string sectionName = "FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                string typeId = document.GetValueAsString(sectionName, "TypeId", Guid.Empty.ToString());
                Guid typeIdGuid = new Guid(typeId);
                if (typeIdGuid != Guid.Empty)
                {
                    INamingSchemeItem item = Create(typeIdGuid);
                    if (item != null)
                    {
                        item.Load(document, sectionName);
                        items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the parentSection-prefixed layout that the matching Save writes.
        /// </summary>
        internal void Load(string fileName, string parentSection)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            string sectionName = parentSection + "." + SaveKey;

            int count = document.GetValueAsInt(sectionName, "ItemCount", 0);

            items.Clear();

            for (int i = 0; i < count; i++)
            {
                string subSection = parentSection + ".FileName.Item" + i.ToString(CultureInfo.InvariantCulture);
                string typeId = document.GetValueAsString(subSection, "TypeId", Guid.Empty.ToString());
                Guid typeIdGuid = new Guid(typeId);
                if (typeIdGuid != Guid.Empty)
                {
                    INamingSchemeItem item = Create(typeIdGuid);
                    if (item != null)
                    {
                        item.Load(document, subSection);
                        items.Add(item);
                    }
                }
            }
        }

        //////////////
        // Static 

        private static List<INamingSchemeItem> itemPrototypes = null;

        /// <summary>
        /// Builds a new object of the matching prototype's type through its public parameterless
        /// constructor, so the item starts with that type's defaults rather than the prototype's
        /// state. Returns null for an unknown id.
        /// </summary>
        public static INamingSchemeItem Create(Guid typeId)
        {
            if (itemPrototypes == null)
            {
                InitPrototype();
            }
            foreach (INamingSchemeItem item in itemPrototypes)
            {
                if (item.TypeId == typeId)
                {
                    return (INamingSchemeItem)Activator.CreateInstance(item.GetType());
                }
            }
            return null;
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for a bad index, not the ArgumentOutOfRangeException
        /// that the list itself would throw.
        /// </summary>
        public INamingSchemeItem GetItem(int i)
        {
            if (i < 0 || i >= items.Count) throw new IndexOutOfRangeException();
            return items[i];
        }

        /// <summary>
        /// Returns the first item of that type, or null if there is none.
        /// </summary>
        public INamingSchemeItem GetItem(Guid typeId)
        {
            foreach (INamingSchemeItem item in items)
            {
                if (item.TypeId == typeId)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
