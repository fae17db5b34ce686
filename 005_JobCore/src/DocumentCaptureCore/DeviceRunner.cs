/*
 * Runs the scan process that sits next to this assembly, waits for it to finish, and turns the
 * INI-style result file it writes into a list of scanned file paths and a ScanResult. The public
 * DoScan builds a quoted command line with MakeScanCommand and EscapeArgument, deletes any old
 * result file, and calls the private DoScan. The private DoScan starts the process at below-normal
 * priority, records a per-process temp folder in the ProjectStorage, and maps the ReturnCode that
 * CreateResultFileList reads. ProcessScanResult then keeps the files, deletes them and throws on
 * cancel, or throws on busy when not silent. Scanner counters from the same result file go into
 * storage.ScanStatus, and the result file is deleted on every path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Security.Principal;
using System.Collections.Generic;
using JobCore;
using DocumentCapture;
using DocumentCapture.Core;

namespace DocumentCaptureCore
{
    /// <summary>
    /// デバイス制御を行うクラス。
    /// </summary>
    public class DeviceRunner
    {
        //
        // プロセスの戻り値
        //
        private const int CancelCode = 0x200D;		// 8205
        /// <summary>
        /// The private DoScan maps CancelCode and this code to ScanResult.Cancelled, BusyCode to
        /// Busy, NoErrorCode to Success and any other value to Failure.
        /// </summary>
        private const int UnknownError = 0x200c;	// 8204 予期しないエラー（SpecializedScanが取得できないなど）
        private const int BusyCode = 0x200F;		// 8207 Busy状態。スキャン不可の処理中状態
        private const int NoErrorCode = 0;

        /// <summary>
        /// The public DoScan looks for this file in the folder of the executing assembly.
        /// </summary>
        private const string ScanProcessName = "ProjectRunner.exe";

        /// <summary>
        /// スキャン動作を行います。
        /// </summary>
        /// <param name="resultFile">結果情報を返却するファイル名</param>
        /// <param name="runner">デバイス制御ランナーのパスを示す文字列</param>
        /// <param name="cmd">ドキュメントキャプチャーを起動するコマンド</param>
        /// <param name="fileNameList">スキャン動作で生成されたファイル名の一覧</param>
        /// <returns>スキャンの状態を表す値</returns>
        private static ScanResult DoScan(string resultFile, string runner, string cmd, out List<string> fileNameList, ProjectStorage storage)
        {    
            int pid = -1;
            // Cleared first so the storage keeps no folder from an earlier scan if creating this
            // run's folder fails below.
            storage.RunnerTempDir = string.Empty;
            fileNameList = new List<string>();

            // The process object is disposed at the end of the using block, and the result file is
            // only read after the process has exited.
            using (Process p = Process.Start(runner, cmd))
            {
                // Lowering the priority is best effort. Any exception, such as the one thrown when
                // the process has already exited, is ignored and the scan goes on.
                try
                {
                    p.PriorityClass = ProcessPriorityClass.BelowNormal;
                }
                catch
                {
                    // pass through if the process priority class is not changed.
                }

                pid = p.Id;
                try
                {
                    // The folder is named by the process id as eight hex digits, so pid 4660 gives
                    // the folder 00001234 under SpecialPath.DcpsTempDir.
                    string tempDir = Path.Combine(SpecialPath.DcpsTempDir, pid.ToString("X8"));
                    Directory.CreateDirectory(tempDir);
                    // Set only after the folder exists, so RunnerTempDir stays empty if creation
                    // throws.
                    storage.RunnerTempDir = tempDir;
                }
                catch
                {
                    // pass through if the temp dir in not created.
                }
                if (p != null)
                {
                    // Blocks the calling thread until the scan process ends, with no timeout.
                    p.WaitForExit();

                    // Fills fileNameList from the result file and returns its ReturnCode. That
                    // code is 0 when the key is absent, so a missing code counts as Success.
                    int code = CreateResultFileList(resultFile, fileNameList);

                    if (code == CancelCode || code == UnknownError)
                    {
                        return ScanResult.Cancelled;
                    }
                    else if (code == BusyCode)
                    {
                        return ScanResult.Busy;
                    }
                    else if (code != NoErrorCode)
                    {
                        return ScanResult.Failure;
                    }
                }
            }
            // Reached when the return code equals NoErrorCode.
            return ScanResult.Success;
        }

        /// <summary>
        /// 動作結果を格納したファイルを読み込み、生成されたファイル名の一覧を返す
        /// </summary>
        /// <param name="resultFile">結果情報を返却するファイル名</param>
        /// <param name="fileNameList">スキャン動作で生成されたファイル名の一覧</param>
        private static int CreateResultFileList(string resultFile, List<string> fileNameList)
        {
            IniDocument ini = new IniDocument();
            ini.Load(resultFile);
            // Reads the count first, then keys 1 to count, keeping each path that exists on disk
            // and was not already listed, in key order. For example, count=3 with 1=a.tif, 2=a.tif
            // and a third path that no longer exists yields only a.tif. A missing count gives 0
            // and leaves the list empty.
            int fileCount = ini.GetValueAsInt("file", "count", 0);

            Dictionary<string, string> dict = new Dictionary<string, string>();

            for (int i = 0; i < fileCount; i++)
            {
                // Keys are 1-based and formatted with the invariant culture, so the names looked
                // up are "1", "2" and so on in any current culture.
                string key = (i + 1).ToString(CultureInfo.InvariantCulture);
                string resultFileName = ini.GetValueAsString("file", key, string.Empty);

                // ファイルが存在するかチェック
                if (File.Exists(resultFileName) && dict.ContainsKey(resultFileName) == false)
                {
                    // 重複するファイル名を無効にするために重複チェックを行う
                    dict[resultFileName] = string.Empty;
                    fileNameList.Add(resultFileName);
                }
            }

            // 終了コードを取得する
            int returnCode = ini.GetValueAsInt("ScanResult", "ReturnCode", 0);
            return returnCode;
        }

        #region Temp

        /// <summary>
        /// Because of the Conditional attribute, calls to this method stay in place only in builds
        /// that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugConfirmPoitnerSize()
        {
            // Throws in any process whose pointers are not 4 bytes wide, which means any 64-bit
            // process.
            if (IntPtr.Size != 4)
            {
                // You MUST NOT get here !!!
                // Please use explict cast IntPtr, like 'IntPtr.ToInt32 method'.
                throw new InvalidOperationException();
            }
        }
        #endregion

        public static bool StartRequest { get; set; }

        /// <summary>
        /// スキャン動作を行います。
        /// </summary>
        /// <param name="parentWndHandle">親ウィンドウのハンドル</param>
        /// <param name="device">利用するスキャナーの情報</param>
        /// <param name="profilePath">プロファイルファイルのパス</param>
        /// <param name="previewScan">プレビュースキャンを行うか否かを示すブール値。trueであれば行う。デフォルトはfalse。</param>
        /// <param name="showContinueScanDialog">読み取りを続行するかを選択する確認ダイアログを表示するかどうか。true なら表示する。</param>
        /// <param name="isSilent">サイレント実行するかを示すブール値。trueであれば行う。デフォルトはfalse。</param>
        /// <param name="resultCode">スキャン動作の結果。</param>
        /// <returns>スキャンで取得したファイルのパスの一覧</returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static List<string> DoScan(IntPtr parentWndHandle, DeviceInfo device, string profilePath, bool previewScan, bool showContinueScanDialog, bool isSilent, out ScanResult resultCode, ProjectStorage storage)
        {
            // Collects the files kept from the scan. This list is returned unless a cancel or busy
            // exception leaves the method.
            List<string> allResultFiles = new List<string>();

            // スキャンした結果を受けるファイル
            //
            // フォルダは作らない。作ってしまうと、起動した側のユーザが削除できないので。
            string resultFile = storage.CreateTempFileName();

            // 念のための初期化
            resultCode = ScanResult.Success;

            // The outer try exists for its finally. OperationCanceledException and
            // ApplicationException from ProcessScanResult are not caught here; they reach the
            // caller after the result file is deleted.
            try
            {
                try
                {
                    // The scan process is expected in the same folder as the assembly that holds
                    // this class.
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string scanProcessPath = Path.Combine(directory, ScanProcessName);

                    // The command embeds the path of resultFile, which the private DoScan reads
                    // back after the process exits.
                    string scanCommand = MakeScanCommand(parentWndHandle, device, profilePath, previewScan, isSilent, resultFile);

                    do
                    {
                        // スキャンプロジェクト側で書き出すファイルまで削除しないよう
                        // プロセス側でファイル名を決めるように変更したため、スキャン開始前に削除
                        DeleteResultTemp(resultFile);

                        List<string> resultFileList;

                        // スキャンする場合はプロセス起動
                        ScanResult result = DoScan(resultFile, scanProcessPath, scanCommand, out resultFileList, storage);
                        resultCode = result;

                        // allResultFiles is the list that grows. resultFileList holds only this
                        // run's files, which are added to it or deleted, depending on the result.
                        ProcessScanResult(isSilent, allResultFiles, resultFileList, result);
                        
                        if (previewScan)
                        {
                            break;
                        }

                        if (showContinueScanDialog && !isSilent)
                        {
                            break;
                        }
                        else
                        {
                            break;
                        }

                    } while (false) ;

                    // The counters come from the same result file, read after the process has
                    // ended. ScanPageCount is the number of files kept, not a value from the file.
                    DeviceRunner.ScanStatus status = new ScanStatus(resultFile); 
                    storage.ScanStatus.ADFScanCount = status.ADFScanCount;
                    storage.ScanStatus.ConsumableCount1 = status.ConsumableCount1;
                    storage.ScanStatus.ConsumableLimit1 = status.ConsumableLimit1;
                    storage.ScanStatus.FlatbedScanCount = status.FlatbedScanCount;
                    storage.ScanStatus.ScanPageCount = allResultFiles.Count;

                }
                catch (IOException)
                {
                    // An IOException reports Failure and returns whatever files were collected
                    // before it.
                    resultCode = ScanResult.Failure;
                }
                catch (System.Security.SecurityException)
                {
                }
            }
            finally
            {
                // Runs on every path out of the method, including the exceptions thrown for cancel
                // and busy.
                if (File.Exists(resultFile))
                {
                    File.Delete(resultFile);
                }
            }
            return allResultFiles;
        }

        /// <summary>
        /// スキャン結果の取り扱いを行います。
        /// </summary>
        /// <param name="isSilent">静音モードかを示すフラグ</param>
        /// <param name="fileNameList">ファイル名を示すリスト</param>
        /// <param name="results">結果を示すリスト</param>
        /// <param name="result">結果を示す値</param>
        private static void ProcessScanResult(bool isSilent, List<string> fileNameList, List<string> results, ScanResult result)
        {
            // Failure keeps the files the process reported, just like Success, so a failed scan
            // still returns the pages it produced.
            switch (result)
            {
                case ScanResult.Failure:
                case ScanResult.Success:
                    AddFiles(fileNameList, results);
                    break;
                case ScanResult.Cancelled:
                    DoCancelScan(results);
                    break;
                case ScanResult.Busy:
                    // A busy scan in silent mode adds nothing and does not throw; the caller only
                    // sees ScanResult.Busy in resultCode.
                    if (!isSilent)
                    {
                        // ビジーの場合、表示する
                        throw new ApplicationException(JobCore.Properties.Resources.String_ScannerBusy);
                    }
                    break;
                default:
                    break;
            }

        }

        private static void ShowBusyError()
        {            
        }

        /// <summary>
        /// 現在のスキャン動作を中止します。
        /// </summary>
        /// <param name="results">結果を表すリスト</param>
        private static void DoCancelScan(List<string> results)
        {
            // Deletes each file from this run, ignoring files whose deletion raises IOException.
            // It then throws, so the caller skips the status update and returns no list.
            foreach (string file in results)
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                }
            }
            throw new OperationCanceledException();
        }

        /// <summary>
        /// ファイル名を書き込む
        /// </summary>
        /// <param name="fileNameList">ファイル名リスト</param>
        /// <param name="results">追加するスキャン結果を表すリスト</param>
        private static void AddFiles(List<string> fileNameList, List<string> results)
        {
            // Appends in the given order and does not remove duplicates between the two lists.
            foreach (string resultFile in results)
            {
                fileNameList.Add(resultFile);
            }

        }

        /// <summary>
        /// 結果ファイルが残っていれば削除します。
        /// </summary>
        /// <param name="resultFile">結果情報を返却するファイル名</param>
        private static void DeleteResultTemp(string resultFile)
        {
            // Any exception is swallowed, so a file that cannot be deleted does not stop the scan
            // from starting.
            try
            {
                if (File.Exists(resultFile))
                {
                    File.Delete(resultFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// コマンドライン引数として二重引用符内に埋め込めるよう値をエスケープします。
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null and empty values come back unchanged. Concatenated into the command, either one
            // gives an empty quoted argument.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder builder = new StringBuilder();
            int backslashes = 0;
            // Backslashes are counted rather than copied, because how they must be written depends
            // on whether a quote follows them.
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n backslashes are written as 2n+1, so the backslashes and the
                // quote both survive as literal text. Elsewhere they are written unchanged. For
                // example, a"b becomes a\"b.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled because the caller puts a closing quote right after
            // the value. For example, C:\dir\ becomes C:\dir\\.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        /// <summary>
        /// デバイス制御プロセスに受け渡すコマンドを作成します。
        /// </summary>
        /// <param name="parentWndHandle">親ウィンドウのハンドル</param>
        /// <param name="device">使用するデバイス情報</param>
        /// <param name="profilePath">使用するプロファイルのパス</param>
        /// <param name="previewScan">プレビュースキャンか通常のスキャンかを表す値</param>
        /// <param name="isSilent">静音モードかを表す値</param>
        /// <returns>デバイス制御プロセスに受け渡す起動コマンド</returns>
        private static string MakeScanCommand(IntPtr parentWndHandle, DeviceInfo device, string profilePath, bool previewScan, bool isSilent, string resultFile)
        {
            string scanCommand = string.Empty;
            // The leading switch picks the mode: /preview for a preview scan, /s otherwise.
            if (previewScan)
            {
                scanCommand = "/preview ";
            }
            else
            {
                scanCommand = "/s " ;
            }
                
            // The positional arguments follow in a fixed order: profile path, driver name,
            // SpecialPath.DeviceInfoFile and the result file, each one escaped and quoted.
            scanCommand += " \"" + EscapeArgument(profilePath) + "\"" + " \"" + EscapeArgument(device.DriverInfo.Name) + "\"" + " \"" + EscapeArgument(SpecialPath.DeviceInfoFile) + "\"" + " \"" + EscapeArgument(resultFile) + "\"";
            // The window handle is written in uppercase hex with no prefix, so handle 0x1A2B gives
            // "1A2B". ToInt32 is used only when pointers are 4 bytes wide.
            if( IntPtr.Size == 4 ) {
                scanCommand += "  \"" + parentWndHandle.ToInt32().ToString("X") + "\"";
            }else{
                scanCommand += "  \"" + parentWndHandle.ToInt64().ToString("X") + "\"";
            }
            // A preview scan also passes /preview as a quoted trailing argument, in addition to
            // the leading switch.
            if (previewScan)
            {
                scanCommand += " \"" + "/preview" + "\"";
            }

            if (isSilent)
            {
                scanCommand += " \"" + "/silent" + "\"";
            }
            // The address argument is added only when the device has a non-empty address.
            if (!string.IsNullOrEmpty(device.Address))
            {
                scanCommand += " \" /address:" + EscapeArgument(device.Address) + "\"";
            }
            return scanCommand;
        }


        /// <summary>
        /// Holds scanner counters read from the ScannerStatus section of a result file, plus a list
        /// of output file names that callers fill in.
        /// </summary>
        public class ScanStatus
        {
            /// <summary>
            /// Used when the file gives no ConsumableLimit1 or gives -1.
            /// </summary>
            public const int ConsumableLimit1_Default = 100000;

            public override string ToString()
            {
                return "ScanStatus: " + ADFScanCount.ToString() + ", " + ConsumableCount1.ToString() + ", " + ConsumableLimit1.ToString() + ", " + FlatbedScanCount.ToString();
            }

            /// <summary>
            /// Filled only through AddTargetFileName and kept apart from ScanPageCount.
            /// </summary>
            List<string> outFiles = new List<string>();

            public DateTime UpdateDateUtc { get; protected set; }

            public int ADFScanCount { get; set; }

            public int ConsumableCount1 { get; set; }

            public int ConsumableLimit1 { get; set; }

            public int FlatbedScanCount { get; set; }

            public int ScanPageCount { get; set; }

            /// <summary>
            /// -1 marks a counter as unknown, while the limit starts at its default value.
            /// </summary>
            public ScanStatus()
            {
                this.ADFScanCount = this.ConsumableCount1 = this.FlatbedScanCount = -1;
                this.ScanPageCount = 0;
                this.ConsumableLimit1 = ConsumableLimit1_Default;
            }

            /// <summary>
            /// Keys absent from the file read as -1, except the limit, which falls back to the
            /// default. ScanPageCount is not read and stays 0, and UpdateDateUtc records when the
            /// file was read.
            /// </summary>
            public ScanStatus(string file)
            {
                IniDocument ini = new IniDocument();
                ini.Load(file);
                this.ADFScanCount = ini.GetValueAsInt("ScannerStatus", "ADFScanCount", -1);
                this.ConsumableCount1 = ini.GetValueAsInt("ScannerStatus", "ConsumableCount1", -1);
                this.ConsumableLimit1 = ini.GetValueAsInt("ScannerStatus", "ConsumableLimit1", -1);
                if (this.ConsumableLimit1 == -1)
                {
                    this.ConsumableLimit1 = ConsumableLimit1_Default;
                }
                this.FlatbedScanCount = ini.GetValueAsInt("ScannerStatus", "FlatbedScanCount", -1);
                this.UpdateDateUtc = DateTime.UtcNow;
            }

            public void AddTargetFileName(string fileName)
            {
                outFiles.Add(fileName);
            }

            public int OutFileCount
            {
                get { return outFiles.Count; }
            }

            /// <summary>
            /// Returns an empty string, rather than throwing, for an index below 0 or at or past
            /// OutFileCount.
            /// </summary>
            public string GetOutFileName(int i)
            {
                if (0 <= i && i < outFiles.Count)
                {
                    return outFiles[i];
                }
                return String.Empty;
            }
        }
    }
}
