/*
 * Writes driver data into a settings file and reads it back unchanged; then sets it to null and
 * saves over the same file, expecting null on reading rather than the earlier text.
 */
using System;
using System.IO;
using DocumentCapture.Core;
using Xunit;

namespace Core.Tests
{
    public class ScanSettingTests
    {
        [Fact]
        public void DriverDataClearedAndSavedAgainStaysCleared()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".scp");
            ScanSetting setting = new ScanSetting();
            setting.CustomDSData = "[Driver]\r\nMode=1\r\n";
            setting.Save(file);
            Assert.Equal(setting.CustomDSData, new ScanSetting(file).CustomDSData);

            setting.CustomDSData = null;
            setting.Save(file);
            Assert.Null(new ScanSetting(file).CustomDSData);
        }
    }
}
