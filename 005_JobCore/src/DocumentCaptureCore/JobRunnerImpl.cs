/*
 * Runs one scan project from start to finish. RunProject may first switch off the scanner's own
 * blank page skip, then scans. It splits the scanned files into one image database, or two for
 * multi-stream scanning, and marks duplex back sides and blank pages. ProcessFileStream and
 * ProcessDualFileStream then run job separation (which may show a confirmation window), save the
 * output with DoSave, run the project's action on the saved files and delete those files
 * afterwards. ProjectStorage owns the per-process temp directory: its constructor points the first
 * save setting at that directory, and RunProject and Dispose remove the runner directory.
 */
using System;
using System.Collections.Generic;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using IImageFilter = Mivolix.Imaging.Filter.IImageFilter;
using System.IO;
using System.Diagnostics;
using JobCore;
using DocumentCapture;
using DocumentCapture.Core;
using ProjectUtility = DocumentCapture.ProjectUtility;
using Mivolix.Imaging.IO;
using System.ComponentModel;
using Mivolix.Action;
using DocumentCapture.Scanner;
namespace DocumentCaptureCore
{
    /// <summary>
    /// Values returned by RunProject. ErrorNoDocument is 0 and is also what GetResultCode maps an
    /// empty target list to.
    /// </summary>
    public enum ProjectResultCode
    {
        Success = 1,
        ErrorScannerBusy = -1,
        ErrorNoDocument = 0,
        ErrorIgnoreConfirmation = -2
    }

    /// <summary>
    /// Of these values, RunProject tests only Busy; any other scan result continues to the file
    /// count check.
    /// </summary>
    public enum ScanResult
    {
        Success = 0,
        Cancelled = 1,
        Failure = -1,
        Busy = -2
    }

    public class JobRunnerImpl
    { 
        /// <summary>
        /// Property key that CreateTargetFileInfo sets on a TargetFileInfo to hold the file's
        /// subfolder path relative to the save folder.
        /// </summary>
        private const string DirectoryKey = "RelativeDir";

