/*
 * Holds a list of scanned image file paths and serves them by zero-based index as bitmaps, sizes
 * and resolutions, alongside a separate per-index dictionary of named properties. Only one decoded
 * Bitmap is alive at a time. GetBitmap reuses it when the same index is asked for again and
 * disposes it before loading another, and GetImage, GetImageSize and the resolution getters all go
 * through that shared cache. InternalFile is a handle that forwards to the database by index.
 * Dispose releases the cached bitmap and deletes every listed file, so the database owns those
 * files on disk.
 */
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace DocumentCaptureCore {
    /// <summary>
    /// Inner Image DataBase implementation
    /// </summary>
    sealed class InnerImageDB : IDisposable, DocumentCapture.IImageDatabase {
        #region Private
        /// <summary>
        /// Holds only an index and a back reference, so the bitmap it returns is the database's
        /// shared cached one. That bitmap is disposed once another index is loaded or the database
        /// is disposed. FileName is kept separately and is not taken from the files list.
        /// </summary>
        internal class InternalFile : IImageFile {
            InnerImageDB db;
            int index;

            public InternalFile(int i, InnerImageDB db) {
                this.index = i;
                this.db = db;
            }

            string fileName;
            public string FileName {
                get { return this.fileName; }
                set { this.fileName = value; }
            }

            public Bitmap GetBitmap() {
                return db.GetBitmap(index);
            }

            public object GetProperty(string keyword) {
                return db.GetImageProperty(index, keyword);
            }
        }

        List<string> files;
        /// <summary>
        /// Get the image property
        /// </summary>
        /// <param name="index">image index</param>
        /// <param name="keyword">keyword</param>
        /// <returns>value set</returns>
        public object GetImageProperty(int index, string keyword) {
            // A page that never had a property set has no inner dictionary, so a missing index and
            // a missing keyword both give null.
            if (!propertiesDict.ContainsKey(index)) {
                return null;
            }

            if (propertiesDict[index].ContainsKey(keyword)) {
                return propertiesDict[index][keyword];
            }

            return null;
        }

        /// <summary>
        /// Set the image property
        /// </summary>
        /// <param name="index">image index</param>
        /// <param name="keyword">keyword</param>
        /// <param name="value">value</param>
        public void SetImageProperty(int index, string keyword, object value) {
            // The inner dictionary is created on the first set for a page, and setting the same
            // keyword again overwrites the earlier value.
            if (!propertiesDict.ContainsKey(index)) {
                propertiesDict[index] = new Dictionary<string, object>();
            }

            propertiesDict[index][keyword] = value;
        }
        /// <summary>
        /// Clear all image properties
        /// </summary>
        public void ClearAllImageProperties() {
            propertiesDict.Clear();
        }

        // IImageDatabase implementation
        /// <summary>
        /// Get the Item Count
        /// </summary>
        public int ItemCount {
            get { return files.Count; }
        }
        /// <summary>
        /// Get the image stored in Image DataBase
        /// The each item is non-thumbnail size.
        /// The thumbnail images are stored in AxThumbnailView.
        /// </summary>
        /// <param name="imageIndex">zero-based index</param>
        /// <returns>image</returns>
        public Image GetImage(int imageIndex) {
            // Returns the shared cached bitmap, so callers must not dispose it themselves.
            return GetBitmap(imageIndex);
        }
        /// <summary>
        /// Get the size of the specified image.
        /// </summary>
        /// <param name="imageIndex">zero-based index</param>
        /// <returns>retrieved image size.</returns>
        public Size GetImageSize(int imageIndex) {
            // An out-of-range index makes GetBitmap return null, which gives Size.Empty here.
            Image img = GetImage(imageIndex);
            if (img != null) {
                return img.Size;
            }

            return Size.Empty;
        }
        /// <summary>
        /// Get the horizontal resolutoin of specified image.
        /// </summary>
        /// <param name="imageIndex">zero-based index</param>
        /// <returns>retrieved value, otherwise return 0.</returns>
        public float GetResolutionX(int imageIndex) {
            // Out-of-range indexes give 0, as does GetResolutionY.
            Image img = GetImage(imageIndex);
            if (img != null) {
                return img.HorizontalResolution;
            }

            return 0;
        }
        /// <summary>
        /// Get the vertical resolutoin of specified image.
        /// </summary>
        /// <param name="imageIndex">zero-based index</param>
        /// <returns>retrieved value, otherwise return 0.</returns>
        public float GetResolutionY(int imageIndex) {
            Image img = GetImage(imageIndex);
            if (img != null) {
                return img.VerticalResolution;
            }

            return 0;
        }
        #endregion


        /// <summary>
        /// The list is kept by reference, so later changes the caller makes to it change ItemCount
        /// and which files Dispose deletes.
        /// </summary>
        public InnerImageDB(List<string> files) {
            this.files = files;
        }

        public void Dispose() {
            if (bmp != null) {
                bmp.Dispose();
                bmp = null;
            }

            // Files are deleted only after the bitmap is disposed, because a Bitmap built from a
            // path keeps that file locked while it lives. The property dictionary is left as it
            // is.
            foreach (string file in files) {
                File.Delete(file);
            }
        }


        /// <summary>
        /// Image properties
        /// </summary>
        Dictionary<int, Dictionary<string, object>> propertiesDict = new Dictionary<int, Dictionary<string, object>>();

        private Bitmap bmp;
        /// <summary>
        /// Get the bitmap by i
        /// </summary>
        /// <param name="i">image index</param>
        /// <returns>image</returns>
        public Bitmap GetBitmap(int i) {
            if (i >= 0 && i < files.Count){
                // For example, GetBitmap(2) followed by GetBitmap(2) returns the same object. A
                // later GetBitmap(3) disposes it and loads files[3], so any reference kept from
                // the earlier calls becomes unusable.
                if (i != lastRequestedImageIndex || bmp == null){
                    lastRequestedImageIndex = i;
                    if (bmp != null){
                        bmp.Dispose();
                    }
                    bmp = new Bitmap(files[i]);
                }
                return bmp;
            }

            return null;
        }

        /// <summary>
        /// -1 means nothing has been loaded yet, so the first valid request always loads.
        /// </summary>
        private int lastRequestedImageIndex = -1;
        public IImageFile GetImageFile(int i) {
            if (i >= 0 && i < files.Count) {
                // A new handle is created on each call. Out-of-range indexes give null rather than
                // a handle.
                return new InternalFile(i,this);
            }
            return null;
        }
    }
}
