/*
 * Data contract for a user group that receives notifications, listing the scanners it watches by
 * Guid. A new group gets a fresh random id and a one-element notification array, and only derived
 * classes can change the id.
 */
namespace DcpServer
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class ScannerUserGroup
    {
        private Guid id;
        private string name;
        private string emailAddress;
        private NotificationInfo[] notifications;
        /// <summary>
        /// Left null by the constructor until a caller or the serialized data sets it.
        /// </summary>
        private Guid[] monitoredScanner;

        public ScannerUserGroup()
        {
            // DataContractSerializer skips this constructor when deserializing, so the id then
            // comes from the data instead.
            this.Id = Guid.NewGuid();
            this.Notifications = new NotificationInfo[] { new NotificationInfo() };
        }

        [DataMember]
        public Guid Id
        {
            get { return id; } 
            protected set { id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        [DataMember]
        public NotificationInfo[] Notifications
        {
            get { return notifications; }
            set { notifications = value; }
        }

        [DataMember]
        public Guid[] MonitoredScanner
        {
            get
            {
                return this.monitoredScanner;
            }
            set
            {
                this.monitoredScanner = value;
            }
        }
    }
}
