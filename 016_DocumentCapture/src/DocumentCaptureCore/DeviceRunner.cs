/*
 * Runs a scan by launching ProjectRunner.exe from the assembly's folder and reading an INI result
 * file that the process writes to a temp path. The public DoScan builds the command line, then
 * loops over passes: it clears the result file, runs the process while pumping UI messages, and
 * reads the listed files and return code into a ScanResult. ProcessScanResult then collects the
 * files, or deletes them and throws on cancel, or throws on busy. The loop repeats while the
 * confirmation form or the shared static StartRequest flag asks for another scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using DocumentCapture;
using DocumentCaptureCore.Properties;

namespace DocumentCaptureCore
{
  public class DeviceRunner
  {
    #region 公開可能なフィールド
    //======================================================================
    /// <summary>
    /// 実行中のスキャンプロセスの返却値NonModal-処理停止要求
    /// </summary>
    private const int CancelCode = 8205;
    /// <summary>
    /// 実行中のスキャンプロセスの返却値NonModal-ビジー
    /// </summary>
    private const int BusyCode = 8207;
    /// <summary>
    /// 実行中のスキャンプロセスの返却値-正常終了
    /// </summary>
    private const int NoErrorCode = 0;

    /// <summary>
    /// スキャンプロセスの実行ファイル名
    /// </summary>
    const string ScanProcessName = "ProjectRunner.exe";
    #endregion

    #region メソッド
    /// <summary>
    /// スキャン実行
    /// </summary>
    /// <param name="fileNameList">生成されたファイル名のリストを返す（成功時）</param>
    /// <returns>正常に最後まで実行されたかどうか</returns>
    private static ScanResult DoScan(string resultFile, string runner, string cmd, out List<string> fileNameList)
    {
      Debug.WriteLine("Start Scan -->");
      fileNameList = new List<string>();
      // Process.Start may return null, in which case no result file is read and Success is
      // returned with an empty list.
      using (Process process = Process.Start(runner, cmd))
      {
        if (process != null)
        {
          Debug.WriteLine("Start Process -->");
          Debug.WriteLine(cmd);

          // Waiting in 30 ms slices with DoEvents keeps the calling UI thread responsive, and lets
          // handlers run again during the scan.
          while (process.WaitForExit(30) == false)
          {
            System.Windows.Forms.Application.DoEvents();
          }

          // A result file without a ReturnCode key yields 0, so the pass counts as a success.
          int returnCode = CreateResultFileList(resultFile, fileNameList);
          if (returnCode == CancelCode)/*途中停止要求*/
          {
            return ScanResult.Cancelled;
          }
          else if (returnCode == BusyCode) /*使用中*/
          {
            return ScanResult.Busy;
          }
          else if (returnCode != 0)
          {
            return ScanResult.Failure;
          }
        }
      }
      return ScanResult.Success;
    }

    private static int CreateResultFileList(string resultFile, List<string> fileNameList)
    {
      IniDocument doc = new IniDocument();
      doc.Load(resultFile);
      // Paths sit under keys "1" to "count". With count=3, where entry 2 is missing and entries 1
      // and 3 name the same existing file, one path is returned. Missing, nonexistent and repeated
      // paths are skipped, and the first-seen order is kept.
      int fileCount = doc.GetValueAsInt("file", "count", 0);
      Dictionary<string, string> outfile = new Dictionary<string, string>();
      for (int i = 0; i < fileCount; i++)
      {
        string key = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        string filePath = doc.GetValueAsString("file", key, string.Empty);
        if (File.Exists(filePath) && (!outfile.ContainsKey(filePath)))
        {
          Debug.WriteLine(filePath);
          outfile[filePath] = string.Empty;
          fileNameList.Add(filePath);
        }
      }

      int retCode = doc.GetValueAsInt("ScanResult", "ReturnCode", 0);
      return retCode;
    }

    /// <summary>
    /// スキャナ用のコマンドを生成する
    /// </summary>
    /// <param name="parentWndHandle">親ウィンドウ</param>
    /// <param name="driverName">ドライバ名</param>
    /// <param name="profilePath">スキャンプロフィールのパス</param>
    /// <param name="previewScan">プレビュー</param>
    /// <param name="isSilent">サイレントモードかどうか</param>
    /// <param name="resultFile"></param>
    /// <returns></returns>
    private static string MakeScanCommand(IntPtr parentWndHandle, string driverName, string profilePath, bool previewScan, bool isSilent, string resultFile)
    {
      // Argument order: mode switch, then quoted profile, driver, device info file, result file
      // and the window handle in hex, then optional flags; in preview mode "/preview" appears both
      // first and last.
      string setting = string.Empty;
      if (previewScan)
      {
        setting = "/preview ";
      }
      else
      {
        setting = "/s ";
      }
      setting += " \"" + profilePath + "\" \"" + driverName + "\" \"" + SpecialPath.DeviceInfoFile + "\" \"" + resultFile + "\"";
      // ToInt32 is used only in a 32-bit process, because on 64-bit it throws OverflowException
      // for handles beyond the 32-bit range.
      if( IntPtr.Size == 4 )
      setting += "  \"" + parentWndHandle.ToInt32().ToString("X") + "\"";
      else
        setting += "  \"" + parentWndHandle.ToInt64().ToString("X") + "\"";

      if (previewScan)
      {
        setting += " \"/preview\"";
      }
      if (isSilent)
      {
        setting += " \"/silent\"";
      }

      return setting;
    }

    /// <summary>
    /// 継続スキャンを確認
    /// </summary>
    /// <returns>継続スキャンならtrue</returns>
    private static bool WaitNextScan()
    {
      bool ret = false;
      // The form is modeless, and the loop polls every 10 ms until the form closes or hides, or
      // until StartRequest is set from elsewhere.
      using (ConfirmationForm form = new ConfirmationForm())
      {
        form.Show();
        while (true)
        {
          if (form.IsClosed || !form.Visible)
          {
            break;
          }
          if (StartRequest)
          {
            break;
          }
          System.Windows.Forms.Application.DoEvents();
          System.Threading.Thread.Sleep(10);
        }
        ret = form.DialogResult == System.Windows.Forms.DialogResult.Yes || StartRequest;
      }
      // Clearing the flag after use stops one external request from starting more than one extra
      // pass.
      StartRequest = false;
      return ret;
    }

    private static void DeleteResultTemp(string resultFile)
    {
      try
      {
        // Runs before each pass so that a result file left from the previous pass is never read
        // again; errors are ignored.
        if (File.Exists(resultFile)) File.Delete(resultFile);
      }
      catch { }
    }

    /// <summary>
    /// スキャン終了コードに応じて後処理を行う
    /// </summary>
    /// <param name="isSilent">サイレント実行フラグ</param>
    /// <param name="fileNameList">結果ファイルリスタ</param>
    /// <param name="results">スキャンで返却されたリスト</param>
    /// <param name="result">スキャン結果</param>
    private static void ProcessScanResult(bool isSilent, List<string> fileNameList, List<string> results, ScanResult result)
    {
      switch (result)
      {
        // A failed pass still collects whatever files the result file listed.
        case ScanResult.Failure:
        case ScanResult.Success:
          {
            AddFiles(fileNameList, results);
            break;
          }
        case ScanResult.Cancelled:
          {
            DoCancelScan(results);
            break;
          }
        case ScanResult.Busy:
          {
            // In silent mode a busy scanner adds no files and the loop goes on; otherwise
            // ApplicationException leaves DoScan uncaught, though the finally block still removes
            // the temp file.
            if (!isSilent)
            {
              throw new ApplicationException(Resources.String_ScannerBusy);
            }
            break;
          }
      }
    }

    /// <summary>スキャナビジーエラーを表示する。</summary>
    private static void ShowBusyError()
    {
      
    }

    /// <summary>
    /// スキャンプロセス結果が途中停止の場合の処理
    /// </summary>
    /// <param name="results">スキャンして生成したファイルリスト</param>
    private static void DoCancelScan(List<string> results)
    {
      // Only the files from the current pass are deleted; OperationCanceledException then leaves
      // DoScan, whose catch blocks handle only IOException and SecurityException.
      foreach (string fileName in results)
      {
        try
        {
          File.Delete(fileName);
        }
        catch (IOException)
        {
        }
      }
      throw new OperationCanceledException();
    }

    /// <summary>
    /// fileNameListにresultsの要素を加える
    /// </summary>
    /// <param name="fileNameList">スキャンで渡された、結果ファイルを集めるリスト</param>
    /// <param name="results">正常処理で返却されたリスト</param>
    private static void AddFiles(List<string> fileNameList, List<string> results)
    {
      foreach (string fileName in results)
      {
        fileNameList.Add(fileName);
      }
    }

    /// <summary>
    /// スキャンを実行する。
    /// </summary>
    /// <param name="parentWndHandle">親ウィンドウのハンドル</param>
    /// <param name="driverName">ドライバ名</param>
    /// <param name="profilePath">スキャンプロフィール</param>
    /// <param name="previewScan">プレビューするかどうか</param>
    /// <param name="showContinueScanDialog">継続スキャンダイアログを表示するか否か</param>
    /// <param name="isSilent">サイレントモードで実行するかどうか</param>
    /// <param name="resultCode">スキャン結果の終了コード</param>
    /// <returns>スキャンして実行されたファイルのリスト</returns>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public static List<string> DoScan(IntPtr parentWndHandle, string driverName, string profilePath,
                    bool previewScan, bool showContinueScanDialog, bool isSilent, out ScanResult resultCode)
    {
      List<string> fileNameList = new List<string>();
      // GetTempFileName creates an empty file, which is deleted before the first pass and again in
      // finally.
      string resultFile = Path.GetTempFileName();
      resultCode = ScanResult.Success;
      try
      {
        // Marked Conditional("DEBUG"), so release builds drop this call; debug builds throw if the
        // process is not 32-bit.
        DebugConfirmPoitnerSize();
        string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string runner = Path.Combine(path, ScanProcessName);
        string cmd = MakeScanCommand(parentWndHandle, driverName, profilePath, previewScan, isSilent, resultFile);

        // Preview always ends after one pass, and more passes happen only when the dialog is
        // enabled and the run is not silent.
        bool doRetry = false;
        do
        {
          DeleteResultTemp(resultFile);

          List<string> results;
          ScanResult result = DoScan(resultFile, runner, cmd, out results);
          // resultCode reports only the last pass, while fileNameList builds up across passes.
          resultCode = result;

          ProcessScanResult(isSilent, fileNameList, results, result);

          if (previewScan)
          {
            break;
          }

          if (showContinueScanDialog && !isSilent)
          {
            doRetry = WaitNextScan();
          }
        }
        while (doRetry);
      }
      catch (IOException)
      {
        resultCode = ScanResult.Failure;
      }
      catch (System.Security.SecurityException)
      {
        resultCode = ScanResult.Failure;
      }
      finally
      {
        if (File.Exists(resultFile))
        {
          File.Delete(resultFile);
        }
      }
      return fileNameList;
    }

    /// <summary>
    /// ポインタのサイズを確認する。32ビットアプリケーションなら、ポインタのサイズは4バイトのはず。
    /// </summary>
    [Conditional("DEBUG")]
    private static void DebugConfirmPoitnerSize()
    {
      if (IntPtr.Size != 4)
      {
        throw new InvalidOperationException();
      }
    }
    #endregion

    /// <summary>
    /// Static and shared by all callers in the process: other code sets it to request the next
    /// scan, and WaitNextScan reads it and resets it.
    /// </summary>
    static bool bStartRequest = false;
    public static bool StartRequest { get => bStartRequest; set => bStartRequest = value; }
  }

  /// <summary>
  /// スキャン結果
  /// </summary>
  public enum ScanResult
  {
    /// <summary>スキャン成功</summary>
    Success,
    /// <summary>キャンセルされた</summary>
    Cancelled,
    /// <summary>スキャン失敗</summary>
    Failure,
    /// <summary>スキャナのドライバがビジーだった</summary>
    Busy,
  }
}
