/*
 * Lists the locally installed printers whose driver name contains a fixed marker text, and tells
 * the settings UI which extra options each one offers. The constructor runs InitPrinter once.
 * InitPrinter first waits for the print spooler, then asks a cached WMI map of printer name to
 * driver name whether each installed printer qualifies. It stores each qualifying printer's
 * duplex, colour and paper-size capabilities in printerInfoDict. The public query methods read
 * only that dictionary, keyed by printer name, and GetSubordinatePropertyConverter hands out the
 * converter that moves each option between its text form and the print action.
 */
using System;
using System.Collections.Generic;
using Mivolix.Action.Print;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action.Print
{
    /// <summary>
    /// Printer のPropertyConverter。
    /// プリンタ名 コンバータクラスです。
    /// </summary>
    public class PrinterNameConverter : ICustomPropertyConverter
    {
        /// <summary>
        /// ビジネスロジック側の値をUIに表示する値に変換
        /// </summary>
        /// <param name="action">IAction</param>
        /// <returns>UIに表示する値</returns>
        public object GetPropertyValue(IAction action)
        {
            PrintActionImpl printAct=(PrintActionImpl)action;
            // The selected printer name passes through as is, with no conversion.
            return printAct.PrinterName; 
        }

        /// <summary>
        /// UIから入力された値をビジネスロジック側の値にしてIActionにセットする
        /// </summary>
        /// <param name="action">IAction</param>
        /// <param name="propertyValue">UIに表示する値</param>
        public void SetPropertyValue(IAction action,object propertyValue)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;
            // Non-string values are ignored, and the name is not checked against the list from
            // GetEnumValues.
            if (propertyValue is string)
            {
                printAct.PrinterName = (string)propertyValue;
            }
        }
    }

    /// <summary>
    /// Printer のPropertyBuilderクラスです。
    /// </summary>
    public class PrinterInitializer : IPropertyBuilder
    {
        /// <summary>
        /// Snapshot of one printer's capabilities, taken once in InitPrinter; the protected setters
        /// mean only the constructor or a derived class can change them.
        /// </summary>
        private class PrinterInfo
        {
            public PrinterInfo(string name, bool canDuplex, bool supportColor, System.Drawing.Printing.PaperSize[] sizes)
            {
                this.Name = name;
                this.CanDuplex = canDuplex;
                this.SupportColor = supportColor;
                this.PaperSizes = sizes;
            }

            public string Name
            {
                get;
                protected set;
            }

            public bool CanDuplex
            {
                get;
                protected set;
            }

            public bool SupportColor
            {
                get;
                protected set;
            }

            public System.Drawing.Printing.PaperSize[] PaperSizes
            {
                get;
                protected set;
            }
        }

        /// <summary>
        /// Printer name to driver name, built lazily by CacheDriverName on first use and never
        /// refreshed, so printers added later are not seen by this instance.
        /// </summary>
        private Dictionary<string, string> printerDriverDict = null;

        /// <summary>
        /// 指定したプリンタのドライバがEPSONプリンタのものか判定する.
        /// </summary>
        /// <param name="printerName">プリンタ名.</param>
        /// <returns>EPSONプリンタならtrue, EPSON以外のプリンタならfalseを返す.</returns>
        public bool IsMivolixDriver(string printerName)
        {
            try
            {
                // The WMI query can throw ManagementException here, which the catch below turns
                // into false for this printer.
                this.CacheDriverName();
                // Linear scan with an exact, case-sensitive comparison; a name missing from the
                // map falls through to false.
                foreach (string key in this.printerDriverDict.Keys)
                {
                    if (key == printerName)
                    {
                        string driverName = this.printerDriverDict[key];
                        driverName = driverName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                        // A substring match: the marker text may appear anywhere in the driver
                        // name, in any case.
                        return driverName.IndexOf("MIVOLIX", StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
            }
            catch (System.Management.ManagementException)
            {
                // do nothing.
            }
            catch (NotImplementedException)
            {
                // No WMI (Mono): the CUPS queues' make-and-model stand for the driver names, and
                // the lookup above is made again on them.
                this.printerDriverDict = GetCupsDriverNames();
                return this.IsMivolixDriver(printerName);
            }

            // Reached for unknown printers and when WMI fails, so such printers are left out of
            // the list.
            return false;
        }

        /// <summary>
        /// プリンタ名と、ドライバ名のDictionaryをセットする.
        /// </summary>
        private void CacheDriverName()
        {
            // The map is built only once, and later calls reuse it.
            if (this.printerDriverDict == null)
            {
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Printer"))
                {
                    // The dictionary is assigned only after enumeration completes, so if Get
                    // throws part-way, nothing is cached and a later call retries.
                    Dictionary<string, string> driverDict = new Dictionary<string, string>();
                    using (System.Management.ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (var printer in results)
                        {
                            using (printer)
                            {
                                try
                                {
                                    // The indexer assignment keeps the last driver for a repeated name
                                    // instead of throwing. A printer whose properties cannot be read or
                                    // cast is skipped by the catch.
                                    string key = (string)printer["Name"];
                                    driverDict[key] = (string)printer["DriverName"];
                                }
                                catch (Exception)
                                {
                                    // 情報を取得できないプリンタは無視して、次のプリンタの処理を続ける
                                }
                            }
                        }
                    }

                    this.printerDriverDict = driverDict;
                }
            }
        }

        /// <summary>
        /// One CUPS destination (cups_dest_t), as cupsGetDests returns them.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private struct CupsDest
        {
            public System.IntPtr Name;
            public System.IntPtr Instance;
            public int IsDefault;
            public int NumOptions;
            public System.IntPtr Options;
        }

        [System.Runtime.InteropServices.DllImport("libcups", EntryPoint = "cupsGetDests")]
        private static extern int CupsGetDests(out System.IntPtr dests);

        [System.Runtime.InteropServices.DllImport("libcups", EntryPoint = "cupsGetOption")]
        private static extern System.IntPtr CupsGetOption(string name, int numOptions, System.IntPtr options);

        [System.Runtime.InteropServices.DllImport("libcups", EntryPoint = "cupsFreeDests")]
        private static extern void CupsFreeDests(int numDests, System.IntPtr dests);

        /// <summary>
        /// プリンタ名と、CUPSのmake-and-model(ドライバ名に当たる)のDictionaryを返す.
        /// </summary>
        private static Dictionary<string, string> GetCupsDriverNames()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            System.IntPtr dests;
            int count = CupsGetDests(out dests);
            for (int i = 0; i < count; i++)
            {
                CupsDest dest = (CupsDest)System.Runtime.InteropServices.Marshal.PtrToStructure(new System.IntPtr(dests.ToInt64() + i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(CupsDest))), typeof(CupsDest));
                // A queue without a make-and-model gets an empty driver name.
                result[System.Runtime.InteropServices.Marshal.PtrToStringAnsi(dest.Name)] = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(CupsGetOption("printer-make-and-model", dest.NumOptions, dest.Options)) ?? string.Empty;
            }
            CupsFreeDests(count, dests);
            return result;
        }

        /// <summary>
        /// Dictionary[printerName]に格納された情報を、配列に変換して返す.
        /// </summary>
        /// <returns>プリンタ情報が格納されたDictionaryを配列形式を変換した値.</returns>
        public string[] GetEnumValues()
        {
            // Normally already true, because the constructor calls InitPrinter.
            if (!this.hasInit)
            {
                this.InitPrinter();
            }

            List<string> result = new List<string>();
            // Names follow Dictionary enumeration order, which is not guaranteed; an empty array
            // means no qualifying printer was found.
            foreach (string printerName in this.printerInfoDict.Keys)
            {
                result.Add(printerName);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Qualifying printers keyed by name, the only source for the query methods below.
        /// </summary>
        private Dictionary<string, PrinterInfo> printerInfoDict = new Dictionary<string, PrinterInfo>();

        private List<PrinterInfo> printers = new List<PrinterInfo>();

        /// <summary>
        /// Set only at the end of InitPrinter, so an exception during the scan leaves it false and
        /// the next call scans again.
        /// </summary>
        private bool hasInit = false;

        /// <summary>
        /// Printer のコンストラクタです。
        /// </summary>
        public PrinterInitializer()
        {
            // Runs the full scan on the constructing thread, including the spooler wait of up to
            // 100 sleeps of 5 s, about 8 minutes 20 seconds.
            this.InitPrinter();
        }

        /// <summary>
        /// プリンタ情報を取得し、格納する.
        /// </summary>
        private void InitPrinter()
        {
            if (this.hasInit)
            {
                return;
            }

            // Must come before InstalledPrinters, which depends on the spooler; if the wait gives
            // up, the scan still goes ahead.
            try
            {
                this.WaitUntilLocalPrintServerIsReady();
            }
            catch (DllNotFoundException)
            {
                // No winspool (Mono): CUPS answers InstalledPrinters without a wait.
            }
            System.Drawing.Printing.PrinterSettings.StringCollection strsPrinter = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            foreach (string name in strsPrinter)
            {
                // The first call triggers the WMI query that fills printerDriverDict.
                if (this.IsMivolixDriver(name))
                {
                    System.Drawing.Printing.PrinterSettings printer = new System.Drawing.Printing.PrinterSettings();
                    // Setting PrinterName makes the PaperSizes, CanDuplex and SupportsColor reads
                    // below refer to this printer.
                    printer.PrinterName = name;

                    // Copies the PaperSizeCollection into a plain array that is kept in
                    // PrinterInfo.
                    List<System.Drawing.Printing.PaperSize> paperList = new List<System.Drawing.Printing.PaperSize>();
                    foreach (System.Drawing.Printing.PaperSize paper in printer.PaperSizes)
                    {
                        paperList.Add(paper);
                    }

                    // Keyed by PrinterName, so a repeated name overwrites the earlier entry.
                    this.printerInfoDict[printer.PrinterName] = new PrinterInfo(printer.PrinterName, printer.CanDuplex, printer.SupportsColor, paperList.ToArray());
                }
            }

            this.hasInit = this.printerDriverDict != null;
        }

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read OpenPrinter's failure code in
        /// the wait loop.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out System.IntPtr phPrinter, System.IntPtr pDefault);

        [System.Runtime.InteropServices.DllImport("winspool.drv", EntryPoint = "ClosePrinter", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern bool ClosePrinter(System.IntPtr phPrinter);

        /// <summary>
        /// サービスが Print Spooler サービスに接続できるまで待機する
        /// 
        /// プリント サーバーの準備が完了していない場合（OS起動時の初回ログイン直後）は、
        /// スプールサービスのカタログの初期化が完了していない可能性があり、
        /// 例外 RemoteException（システム エラー 1801）が発生する場合があります。
        /// 最大100回まで、5秒ごとに初期化完了を確認することで、エラーで処理を終了してしまうことを防ぎます。
        /// 上記処理でも解消されない場合は、待機を終了します。
        /// </summary>
        private void WaitUntilLocalPrintServerIsReady()
        {
            bool available = false;
            int count = 0;

            // プリント サーバーの準備が完了するまで 5秒ごとに確認する（最大 100回繰り返す）
            while (!available)
            {
                System.IntPtr hPrinter;
                // A null printer name opens the local print server, so success means the spooler
                // answers; the handle is closed at once.
                if (OpenPrinter(null, out hPrinter, System.IntPtr.Zero))
                {
                    ClosePrinter(hPrinter);
                    available = true;
                }
                else
                {
                    // システム エラー 1801（Print Spooler サーバーのカタログ初期化が完了していない）
                    if ((System.Runtime.InteropServices.Marshal.GetLastWin32Error() != 1801) || (count >= 100))
                    {
                        break;
                    }

                    // Blocks the calling thread for the whole wait.
                    System.Threading.Thread.Sleep(5000);
                    count++;
                }
            }
        }

        /// <summary>
        /// 指定したプロパティ名のプロパティが持つ制約の一覧を取得する
        /// </summary>
        /// <param name="valueOfParent">プロパティの親のプロパティの値</param>
        /// <param name="propertyName">プロパティの名前</param>
        /// <returns>プロパティの値の候補の配列</returns>
        public string[] GetSubordinatePropertyEnumValues(string valueOfParent, string propertyName)
        {
            // Calls InitPrinter each time; it returns at once after the first scan has completed.
            this.InitPrinter();

            // An unknown printer name or any property other than PaperSize gives an empty array,
            // never null.
            if (this.printerInfoDict.ContainsKey(valueOfParent))
            {
                if (propertyName == "PaperSize")
                {
                    List<string> result = new List<string>();
                    System.Drawing.Printing.PaperSize[] value = this.printerInfoDict[valueOfParent].PaperSizes;

                    foreach (System.Drawing.Printing.PaperSize size in value)
                    {
                        // Only display names are returned; PaperSizeConverter stores the chosen
                        // one as the action's PaperName.
                        result.Add(size.PaperName);
                    }

                    return result.ToArray();
                }
            }

            return new string[] { };
        }

        /// <summary>
        /// プロパティの制約の型情報を取得する
        /// </summary>
        /// <param name="valueOfParent">プロパティの親のプロパティの値</param>
        /// <param name="propertyName">プロパティの名前</param>
        /// <returns>型情報を表す文字列(int, bool, string等)　またはEnumeration</returns>
        public string GetSubordinatePropertyType(string valueOfParent, string propertyName)
        {
            this.InitPrinter();

            // UseDuplex and UseColor report "bool" even for a printer that lacks them, because
            // GetSubordinatePropertyNames decides which options are shown; unknown printers or
            // names give string.Empty.
            if (this.printerInfoDict.ContainsKey(valueOfParent))
            {
                if (propertyName == "UseDuplex")
                {
                    return "bool";
                }
                else if (propertyName == "UseColor")
                {
                    return "bool";
                }
                else if (propertyName == "PaperSize")
                {
                    return "Enumeration";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 指定した値が持つプロパティの一覧を取得する
        /// </summary>
        /// <param name="valueOfParent">プロパティの親の値</param>
        /// <returns>プロパティの名前の配列</returns>
        public string[] GetSubordinatePropertyNames(string valueOfParent)
        {
            this.InitPrinter();

            if (this.printerInfoDict.ContainsKey(valueOfParent))
            {
                List<string> result = new List<string>();

                // An option is listed only when the printer reports that capability, so a simplex
                // monochrome printer yields just PaperSize.
                if (this.printerInfoDict[valueOfParent].CanDuplex)
                {
                    result.Add("UseDuplex");
                }

                if (this.printerInfoDict[valueOfParent].SupportColor)
                {
                    result.Add("UseColor");
                }

                // PaperSize is always offered for a known printer, even if its paper list is
                // empty.
                result.Add("PaperSize");
                return result.ToArray();
            }

            return new string[] { };
        }

        /// <summary>
        /// Converterクラスを取得する
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>プロパティ名に対応したConverterを返す</returns>
        public ICustomPropertyConverter GetSubordinatePropertyConverter(string propertyName)
        {
            // Needs no printer scan. Names are matched case-sensitively, an unknown name returns
            // null, and a new converter is created on each call; UseColor's converter inverts
            // UseBW.
            if (propertyName == "UseDuplex")
            {
                return new DuplexConverter();
            }
            else if (propertyName == "UseColor")
            {
                return new ColorConverter();
            }
            else if (propertyName == "PaperSize")
            {
                return new PaperSizeConverter();
            }
            else if (propertyName == "PrinterName")
            {
                return new PrinterNameConverter();
            }

            return null;
        }
    }
}
