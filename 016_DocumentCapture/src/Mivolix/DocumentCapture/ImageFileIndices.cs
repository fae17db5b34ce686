/*
 * A serializable record of image GUIDs together with a process ID and a source operation number,
 * all set once at construction. The array is stored by reference, not copied. Items yields its
 * elements one at a time, so callers cannot cast it back to the array, and a null array throws
 * when Items is enumerated.
 */
using System;
using System.Collections.Generic;

namespace Mivolix.DocumentCapture
{
    [SerializableAttribute()]
    public class ImageFileIndices
    {
        #region Private attributes

        private int sourceOperation;
        private int processId;
        private Guid[] indices = new Guid[0];

        #endregion

        #region Public constructors
		
        public ImageFileIndices(Guid[] items, int processId, int sourceOperation)
        {
            this.processId = processId;
            this.indices = items;
            this.sourceOperation = sourceOperation;
        }

        #endregion

		#region Public properties
		
        public int SourceOperation { get { return this.sourceOperation; } }
        public int ProcessId { get { return this.processId; } }
        public IEnumerable<Guid> Items { get { foreach (Guid i in this.indices) yield return i; } }

		#endregion      
    }
}
