/*
 * Holds a TWAIN driver's name and version, and the per-device settings read from a device
 * information INI document. DeviceInfo.Create reads each value from the section named after the
 * device. A missing key falls back to an empty string or 0, and integer flags become true for any
 * nonzero value. Uid, DriverInfo, Capability and Address are not read here and are left for
 * callers to set.
 */
using System;
using DocumentCapture;
using DocumentCapture.Core;

namespace JobCore
{
    /// <summary>
    /// TWAIN ドライバーの情報を格納する
    /// </summary>
    public class DriverProperty
    {

        public string Name { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        /// <summary>
        /// Returns Name, so list displays show the driver name; the result is null when no name has
        /// been set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }


        public DriverProperty()
        {

        }

        public DriverProperty(string driverName, int majorVer, int minorVer)
        {
            Name = driverName;
            MajorVersion = majorVer;
            MinorVersion = minorVer;
        }

    }

    public class DeviceInfo
    {

        #region プロパティ
        /// <summary>
        /// デバイスのUID
        /// </summary>
        public Guid Uid { get; set; }

        /// <summary>
        /// TWAIN ドライバーの情報
        /// </summary>
        public DriverProperty DriverInfo { get; set; }

        /// <summary>
        /// デバイスレベルのイベントのタイプ。
        /// </summary>
        public ScannerEventType EventType { get; set; }

        /// <summary>
        /// デバイスレベルのイベントの数（ボタンの数）。
        /// </summary>
        public int EventCount { get; set; }

        public bool ModelDependency { get; set; }

        public bool SupportMivolixScanSetting { get; set; }

        public string ShortTranslation { get; set; }

        public string DeviceSettingAlias { get; set; }

        public string DevInfAlias { get; set; }

        public uint ModifiedEventBit { get; set; }

        /// <summary>
        /// The job runner combines this value with the project Id and the stream number to build
        /// the save registry name.
        /// </summary>
        public int ModelId { get; protected set; }

        public ScannerCapability Capability { get; set; }

        public bool DCUSupport { get; set; }
        
        public string Address { get; set; }
        
        #endregion

        #region ファクトリ メソッド

        /// <summary>
        /// デバイス情報の初期状態を取得する
        /// </summary>
        /// <param name="deviceName">デバイス名</param>
        /// <param name="doc">デバイス情報ファイルのデータ</param>
        /// <returns>デバイス情報ファイルを解釈して作成したデバイス情報</returns>
        public static DeviceInfo Create(string deviceName, IniDocument doc)
        {
            // Example: ModelDependency=2 gives true, while 0 or a missing key gives false.
            // ScannerType is cast without a range check, so an unlisted number becomes an unnamed
            // ScannerEventType value.
            return new DeviceInfo
            {
                DeviceSettingAlias = doc.GetValueAsString(deviceName, "DeviceSettingAlias", string.Empty),
                DevInfAlias = doc.GetValueAsString(deviceName, "DevInfAlias", string.Empty),
                EventCount = doc.GetValueAsInt(deviceName, "ButtonNum", 0),
                EventType = (ScannerEventType)doc.GetValueAsInt(deviceName, "ScannerType", 0),
                ModelDependency = (doc.GetValueAsInt(deviceName, "ModelDependency", 0) == 0) ? false : true,
                ModifiedEventBit = doc.GetValueAsUint(deviceName, "ModifiedEvent", 0),
                ModelId = doc.GetValueAsInt(deviceName, "ModelID", 0),
                ShortTranslation = doc.GetValueAsString(deviceName, "ShortTranslation", string.Empty),
                SupportMivolixScanSetting = (doc.GetValueAsInt(deviceName, "EPSSetting", 0) == 0) ? false : true,
                DCUSupport = (doc.GetValueAsInt(deviceName, "DCUSupport", 0) == 0) ? false : true
            };

        }
        /// <summary>
        /// The only public way to change ModelId after Create, since its setter is protected.
        /// </summary>
        public void SetModelId(int modelId)
        {
            ModelId = modelId;
        }
        #endregion
    }
}
