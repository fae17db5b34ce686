/*
 * Holds the settings of one scanner device, and Create fills them from the INI section named after
 * the device. Create reads each key with a fallback of an empty string or zero. It turns integer
 * flags into booleans by testing for nonzero and casts the scanner type integer straight to the
 * enum. Uid, DriverInfo and Capability are not read from the file, so they keep their default
 * values until a caller assigns them.
 */
using System;

namespace DocumentCapture
{
    public class DeviceInfo
    {
        #region Private Members

        /// <summary>
        /// Identity of the device; Create never sets it, so it stays Guid.Empty unless a caller
        /// assigns it.
        /// </summary>
        Guid uid;

        DriverProperty driver;

        ScannerEventType eventType;
        /// <summary>
        /// Filled from the ButtonNum key, and zero when that key is absent.
        /// </summary>
        int eventCount;

        bool modelDependency;

        bool supportMivolixScanSetting;

        string shortTranslation;

        string deviceSettingAlias;
        string devInfAlias;

        /// <summary>
        /// Read as an unsigned integer from the ModifiedEvent key, with zero as the fallback.
        /// </summary>
        uint modifiedEventBit;

        int modelId;

        ScannerCapability capability;

        bool dcuSupport;

        #endregion

        #region Public Properties

        public Guid Uid
        {
            get { return this.uid; }
            set { this.uid = value; }
        }

        public DriverProperty DriverInfo
        {
            get { return this.driver; }
            set { this.driver = value; }
        }

        public ScannerEventType EventType
        {
            get { return eventType; }
            set { eventType = value; }
        }

        public int EventCount
        {
            get { return this.eventCount; }
            set { this.eventCount = value; }
        }

        public bool ModelDependency
        {
            get { return modelDependency; }
            set { modelDependency = value; }
        }

        public bool SupportMivolixScanSetting
        {
            get { return this.supportMivolixScanSetting; }
            set { this.supportMivolixScanSetting = value; }
        }

        public string ShortTranslation
        {
            get { return this.shortTranslation; }
            set { this.shortTranslation = value; }
        }

        public string DeviceSettingAlias 
        {
            get { return deviceSettingAlias; }
            set { deviceSettingAlias = value; }
        }

        public string DevInfAlias
        {
            get { return this.devInfAlias; }
            set { this.devInfAlias = value; }
        }

        public uint ModifiedEventBit
        {
            get { return modifiedEventBit; }
            set { modifiedEventBit = value; }
        }

        public int ModelId
        {
            get { return modelId; }
            // The setter is protected, so outside code changes the model ID through SetModelId.
            protected set { modelId = value; }
        }

        public ScannerCapability Capability
        {
            get { return capability; }
            set { capability = value; }
        }

        public bool DCUSupport
        {
            get { return this.dcuSupport; }
            set { this.dcuSupport = value; }
        }

        #endregion

        #region Public Methods

        public static DeviceInfo Create(string deviceName, IniDocument doc)
        {
            DeviceInfo info = new DeviceInfo();

            // The section looked up is the one named by deviceName, and the last argument of each
            // lookup is the fallback value.
            info.DeviceSettingAlias =
                doc.GetValueAsString(deviceName,
                    "DeviceSettingAlias", "");
            info.DevInfAlias = doc.GetValueAsString(deviceName,
                    "DevInfAlias", "");
            info.EventCount =
                doc.GetValueAsInt(deviceName,
                    "ButtonNum", 0);
            // Casting an int to an enum does not check its range, so a stored number with no
            // matching member is kept as that raw value.
            info.EventType =
                (ScannerEventType)doc.GetValueAsInt(deviceName,
                    "ScannerType", 0);
            info.ModelDependency =
                doc.GetValueAsInt(deviceName,
                    "ModelDependency", 0) != 0;
            info.ModifiedEventBit =
                doc.GetValueAsUint(deviceName,
                    "ModifiedEvent", 0);
            info.ModelId =
                doc.GetValueAsInt(deviceName,
                    "ModelID", 0);
            info.ShortTranslation =
                doc.GetValueAsString(deviceName,
                    "ShortTranslation", "");
            // The EPSSetting key feeds SupportMivolixScanSetting, and any nonzero value, such as
            // 2, gives true.
            info.SupportMivolixScanSetting =
                doc.GetValueAsInt(deviceName,
                    "EPSSetting", 0) != 0;
            info.DCUSupport =
                doc.GetValueAsInt(deviceName,
                    "DCUSupport", 0) != 0;
                    

            return info;
        }

        /// <summary>
        /// Public route to the protected ModelId setter.
        /// </summary>
        public void SetModelId(int modelId)
        {
            this.ModelId = modelId;
        }

        #endregion
    }
}
