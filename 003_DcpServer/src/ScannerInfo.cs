/*
 * Data contract that describes one scanner; JobConnector serializes it to XML with
 * DataContractSerializer. The id is written from the private field under the member name Id, first
 * in order and required. The public Id property is not itself a data member. The other public
 * properties are plain get and set pairs over their fields.
 */
namespace DcpServer
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class ScannerInfo : IScannerInfo
    {
        /// <summary>
        /// Putting the attribute on the field lets the id round-trip even though the Id setter is
        /// private. IsRequired makes deserialization fail when the Id element is absent.
        /// </summary>
        [DataMember(Name="Id",IsRequired=true,Order=0)]
        private Guid scannerId;
        
        private string name;
        private string driverName;
        private string locationDescription;
        private string address;
        private string macAddress;
        private string connectionType;
        private string protectKeyword;
        private ScannerCapability scannerCapability;

        public ScannerInfo(Guid id)
        {
            this.scannerId = id;
            // Every constructed instance starts with an empty capability object, not null, so even
            // the Guid.Empty placeholder serializes a Capbility element. DataContractSerializer
            // does not run this constructor when deserializing, so Capbility can be null then if
            // the element is absent.
            this.Capbility = new ScannerCapability();
        }

        [DataMember]
        public string Name 
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [DataMember]
        public string DriverName 
        {
            get
            {
                return driverName;
            }
            set 
            {
                driverName = value;
            }
        }

        /// <summary>
        /// Not a data member; its value travels through the scannerId field.
        /// </summary>
        public Guid Id  
        {
            get { return scannerId; }
            private set { this.scannerId = value; }
        }

        [DataMember]
        public string LocationDescription
        {
            get { return locationDescription; }
            set { locationDescription = value; }
        }

        [DataMember]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        [DataMember]
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        [DataMember]
        public string ConnectionType
        {
            get { return connectionType; }
            set { connectionType = value; }
        }

        [DataMember]
        public string ProtectKeyword
        {
            get { return protectKeyword; }
            set { protectKeyword = value; }
        }

        [DataMember]
        public ScannerCapability Capbility
        {
            get
            {
                return this.scannerCapability;
            }
            set
            {
                this.scannerCapability = value;
            }
        }
    }
}
