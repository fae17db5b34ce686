/*
 * Describes one log event as a data contract. The fixed fields are set once in the constructor,
 * and their protected setters leave later changes to derived classes and deserialization.
 * Free-form key/value metadata is added afterwards through SetProperty and read through
 * GetProperty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Mivolix.Action;

namespace DcpServer
{
    [DataContract]
    public class DCPSEventLogEntry
    {
        #region Initializer

        /// <summary>
        /// Initializes event log entry information.
        /// </summary>
        public DCPSEventLogEntry(DcpEventLogEntryType entryType, string eventSource, int eventQualifiers, string deviceUri, Guid scannerId, Guid jobId, Guid jobTicketId, string message)
        {
            // Values are stored as given, with no null checks. Properties stays null until the
            // first SetProperty, which is also how it deserializes when no metadata was written.
            this.EntryType = entryType;
            this.Source = eventSource;
            this.EventQualifiers = eventQualifiers;
            this.ScannerId = scannerId;
            this.JobId = jobId;
            this.TicketId = jobTicketId;
            this.Message = message;
            this.DeviceUri = deviceUri;
        }

        /// <summary>
        /// Fetch custom event property values. 
        /// </summary>
        public string GetProperty(string keyword)
        {
            // A null dictionary, a missing key and a stored empty value all return string.Empty,
            // so the result cannot tell them apart. Keys are compared case-sensitively by the
            // default comparer.
            if (this.Properties == null)
            {
                
                return string.Empty;
            }
            else if (this.Properties.ContainsKey(keyword))
            {
                return this.Properties[keyword];
            }
            return string.Empty;
        }

        /// <summary>
        /// Initializes custom event properties.
        /// </summary>
        public void SetProperty(string keyword, string value)
        {
            // The dictionary is created on first use. Setting an existing keyword overwrites its
            // value, and a null keyword throws ArgumentNullException from the dictionary.
            if (this.Properties == null)
            {
                this.Properties = new Dictionary<string, string>();
            }
            this.Properties[keyword] = value;
        }

        #endregion

        #region Property

        /// <summary>
        /// Obtains information about the type of entry.
        /// </summary>
        [DataMember]
        public DcpEventLogEntryType EntryType { get; protected set; }
        /// <summary>
        /// Gets the event qualifiers of the the entry.
        /// </summary>
        [DataMember]
        public int EventQualifiers { get; protected set; }
        /// <summary>
        /// Gets the name of the application that generated this event.
        /// </summary>
        [DataMember]
        public string Source { get; protected set; }
        /// <summary>
        /// URI of the scanner.
        /// </summary>
        [DataMember]
        public string DeviceUri { get; protected set; }
        /// <summary>
        /// Scanner ID of event occurrence.
        /// </summary>
        [DataMember]
        public Guid ScannerId { get; protected set; }
        /// <summary>
        /// Job ID of event occurrence.
        /// </summary>
        [DataMember]
        public Guid JobId { get; protected set; }
        /// <summary>
        /// Ticket ID of event occurrence.
        /// </summary>
        [DataMember]
        public Guid TicketId { get; protected set; }
        /// <summary>
        /// Message of the event.
        /// </summary>
        [DataMember]
        public string Message { get; protected set; }
        /// <summary>
        /// Event-specific metadata for the entry.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Properties { get; protected set; }
        #endregion
    }
}
