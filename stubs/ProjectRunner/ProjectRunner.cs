/*
 * STAND-IN for the scanner and its driver host: the scan helper ProjectRunner.exe, which is outside
 * code. JobRunner.exe and DeviceRunner start it from their own folder. It plays the device reached
 * through a driver at an address:
 *   /capability "<out ini>" "<driver>" "/address:<addr>"
 *       answers the capability probe: writes the capability INI that DocumentCapture.Core.
 *       ScannerCapability reads (section = the driver name, keys from the model's section of
 *       ProjectRunner.ini, EpProductName = the model) plus [ScannerStatus] with the device's own
 *       counters.
 *   /s|/preview "<profile .scp>" "<driver>" "<ScanModule.ini>" "<result ini>" "<hwnd>" ["/preview"] ["/silent"] [" /address:<addr>"]
 *       scans: every image file of the input folder (DCPS_SCAN_INPUT, else [Settings] InputFolder of
 *       ProjectRunner.ini), in name order, becomes one page, saved as PNG with the profile's
 *       resolution as its DPI into <DCPS temp>/<this process id, 8 hex digits>, the folder
 *       DeviceRunner keeps for it; the result INI lists them ([file] count, 1..N), gives
 *       [ScanResult] ReturnCode and the counters after the scan. While a file named "hold" lies in
 *       the input folder the paper is held in the feeder: the scan waits until it is taken away.
 * The model is the first DS- number in the driver name. Counters are kept per address in
 * <StateFolder>/<address>.ini: ADF pages raise ADFScanCount and ConsumableCount1, flatbed pages
 * FlatbedScanCount. A model missing from ProjectRunner.ini does not answer (exit code 1, or
 * ReturnCode 8204 for a scan).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using DocumentCapture.Core;

namespace ProjectRunner
{
    static class Program
    {
        private const string StatusSection = "ScannerStatus";
        private const int UnknownError = 0x200c;
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".tif", ".tiff", ".gif" };

        private static IniDocument settings = new IniDocument();

        static int Main(string[] args)
        {
            settings.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ProjectRunner.ini"));
            if (args.Length >= 3 && args[0] == "/capability")
            {
                return Probe(args[1], args[2], GetAddress(args));
            }
            if (args.Length >= 5 && (args[0] == "/s" || args[0] == "/preview"))
            {
                return Scan(args[1], args[2], args[4], GetAddress(args));
            }
            Console.Error.WriteLine("ProjectRunner: unknown command line");
            return 1;
        }

        /// <summary>
        /// The value of the /address: argument; DeviceRunner passes it with a leading space.
        /// </summary>
        private static string GetAddress(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.Trim().StartsWith("/address:"))
                {
                    return arg.Trim().Substring("/address:".Length);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The model section of ProjectRunner.ini for the driver, or null when there is none.
        /// </summary>
        private static string GetModel(string driverName)
        {
            int i = driverName.IndexOf("DS-");
            if (i < 0)
            {
                return null;
            }
            int end = i + 3;
            while (end < driverName.Length && char.IsDigit(driverName[end]))
            {
                end++;
            }
            string model = driverName.Substring(i, end - i);
            return settings.GetSectionKeys(model).GetEnumerator().MoveNext() ? model : null;
        }

        private static int Probe(string outFile, string driverName, string address)
        {
            string model = GetModel(driverName);
            if (model == null)
            {
                Console.Error.WriteLine("ProjectRunner: no device answers for " + driverName);
                return 1;
            }

            IniDocument cap = new IniDocument();
            foreach (string key in settings.GetSectionKeys(model))
            {
                if (key != "ConsumableLimit1")
                {
                    cap.SetValueAsString(driverName, key, settings.GetValueAsString(model, key, string.Empty));
                }
            }
            cap.SetValueAsString(driverName, "EpProductName", model);
            CopyStatus(LoadState(model, address), cap);
            cap.Save(outFile);
            return 0;
        }

        private static int Scan(string profileFile, string driverName, string resultFile, string address)
        {
            IniDocument result = new IniDocument();
            string model = GetModel(driverName);
            if (model == null)
            {
                result.SetValueAsInt("ScanResult", "ReturnCode", UnknownError);
                result.Save(resultFile);
                return 1;
            }

            IniDocument profile = new IniDocument();
            profile.Load(profileFile);
            int dpi = profile.GetValueAsInt("General", "Resolution", 200);
            DocumentSource source = (DocumentSource)profile.GetValueAsInt("General", "DocSource", 0);

            // DeviceRunner keeps <its temp folder>/<our process id> for the pages; its temp folder
            // is the parent of the one holding the result file.
            string pageDir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(resultFile))),
                Process.GetCurrentProcess().Id.ToString("X8"));
            Directory.CreateDirectory(pageDir);

            while (File.Exists(Path.Combine(GetInputFolder(), "hold")))
            {
                Thread.Sleep(200);
            }
            List<string> inputs = GetInputFiles();
            for (int i = 0; i < inputs.Count; i++)
            {
                string page = Path.Combine(pageDir, "page" + (i + 1).ToString("D4", CultureInfo.InvariantCulture) + ".png");
                using (Bitmap bitmap = new Bitmap(inputs[i]))
                {
                    SavePage(bitmap, page, dpi);
                }
                result.SetValueAsString("file", (i + 1).ToString(CultureInfo.InvariantCulture), page);
            }
            result.SetValueAsInt("file", "count", inputs.Count);
            result.SetValueAsInt("ScanResult", "ReturnCode", 0);

            // Pages go through the feeder unless the flatbed is asked for or the model has no feeder.
            IniDocument state = LoadState(model, address);
            bool adf = source != DocumentSource.Flatbed && settings.GetValueAsInt(model, "DuplexAuailable", 0) > 0;
            if (adf)
            {
                AddCount(state, "ADFScanCount", inputs.Count);
                AddCount(state, "ConsumableCount1", inputs.Count);
            }
            else
            {
                AddCount(state, "FlatbedScanCount", inputs.Count);
            }
            state.Save(GetStateFile(address));

            CopyStatus(state, result);
            result.Save(resultFile);
            return 0;
        }

        /// <summary>
        /// Saves the page as PNG with its resolution. libgdiplus writes no pHYs chunk, so it is put
        /// in here, right after IHDR (which ends at byte 33).
        /// </summary>
        private static void SavePage(Bitmap bitmap, string file, int dpi)
        {
            using (MemoryStream png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                byte[] data = png.ToArray();
                uint pixelsPerMeter = (uint)Math.Round(dpi / 0.0254);
                byte[] chunk = new byte[21];
                PutUInt32(chunk, 0, 9);
                new byte[] { (byte)'p', (byte)'H', (byte)'Y', (byte)'s' }.CopyTo(chunk, 4);
                PutUInt32(chunk, 8, pixelsPerMeter);
                PutUInt32(chunk, 12, pixelsPerMeter);
                chunk[16] = 1;
                PutUInt32(chunk, 17, Crc32(chunk, 4, 13));
                using (FileStream fs = File.Create(file))
                {
                    fs.Write(data, 0, 33);
                    fs.Write(chunk, 0, chunk.Length);
                    fs.Write(data, 33, data.Length - 33);
                }
            }
        }

        private static void PutUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint Crc32(byte[] buffer, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        /// <summary>
        /// The image files of the input folder in name order; none when no folder is set.
        /// </summary>
        private static List<string> GetInputFiles()
        {
            string folder = GetInputFolder();
            List<string> files = new List<string>();
            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("ProjectRunner: no input folder (set DCPS_SCAN_INPUT)");
                return files;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Array.IndexOf(ImageExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                {
                    files.Add(file);
                }
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        private static string GetInputFolder()
        {
            string folder = Environment.GetEnvironmentVariable("DCPS_SCAN_INPUT");
            if (string.IsNullOrEmpty(folder))
            {
                folder = settings.GetValueAsString("Settings", "InputFolder", string.Empty);
            }
            return folder;
        }

        private static string GetStateFile(string address)
        {
            string folder = settings.GetValueAsString("Settings", "StateFolder", string.Empty);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "ProjectRunner");
            }
            return Path.Combine(folder, address.Replace(':', '_').Replace('/', '_') + ".ini");
        }

        /// <summary>
        /// The device's counters; a device seen for the first time starts at zero with its
        /// model's consumable limit.
        /// </summary>
        private static IniDocument LoadState(string model, string address)
        {
            IniDocument state = new IniDocument();
            state.Load(GetStateFile(address));
            foreach (string key in new string[] { "ADFScanCount", "FlatbedScanCount", "ConsumableCount1" })
            {
                state.SetValueAsInt(StatusSection, key, state.GetValueAsInt(StatusSection, key, 0));
            }
            state.SetValueAsInt(StatusSection, "ConsumableLimit1",
                state.GetValueAsInt(StatusSection, "ConsumableLimit1", settings.GetValueAsInt(model, "ConsumableLimit1", 100000)));
            return state;
        }

        private static void AddCount(IniDocument state, string key, int pages)
        {
            state.SetValueAsInt(StatusSection, key, state.GetValueAsInt(StatusSection, key, 0) + pages);
        }

        private static void CopyStatus(IniDocument state, IniDocument target)
        {
            foreach (string key in state.GetSectionKeys(StatusSection))
            {
                target.SetValueAsString(StatusSection, key, state.GetValueAsString(StatusSection, key, string.Empty));
            }
        }
    }
}
