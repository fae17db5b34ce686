/*
 * Naming item for a fixed piece of text, optionally followed by its own ordered sub-items, whose
 * texts are appended right after it with no separator or escaping here. Sub-items are saved in
 * child sections and recreated on load through FileNamingScheme.Create, so any prototype type can
 * be nested, including another fixed-text item. The UseScannerNameAsString flag is saved, loaded
 * and cloned along with the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace JobCore
{
    public class FixedStringCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Default text for file items; Load falls back to empty text instead for folder items.
        /// </summary>
        private string fixedString = "img";
        private bool isDirectory = false;

        public FixedStringCharacterNamingItem()
        {
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public bool UseScannerNameAsString
        {
            get;
            set;
        }

        public string NameString
        {
            get { return fixedString; }
            set { fixedString = value; }
        }

        public FixedStringCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        public FixedStringCharacterNamingItem(string fixedString, bool isDirectory, bool useScannerNameAsString)
        {
            this.fixedString = fixedString;
            this.isDirectory = isDirectory;
            this.UseScannerNameAsString = useScannerNameAsString;
        }

        /// <summary>
        /// Declared after the constructors, but field initializers run before any constructor body,
        /// so Add works right after construction.
        /// </summary>
        private List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        /// <summary>
        /// Example: text img with a 3-digit counter sub-item at 5 gives img005.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(fixedString);

            for (int i = 0; i < items.Count; i++)
            {
                sb.Append(items[i].ToString());
            }

            return sb.ToString();
        }

        public void Add(INamingSchemeItem item)
        {
            items.Add(item);
        }

        public INamingSchemeItem GetItem(int i)
        {
            if (i >= 0 && i < items.Count)
            {
                return items[i];
            }
            throw new IndexOutOfRangeException();
        }

        #region INamingSchemeItem メンバ

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        private Guid typeId = new Guid("A26BBB1B-88DD-431E-8C74-9E09E2734390");


        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "UseScannerNameAsString", UseScannerNameAsString ? 1 : 0);

            document.SetValueAsString(sectionName, "String", fixedString);

            document.SetValueAsInt(sectionName, "ItemCount", items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                // Sub-item sections nest under this one, for example FileName.Item1.Item0, and
                // Load reads them with the same pattern.
                string key = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                items[i].Save(document, key);
            }
        }


        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            // IsFolder is read first because it chooses the fallback when String is missing: empty
            // for folders, img for files.
            if (IsDirectory)
            {
                fixedString = document.GetValueAsString(sectionName, "String", string.Empty);
            }
            else
            {
                fixedString = document.GetValueAsString(sectionName, "String", "img");
            }

            UseScannerNameAsString = document.GetValueAsInt(sectionName, "UseScannerNameAsString", 0) == 0 ? false : true;

            int itemCount = document.GetValueAsInt(sectionName, "ItemCount", 0);
            // Existing sub-items are dropped so that repeated loads do not pile them up.
            items.Clear();
            for (int i = 0; i < itemCount; i++)
            {
                string name = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                Guid typeId = new Guid(document.GetValueAsString(name, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    // Unknown or missing TypeIds are skipped, so fewer sub-items than ItemCount
                    // may be loaded.
                    INamingSchemeItem item = FileNamingScheme.Create(typeId);
                    if (item != null)
                    {
                        item.Load(document, name);
                        items.Add(item);
                    }
                }
            }
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Deep copy: each sub-item is cloned, so the copy can be changed without touching this
        /// item's list.
        /// </summary>
        public object Clone()
        {
            FixedStringCharacterNamingItem item = new FixedStringCharacterNamingItem(fixedString, isDirectory, UseScannerNameAsString);
            for (int i = 0; i < items.Count; i++)
            {
                item.Add((INamingSchemeItem)items[i].Clone());
            }
            item.fixedString = this.fixedString;
            item.UseScannerNameAsString = this.UseScannerNameAsString;
            return item;
        }

        #endregion
    }
}