        /// <summary>
        /// Builds one TargetFileInfo per entry of ResultFiles, in the same order. Example: save
        /// folder C:\Out and file C:\Out\A\B\x.pdf give dir C:\Out\A\B and subfolder "A\B". A file
        /// directly in C:\Out gives equal lengths, an empty subfolder and no property. A null
        /// setting adds no properties at all.
        /// </summary>
        public static List<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting)
        {
            List<TargetFileInfo> list = new List<TargetFileInfo>();    
            foreach (string file in encodeManager.ResultFiles)
            {
                TargetFileInfo fileinfo = new TargetFileInfo(file);
                // マルチアクションの場合に、アクション適用ファイルのディレクトリを保存しておく
                if (setting != null)
                {
                    string saveFolder = setting.GetSaveFolder();
                    string dir = Path.GetDirectoryName(file);
                    // The Substring below skips saveFolder from the start of dir and then the
                    // separators that follow it, so a save folder ending with a separator, such as
                    // a drive root, gives the same subfolder.
                    if( dir.Contains( saveFolder ) )
                    {
                        string subfolder = string.Empty;
                        if (dir.Length > saveFolder.Length)
                        {
                            subfolder = dir.Substring( saveFolder.Length ).TrimStart( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
                        }
                        if (!string.IsNullOrEmpty(subfolder))
                        {
                            fileinfo.SetProperty(DirectoryKey, subfolder);
                        }
                    }
                }
                list.Add(fileinfo);
            }
            return list;
        }

        /// <summary>
        /// The LinkDemand requires the immediate caller to hold unmanaged code permission. Results:
        /// ErrorScannerBusy for a busy scanner; ErrorNoDocument when no files are scanned or no
        /// targets are saved; ErrorIgnoreConfirmation for a successful silent run that asks for
        /// confirmation; otherwise Success. Exceptions from processing propagate to the caller,
        /// including OperationCanceledException when the confirmation result is not OK.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public static ProjectResultCode RunProject(IntPtr parentWindowHandle, DeviceInfo device, ProjectInfo projectInfo, IProjectProgressCallback progressCallback, FileNameRequiredDelegate fileNameRequiredDelegate, bool isSilent, ProjectStorage storage, EventHandler scanProgressCallback)
        {
            List<string> inputFiles = null;

            // ScanSettingを一時ファイルに書き出す
            string tempProjectFile = string.Empty;
            // Only builds a random path inside the storage's per-process output directory; nothing
            // is created until projectInfo.Save writes there.
            tempProjectFile = storage.CreateTempFileName();

            ScanResult result;
            BlankPageDetectionLevel skipLevelCandidate;
            // Must run before the project is saved and the scan starts, because it edits the scan
            // profile in place. The returned level later decides whether SetBlankPage runs and how
            // strict it is.
            skipLevelCandidate = UpdateScannerBlankPageSkip(projectInfo); // スキャナのブランクページスキップ機能を無効化する
            projectInfo.Save(tempProjectFile);
            try
            {
                // DoScan reports its status through the out parameter. If DoScan throws, the
                // finally block still runs and the exception leaves RunProject.
                inputFiles = DeviceRunner.DoScan(parentWindowHandle, device, projectInfo.ScanSettingFile, false, false, isSilent, out result, storage);
                if (scanProgressCallback != null)
                {
                    scanProgressCallback(projectInfo, EventArgs.Empty);
                }
            }
            finally
            {
                // Runs whether the scan succeeds or throws.
                projectInfo.DeleteProjectFile();
            }

            if (result == ScanResult.Busy)
            {
                return ProjectResultCode.ErrorScannerBusy;
            }

            // Checked before any image work, so an empty scan never lowers the process priority or
            // opens an image database.
            if (inputFiles == null || inputFiles.Count == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }
            // From here on the whole process runs at BelowNormal priority for the rest of its
            // life; this method never restores the priority.
            SetLowPriorityClass();

            ProjectResultCode code = ProjectResultCode.Success;

            // Multi-stream scans deliver pages interleaved by stream: even indices go to the first
            // stream and odd indices to the second. Example: six files give indices 0, 2, 4 in
            // list1 and 1, 3, 5 in list2.
            if (projectInfo.ScanProfile.IsMultiStream)
            {
                List<string> list1 = new List<string>();
                List<string> list2 = new List<string>();

                for (int i = 0; i < inputFiles.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        list1.Add(inputFiles[i]);
                    }
                    else
                    {
                        list2.Add(inputFiles[i]);
                    }
                }
                // The nested using blocks dispose both databases even when separation or saving
                // throws.
                using (InnerImageDB imageDB1 = new InnerImageDB(list1))
                {
                    using (InnerImageDB imageDB2 = new InnerImageDB(list2))
                    {
                        // Back sides are marked per stream, so each stream's own page count must
                        // be even to get any marks.
                        if (IsDuplex(projectInfo.ScanProfile))
                        {
                            SetDuplexBackside(imageDB1);
                            SetDuplexBackside(imageDB2);
                        }
                        if (skipLevelCandidate != BlankPageDetectionLevel.Off)
                        {
                            SetBlankPage(imageDB1, skipLevelCandidate);
                            SetBlankPage(imageDB2, skipLevelCandidate);
                        }

                        // The count returned by ProcessDualFileStream covers the saved files
                        // of both streams.
                        code = GetResultCode(ProcessDualFileStream(device, projectInfo, progressCallback, fileNameRequiredDelegate, imageDB1, imageDB2));
                    }
                }
            }
            else
            {
                using (InnerImageDB imageDB = new InnerImageDB(inputFiles))
                {
                    if (IsDuplex(projectInfo.ScanProfile))
                    {
                        SetDuplexBackside(imageDB);
                    }
                    if (skipLevelCandidate != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPage(imageDB, skipLevelCandidate);
                    }

                    // Only the single-stream path passes storage.ScanStatus, so only it records
                    // the saved file names.
                    code = GetResultCode(ProcessFileStream(device, projectInfo, progressCallback, fileNameRequiredDelegate, imageDB, storage.ScanStatus));
                }
            }

            // Reached only when processing returns without throwing.
            storage.DeleteRunnerDir();

            // サイレント実行で結果削除時にスキップしてもらうため
            if (isSilent && projectInfo.ScanProfile.ShowConfirmation && code == ProjectResultCode.Success)
            {
                // Failure codes pass through unchanged; only Success is replaced here.
                return ProjectResultCode.ErrorIgnoreConfirmation;
            }
            return code;
        }

