/*
 * Holds a name part made of fixed text followed by any number of nested name parts, and ToString
 * joins them in that order. Save writes its own keys and then each child into a section named
 * after its own with ".Item" and the child's index appended. Load reverses this, reading the child
 * count, then each child's TypeId, building the child through FileNamingScheme.Create and letting
 * it load itself. Clone copies the text and flags and clones each child in turn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace DocumentCapture.Core
{
	public class FixedStringCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        private bool isDirectory;
        /// <summary>
        /// The children are written after fixedString by ToString, in the order they were added.
        /// </summary>
        private List<INamingSchemeItem> items = new List<INamingSchemeItem>();
        /// <summary>
        /// This flag is stored, saved, loaded and cloned here, but ToString does not read it.
        /// </summary>
        private bool useScannerNameAsString;
        /// <summary>
        /// Both the parameterless and the folder-flag constructors keep this default text.
        /// </summary>
        private string fixedString = "img";

        private Guid typeId = new Guid("{a26bbb1b-88dd-431e-8c74-9e09e2734390}");

        public FixedStringCharacterNamingItem()
        {
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool UseScannerNameAsString
        {
            get { return useScannerNameAsString; }
            set { useScannerNameAsString = value; }
        }

        public string NameString
        {
            get { return fixedString; }
        }

        public FixedStringCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        public FixedStringCharacterNamingItem(string fixedString, bool isDirectory, 
                                              bool useScannerNameAsString)
        {
            this.fixedString = fixedString;
            this.isDirectory = isDirectory;
            this.useScannerNameAsString = useScannerNameAsString;
        }

        override public string ToString()
        {
            // With fixedString "scan" and one counter child that prints "001", the result is
            // "scan001"; with no children it is the fixed text alone.
            StringBuilder buffer = new StringBuilder();
            buffer.Append(fixedString);

            for (int i = 0; i < items.Count; i++)
            {
                buffer.Append(items[i].ToString());
            }

            return buffer.ToString();
        }

        public void Add(INamingSchemeItem item)
        {
            items.Add(item);
        }

        public INamingSchemeItem GetItem(int i)
        {
            // Any index outside 0 to Count - 1 throws IndexOutOfRangeException, including any
            // index when the list is empty.
            if (i < 0 || i >= items.Count)
            {
                throw new IndexOutOfRangeException();
            }

            return items[i];
        }

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "UseScannerNameAsString", UseScannerNameAsString ? 1 : 0);
            document.SetValueAsString(sectionName, "String", fixedString);
            // Load uses this count to know how many ".ItemN" sections to read back.
            document.SetValueAsInt(sectionName, "ItemCount", items.Count);

            for (int i = 0; i < items.Count; i++)
            {
                // Invariant culture keeps the index as plain digits, giving sections such as
                // "Name.Item0" and "Name.Item1" that Load rebuilds the same way.
                string itemSectionName = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                items[i].Save(document, itemSectionName);
            }
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;

            // A missing "String" key gives different defaults: an empty string for a file name
            // part, "img" for a folder name part.
            if (!IsDirectory)
            {
                fixedString = document.GetValueAsString(sectionName, "String", string.Empty);
            }
            else
            {
                fixedString = document.GetValueAsString(sectionName, "String", "img");
            }
            
            UseScannerNameAsString = !(document.GetValueAsInt(sectionName, "UseScannerNameAsString", 0) == 0);

            int count = document.GetValueAsInt(sectionName, "ItemCount", 0);
            // Clearing first makes loading into an existing instance replace its children instead
            // of adding to them.
            items.Clear();
            for (int i = 0; i < count; i++)
            {
                string itemSectionName = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);

                // A missing TypeId falls back to Guid.Empty so that the section is skipped below;
                // a TypeId that is not a valid GUID makes the Guid constructor throw
                // FormatException.
                string strTypeId = document.GetValueAsString(itemSectionName, "TypeId", Guid.Empty.ToString());
                Guid typeId = new Guid(strTypeId);
                if (typeId == Guid.Empty)
                {
                    continue;
                }

                // When Create returns null the child is skipped, so after loading Count can be
                // smaller than the stored ItemCount while the later children still load from their
                // own numbered sections.
                INamingSchemeItem item = FileNamingScheme.Create(typeId);
                if (item != null)
                {
                    item.Load(document, itemSectionName);
                    items.Add(item);
                }
            }
        }

        public object Clone()
        {
            // Each child is cloned through its own Clone before being added, so the new item gets
            // its own list of children.
            FixedStringCharacterNamingItem item = new FixedStringCharacterNamingItem(fixedString, isDirectory, UseScannerNameAsString);

            for (int i = 0; i < items.Count; i++)
            {
                item.Add((INamingSchemeItem)items[i].Clone());
            }

        	item.fixedString = fixedString;
            item.UseScannerNameAsString = UseScannerNameAsString;
            return item;
        }
    }
}
