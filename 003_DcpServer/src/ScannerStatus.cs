/*
 * Holds a scanner's usage counters and the UTC time they were taken, filled either from the
 * ScannerStatus section of the helper's INI result file or with defaults, and serialized as a data
 * contract to the scanner's status file.
 */
using System;
using System.Runtime.Serialization;
using DocumentCapture.Core;

namespace DcpServer
{
    [DataContract]
    public class ScannerStatus
    {

        #region Const

        public const int ConsumableLimit1_Default           = 100000;

        #endregion

        #region Constructor

        public ScannerStatus(String file)
        {
            IniDocument doc = new IniDocument();
            doc.Load(file);

            // A missing key reads as -1, the value UpdateStatusRecord checks to skip records that
            // report neither scan count.
            ADFScanCount = doc.GetValueAsInt("ScannerStatus", "ADFScanCount", -1);
            ConsumableCount1 = doc.GetValueAsInt("ScannerStatus", "ConsumableCount1", -1);
            ConsumableLimit1 = doc.GetValueAsInt("ScannerStatus", "ConsumableLimit1", -1);
            FlatbedScanCount = doc.GetValueAsInt("ScannerStatus", "FlatbedScanCount", -1);

            // Only the limit gets a fallback value; missing counts stay at -1.
            if (ConsumableLimit1 == -1)
            {
                ConsumableLimit1 = ConsumableLimit1_Default;
            }
            UpdateDateUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Data contract deserialization does not run constructors, so values read back from XML
        /// come only from the file, not from these defaults.
        /// </summary>
        public ScannerStatus()
        {
            ADFScanCount            = FlatbedScanCount          = ConsumableCount1          = -1;
            ConsumableLimit1        = ConsumableLimit1_Default;
            UpdateDateUtc           = DateTime.UtcNow;
        }

        #endregion

        #region  Properties

        [DataMember]
        public DateTime UpdateDateUtc { get; protected set; }

        // ADF scan count
        [DataMember]
        public int ADFScanCount
        {
            get;
            set;
        }

        [DataMember]
        public int ConsumableCount1
        {
            get;
            set;
        }

        [DataMember]
        public int ConsumableLimit1
        {
            get;
            set;
        }

        // Flatbed scan count
        [DataMember]
        public int FlatbedScanCount
        {
            get;
            set;
        }


        #endregion
    }

}