        /// <summary>
        /// PriorityClass can throw if the process handle cannot be changed. The empty catch makes
        /// lowering the priority best effort and never fails the job.
        /// </summary>
        private static void SetLowPriorityClass()
        {
            try
            {
                System.Diagnostics.Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns Off when blank page skip is off or no save setting needs it. Otherwise it picks
        /// Low, or the level read from the CustomDSData INI text, writes that INI back with the
        /// skip disabled, and clears BlankPageSkip. The scanner then scans every page, and the
        /// returned level drives the software detection in SetBlankPage.
        /// </summary>
        private static BlankPageDetectionLevel UpdateScannerBlankPageSkip(ProjectInfo projectInfo)
        {
            // スキャナ内蔵の Blank Page Skip を無効化し、かわりに DCPS でブランクページ除去を行う
            BlankPageDetectionLevel skipLevelCandidate = BlankPageDetectionLevel.Off;          // スキップ候補の有無とスキップレベル
            if (projectInfo.ScanProfile.BlankPageSkip && ShouldDisableBlankPageSkip(projectInfo.ScanProfile))     // Blank Page Skip が有効かつ（必要なら）条件付一致している場合に無効にする
            {
                skipLevelCandidate = BlankPageDetectionLevel.Low;    // 既定は Low
                if (projectInfo.ScanProfile.CustomDSData != null)
                {
                    IniDocument ini = new IniDocument();
                    ini.CreateFromString(projectInfo.ScanProfile.CustomDSData);   // EPS設定を上書きしてしまわないよう、部分的に更新する
                    skipLevelCandidate = MivolixScanProfile.GetBlankPageSkipLevel(ini);
                    MivolixScanProfile.UpdateCustomDataBlankPageSkip(ini, false);
                    // The edited INI is written back as text so the disabled skip reaches the
                    // saved profile together with the untouched keys.
                    projectInfo.ScanProfile.CustomDSData = ini.ToString();
                }
                projectInfo.ScanProfile.BlankPageSkip = false;
            }
            return skipLevelCandidate;
        }

        /// <summary>
        /// Either save setting needing it is enough, because the results are ORed together. A null
        /// setting contributes false.
        /// </summary>
        private static bool ShouldDisableBlankPageSkip(ScanSetting scanSetting)
        {
            bool result = false;
            if (scanSetting.SaveSettings != null)
            {
                result |= ShouldDisableBlankPageSkip(scanSetting.SaveSettings);
            }
            if (scanSetting.SaveSettings2 != null)
            {
                result |= ShouldDisableBlankPageSkip(scanSetting.SaveSettings2);
            }
            return result;
        }

        // スキャナ内蔵のブランクページ・スキップに失敗するセーブオプションなら、Blank Page Skipを無効化して、代わりにDCPS ブランクページ条件を追加する
        private static bool ShouldDisableBlankPageSkip(SaveSetting saveSetting)
        {
            // Returns true as soon as any naming scheme item is a barcode or OCR naming item, or
            // any job separation item a barcode or OCR filter setting. It also returns true when
            // job separation holds a blank page filter setting.
            for (int i = 0; i < saveSetting.FileNamingScheme.Count; i++)
            {
                if (saveSetting.FileNamingScheme.GetItem(i) is BarcodeCharacterNamingItem)
                {
                    return true;
                }
                if (saveSetting.FileNamingScheme.GetItem(i) is OcrCharacterNamingItem)
                {
                    return true;
                }
            }

            for (int i = 0; i < saveSetting.JobSeparationSettings.FilterCount; i++)
            {
                if (saveSetting.JobSeparationSettings.GetItem(i) is BarcodeFilterSetting)
                {
                    return true;
                }
                if (saveSetting.JobSeparationSettings.GetItem(i) is OcrFilterSetting)
                {
                    return true;
                }
            }

            // The new BlankPageFilterSetting is used only for its TypeId, which serves as the
            // lookup key.
            BlankPageFilterSetting filter = new BlankPageFilterSetting();
            IImageFilterSetting setting = saveSetting.JobSeparationSettings.GetItem(filter.TypeId);
            if (setting != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the blank page filter over every page and stores IsBlank = true when the filter's
        /// first property has "Text" data. A null filter marks nothing. A page whose bitmap is null
        /// or whose processing throws stays unmarked, and the loop goes on to the next page.
        /// </summary>
        private static void SetBlankPage(InnerImageDB imageDb, BlankPageDetectionLevel detectionLevel)
        {
            BlankPageFilterSetting blankSetting = new BlankPageFilterSetting();
            blankSetting.DetectionLevel = detectionLevel;
            IImageFilter blankFilter = blankSetting.CreateFilter();
            if (blankFilter == null)
            {
                return;
            }

            for (int i = 0; i < imageDb.ItemCount; ++i)
            {
                try
                {
                    System.Drawing.Bitmap bitmap = imageDb.GetBitmap(i);
                    if (bitmap != null)
                    {
                        blankFilter.ProcessImage(bitmap);
                        IImageProperty imageProperty = blankFilter.GetProperty(0);
                        if (imageProperty != null && imageProperty.GetData("Text") != null)
                        {
                            imageDb.SetImageProperty(i, "IsBlank", true);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Pages alternate front and back, so with an even count every odd index is a back side.
        /// Example: four pages mark indices 1 and 3.
        /// </summary>
        private static void SetDuplexBackside(IImageDatabase imageDb)
        {
            if (imageDb.ItemCount % 2 != 0)
            {
                // 奇数ページ数のときは裏面を設定しない
                return;
            }

            // 偶数ページは裏面(Front | Backだから)
            for (int i = 0; i < imageDb.ItemCount; ++i)
            {
                if (i % 2 == 1)
                {
                    imageDb.SetImageProperty(i, "Duplex.Backside", true);
                }
            }
        }

        /// <summary>
        /// Only DuplexADF counts as duplex; Auto and the other ADF modes never get back-side marks.
        /// </summary>
        private static bool IsDuplex(ScanSetting scanSetting)
        {
            return scanSetting.DocumentSource == DocumentSource.DuplexADF;
        }

        /// <summary>
        /// Maps a target file count to a result: 0 gives ErrorNoDocument, and any other value gives
        /// Success.
        /// </summary>
        private static ProjectResultCode GetResultCode(int code)
        {
            if (code == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }
            return ProjectResultCode.Success;
        }

        /// <summary>
        /// Both job separations finish before anything is saved, so a cancel in either stream
        /// throws OperationCanceledException before any file is written. The second stream is saved
        /// with stream number 1. The targets of both DoSave calls, first stream first, are the
        /// action input, the files deleted and the returned count.
        /// </summary>
        private static int ProcessDualFileStream(
            DeviceInfo device,
            ProjectInfo pi,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            InnerImageDB imageDb1,
            InnerImageDB imageDb2)
        {
            FileEncodeManager encodeManager = null;

            // filter
            ProgressChangedEventHandler preProcessHandler = null;

            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.PrefilterProgressChangedEvent;
            }

            IRecognitionResultWindow confirmWindow = null;

            if (progressCallback != null)
            {
                confirmWindow = progressCallback.ConfirmationUI;
            }

            // The same confirmation window and progress handler serve both streams, one after the
            // other.
            CustomDialogResult result = DoJobSeparation(pi.ScanProfile.SaveSettings, preProcessHandler, imageDb1, confirmWindow);
            if (result != CustomDialogResult.OK)
            {
                throw new OperationCanceledException();
            }

            result = DoJobSeparation(pi.ScanProfile.SaveSettings2, preProcessHandler, imageDb2, confirmWindow);
            if (result != CustomDialogResult.OK)
            {
                throw new OperationCanceledException();
            }

            // write out 
            preProcessHandler = null;
            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.SaveProgressChangedEvent;
            }
            // Stream numbers 0 and 1 give each stream its own save registry name through
            // MakeSaveRegistryName.
            encodeManager = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, preProcessHandler, imageDb1, fileNameRequiredDelegate, 0);
            FileEncodeManager encodeManager2 = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings2, preProcessHandler, imageDb2, fileNameRequiredDelegate, 1);

            List<TargetFileInfo> targets = CreateTargetFileInfo(encodeManager, pi.ScanProfile.SaveSettings);
            targets.AddRange(CreateTargetFileInfo(encodeManager2, pi.ScanProfile.SaveSettings2));

            // Action
            ProgressChangedEventHandler actionHandler = null;

            if (progressCallback != null)
            {
                actionHandler = progressCallback.ActionProgressChangedEvent;
            }
            // The finally block deletes every target file whether the action succeeds or throws.
            // Delete errors are ignored so that every file is attempted.
            try
            {
                DoAction(device, pi, actionHandler, targets);
            }
            finally
            {
                foreach (IFileInfo info in targets)
                {
                    try
                    {
                        File.Delete(info.FileName);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return targets.Count;
        }

        /// <summary>
        /// Works like ProcessDualFileStream for one stream, and also records the saved file names
        /// in status after the action succeeds.
        /// </summary>
        private static int ProcessFileStream(
            DeviceInfo device,
            ProjectInfo pi,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            InnerImageDB imageDb,
            DeviceRunner.ScanStatus status)

        {
            FileEncodeManager encodeManager = null;

            // filter
            ProgressChangedEventHandler preProcessHandler = null;

            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.PrefilterProgressChangedEvent;
            }

            IRecognitionResultWindow confirmWindow = null;

            if (progressCallback != null)
            {
                confirmWindow = progressCallback.ConfirmationUI;
            }

            CustomDialogResult result = DoJobSeparation(pi.ScanProfile.SaveSettings, preProcessHandler, imageDb, confirmWindow);
            if (result != CustomDialogResult.OK)
            {
                throw new OperationCanceledException();
            }

            // write out 
            preProcessHandler = null;
            if (progressCallback != null)
            {
                preProcessHandler = progressCallback.SaveProgressChangedEvent;
            }
            encodeManager = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, preProcessHandler, imageDb, fileNameRequiredDelegate, 0);

            List<TargetFileInfo> targets = CreateTargetFileInfo(encodeManager, pi.ScanProfile.SaveSettings);

            // Action
            ProgressChangedEventHandler actionHandler = null;

            if (progressCallback != null)
            {
                actionHandler = progressCallback.ActionProgressChangedEvent;
            }
            try
            {
                DoAction(device, pi, actionHandler, targets);
                // Names are recorded only after DoAction returns without throwing.
                if (status != null)
                {
                    foreach (IFileInfo info in targets)
                    {
                        try
                        {
                            // Names under TargetFolder are recorded relative to it. Example:
                            // TargetFolder C:\Tmp\X and file C:\Tmp\X\sub\a.pdf give "\sub\a.pdf"
                            // from Substring, then "sub\a.pdf" after TrimStart. Any other file is
                            // recorded by its file name only.
                            if (!String.IsNullOrEmpty(pi.ScanProfile.SaveSettings.TargetFolder) &&
                                info.FileName.Contains(pi.ScanProfile.SaveSettings.TargetFolder))
                            {
                                string path = info.FileName.Substring(pi.ScanProfile.SaveSettings.TargetFolder.Length);
                                path = path.TrimStart(Path.DirectorySeparatorChar);
                                status.AddTargetFileName(path);
                            }
                            else
                            {
                                status.AddTargetFileName(Path.GetFileName(info.FileName));
                            }
                        }
                        catch { }
                    }
                }
            }
            finally
            {
                foreach (IFileInfo info in targets)
                {
                    try
                    {
                        File.Delete(info.FileName);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return targets.Count;
        }

        /// <summary>
        /// Uses the first job separation filter when separation is on and at least one filter
        /// exists; otherwise separationSetting stays null. The recognition setting comes from the
        /// non-directory barcode or OCR naming items. Each call builds a new filter manager, so the
        /// progress handler is attached to that manager only.
        /// </summary>
        private static CustomDialogResult DoJobSeparation(
            SaveSetting saveSetting,
            ProgressChangedEventHandler preProcessHandler,
            InnerImageDB imageDb,
            IRecognitionResultWindow confirmationWindow)
        {           
            JobSeparationFilterManager filterManager = new JobSeparationFilterManager(imageDb);

            IImageFilterSetting separationSetting = null; 
            IImageFilterSetting recoginitionSetting = null;

            JobSeparationSetting jobSeparationSetting = saveSetting.JobSeparationSettings;
            if (jobSeparationSetting.UseJobSeparation == true && jobSeparationSetting.FilterCount > 0)
            {
                separationSetting = jobSeparationSetting.GetItem(0); //現在は一つしか設定はできない
            }

            // Each barcode or OCR item overwrites the earlier one, so the last such item in scheme
            // order wins. Example: Barcode, then Ocr, gives an OcrFilterSetting; with neither,
            // recognition stays null.
            for (int i = 0; i < saveSetting.FileNamingScheme.Count; i++)
            {
                INamingSchemeItem namingItem = saveSetting.FileNamingScheme.GetItem(i);
                if (namingItem.IsDirectory == false)
                {
                    if (namingItem is BarcodeCharacterNamingItem)
                    {
                        recoginitionSetting = new BarcodeFilterSetting()
                        {
                            BarcodeSettings = ((BarcodeCharacterNamingItem)namingItem).BarcodeSettings
                        };
                    }

                    if (namingItem is OcrCharacterNamingItem)
                    {
                        recoginitionSetting = new OcrFilterSetting()
                        {
                            OcrSettings = ((OcrCharacterNamingItem)namingItem).OcrSettings
                        };
                    }
                }
            }

            if (preProcessHandler != null)
            {
                filterManager.ProgressChanged += preProcessHandler;
            }

            {
                CustomDialogResult ret = filterManager.ProcessFilter(separationSetting, recoginitionSetting, confirmationWindow);
                return ret;
            }
        }

        /// <summary>
        /// Adds every page image of the database in index order as a source file, then saves with
        /// the given setting. The callback decides the file name mode during the save.
        /// </summary>
        private static FileEncodeManager DoSave(
            int modelId,
            int projectId,
            SaveSetting saveSetting,
            ProgressChangedEventHandler saveProgressHandler,
            InnerImageDB innerDb,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            int streamNumber)
        {
            FileEncodeManager encodeManager = new FileEncodeManager();
            for (int i = 0; i < innerDb.ItemCount; ++i)
            {
                encodeManager.AddSourceFile(innerDb.GetImageFile(i));
            }
            if (saveProgressHandler != null)
            {
                encodeManager.ProgressChanged += saveProgressHandler;
            }
            encodeManager.SaveRegistryRoot = ProjectUtility.MakeSaveRegistryName(modelId, projectId, streamNumber);
            try
            {
                encodeManager.Save(saveSetting, fileNameRequiredDelegate);
            }
            catch (IOException e)
            {
                // The IOException's Source text chooses the localized message, using exact,
                // case-sensitive string comparison.
                if ((e.Source == "Disk Full"))
                {

                    throw new IOException(JobCore.Properties.Resources.Message_DiskSpaceNoEnough);
                }
                else if ((e.Source == "Format Error"))
                {
                    throw new IOException(JobCore.Properties.Resources.Message_FileFormatLimitation);
                }
            }
            return encodeManager;
        }

        /// <summary>
        /// Loads action definitions from the *.adi files and points the store at this device's
        /// actions folder. Nothing happens when the project has no action. The handler gets a 0%
        /// report, with the created action as its sender, before the null check. A null action
        /// throws ActionException with the unknown-error message. Parameters are set before the
        /// files are added and the action runs.
        /// </summary>
        private static void DoAction(DeviceInfo device, ProjectInfo pi, ProgressChangedEventHandler actionProgressHandler, List<TargetFileInfo> targets)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ActionStore actionStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
            // The folder is under the common application data folder, with the device Uid
            // formatted as a hyphenated GUID.
            string actionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS\Scanners\" + device.Uid.ToString() + @"\actions");
            actionStore.Location = actionDir;


            ActionProject actionProject = pi.Action;
            if (actionProject != null)
            {
                IAction action = actionStore.CreateAction(actionProject.TypeId, actionProject.Uid);
                if (actionProgressHandler != null)
                {
                    actionProgressHandler(action, new ProgressChangedEventArgs(0, null));
                }
                if (action == null)
                {
                    throw new ActionException(JobCore.Properties.Resources.Message_UnknownError);
                }
                sw.Stop();

                if (action != null)
                {
                    SetupActionParameter(pi, action);
                    foreach (IFileInfo info in targets)
                    {
                        action.AddFile(info);
                    }
                    if (actionProgressHandler != null)
                    {
                        action.ProgressChanged += actionProgressHandler;
                    }
                    action.DoAction();
                }
            }
        }

        /// <summary>
        /// Replays each parameter stored in the project and ignores keys the action rejects.
        /// BaseFolder is set last, so it overrides any stored BaseFolder value.
        /// </summary>
        private static void SetupActionParameter(ProjectInfo pi, IAction action)
        {
            string saveFolderPath = GetSaveFolderPath(pi);

            foreach (string key in pi.AttachedActionPropertyKeys)   // プロジェクトに保存されている各アクションでのパラメータ値を再現する
            {
                try
                {
                    action.SetParameter(key, pi.GetAttachedActionProperty(key));
                }
                catch (Exception) { /* just ignore */ }
            }

            try
            {
                action.SetParameter("BaseFolder", saveFolderPath);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Custom gives TargetFolder, Documents gives the Personal folder, and any other index
        /// gives My Pictures. After ProjectStorage has set Custom, this returns the temp directory.
        /// </summary>
        private static string GetSaveFolderPath(ProjectInfo pi)
        {
            string saveFolderPath = string.Empty;
            if (pi.ScanProfile.SaveSettings.TargetFolderIndex == TargetFolderIndex.Custom)
            {
                saveFolderPath = pi.ScanProfile.SaveSettings.TargetFolder;
            }
            else if (pi.ScanProfile.SaveSettings.TargetFolderIndex == TargetFolderIndex.Documents)
            {
                saveFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                saveFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            return saveFolderPath;
        }

        /// <summary>
        /// Unlike DoAction, this method takes the action folder and the targets from the caller,
        /// sets no parameters, and sends its 0% report with a null sender before it creates the
        /// action. targets must not be null when an action is created, because the foreach loop
        /// enumerates it.
        /// </summary>
        public static void RunAction(string actionDir, ActionProject actionProject, IFileInfo[] targets, ProgressChangedEventHandler actionProgressChanged)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            ActionStore store = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
            store.Location = actionDir;
            if (actionProject != null)
            {
                if (actionProgressChanged != null)
                {
                    actionProgressChanged(null, new ProgressChangedEventArgs(0, null));
                }
                IAction action = store.CreateAction(actionProject.TypeId, actionProject.Uid);
                if (action == null)
                {
                    throw new ActionException(JobCore.Properties.Resources.Message_UnknownError);
                }
                sw.Stop();

                if (action != null)
                {
                    foreach (IFileInfo info in targets)
                    {
                        action.AddFile(info);
                    }
                    if (actionProgressChanged != null)
                    {
                        action.ProgressChanged += actionProgressChanged;
                    }
                    action.DoAction();
                }
            }
        }
    }
  
    /// <summary>
    /// Owns the per-process temp directory and the runner directory, and deletes both on Dispose.
    /// </summary>
    public class ProjectStorage : IDisposable
    {        
        readonly string projectOutputDir;
        public ProjectStorage(ProjectInfo pi)
        {
            try
            {
                // The process id is written as eight hex digits; for example, id 4660 gives
                // "00001234". Every ProjectStorage in the same process therefore shares one
                // folder.
                String tempDir = Path.Combine(SpecialPath.DcpsTempDir, Process.GetCurrentProcess().Id.ToString("X8"));
                projectOutputDir = tempDir;

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                // Only SaveSettings is redirected into the temp directory; SaveSettings2 keeps its
                // own target.
                pi.ScanProfile.SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
                pi.ScanProfile.SaveSettings.TargetFolder = tempDir;
            }
            catch
            {
            }
        }

        internal string CreateTempFileName()
        {
            string tempProjectFile = Path.Combine(projectOutputDir, Path.GetRandomFileName());
            return tempProjectFile;
        }


        /// <summary>
        /// Set from outside this class; DeleteRunnerDir removes it only when the path contains the
        /// temp root.
        /// </summary>
        public string RunnerTempDir { get; set; }
        public DeviceRunner.ScanStatus ScanStatus { get; set; } = new DeviceRunner.ScanStatus();

        /// <summary>
        /// Deletes RunnerTempDir and everything in it when the path is non-empty, exists and
        /// contains the temp root, compared without regard to case. Errors are ignored. A second
        /// call does nothing, because the Exists check fails once the directory is gone.
        /// </summary>
        internal void DeleteRunnerDir()
        {
            if (!String.IsNullOrEmpty(RunnerTempDir))
            {
                if (Directory.Exists(RunnerTempDir))
                {
                    try
                    {
                        if (RunnerTempDir.IndexOf(SpecialPath.DcpsTempDir, StringComparison.OrdinalIgnoreCase) >= 0)   // DCPS テンプディレクトリ配下のときだけ削除する
                        {
                            Directory.Delete(RunnerTempDir, true);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #region IDisposable メンバ

        /// <summary>
        /// Removes the runner directory first, then the whole per-process output directory,
        /// including the temp project files and anything saved there. Errors are ignored.
        /// </summary>
        public void Dispose()
        {
            DeleteRunnerDir();
            try
            {
                Directory.Delete(projectOutputDir, true);
            }
            catch
            {
            }
        }
        #endregion
    }
}
