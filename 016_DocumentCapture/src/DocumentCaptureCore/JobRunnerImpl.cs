/*
 * Runs one scan project from start to finish as a chain of static steps. It scans through
 * DeviceRunner, splits the pages into one or two streams, runs job separation on each stream and
 * encodes the images to files with FileEncodeManager. It then wraps the resulting files as
 * TargetFileInfo objects and hands them to the project's configured action. Progress handlers and
 * the confirmation window come from the optional IProjectProgressCallback and stay null when it is
 * absent. A separation result other than OK is raised as OperationCanceledException, while save
 * errors and per-parameter errors are absorbed so the flow goes on. RunAction offers the action
 * step alone, for files the caller chooses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using DocumentCapture;
using Mivolix.Action;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Provides implement of job runner.
    /// </summary>
    public class JobRunnerImpl
    {
        /// <summary>
        /// The Key For RelativeDir.
        /// </summary>
        private const string DirectoryKey = "RelativeDir";
        /// <summary>
        /// Generate Target File Information.
        /// </summary>
        /// <param name="encodeManager">File Encoder Manager.</param>
        /// <param name="setting">Instance of SaveSetting.</param>
        /// <returns>Target File Information.</returns>
        public static List<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting)
        {
            // There is one target per file the encoder reports, in ResultFiles order; a file saved
            // in a subfolder of the save folder carries that subfolder in its RelativeDir
            // property.
            List<TargetFileInfo> targets = new List<TargetFileInfo>();
            foreach (string file in encodeManager.ResultFiles)
            {
                TargetFileInfo target = new TargetFileInfo(file);
                if (setting != null)
                {
                    string saveFolder = setting.GetSaveFolder();
                    string fileFolder = Path.GetDirectoryName(file);
                    // Example: save folder C:\Scans and file C:\Scans\Batch\a.tif give fileFolder
                    // C:\Scans\Batch; the substring starts one character past the save folder
                    // length to skip the separator, so it yields "Batch".
                    if (fileFolder.Contains(saveFolder))
                    {
                        string relativeDir = string.Empty;
                        // For a file saved directly in the save folder the lengths are equal, so
                        // relativeDir stays empty and no property is set.
                        if (fileFolder.Length > saveFolder.Length)
                        {
                            relativeDir = fileFolder.Substring(saveFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        }

                        if (!string.IsNullOrEmpty(relativeDir))
                        {
                            target.SetProperty(DirectoryKey, relativeDir);
                            Debug.WriteLine("Rel Dir: " + target.GetProperty(DirectoryKey));
                        }
                    }
                }

                targets.Add(target);
            }

            return targets;
        }
        /// <summary>
        /// Run project.
        /// </summary>
        /// <param name="parentWindowHandle"> handle of parent window. </param>
        /// <param name="device"> device. </param>
        /// <param name="projectInfo"> project info. </param>
        /// <param name="progressCallback"> progress call back notify process. </param>
        /// <param name="fileNameRequiredDelegate"> delegate.</param>
        /// <param name="isSilent"> is Silent.</param>
        /// <returns> project result code. </returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static ProjectResultCode RunProject(
            IntPtr parentWindowHandle,
            DeviceInfo device, 
            ProjectInfo projectInfo, 
            IProjectProgressCallback progressCallback, 
            FileNameRequiredDelegate fileNameRequiredDelegate,
            bool isSilent)
        {
            List<string> files = null;
            string projFile = string.Empty;
            // GetTempFileName creates an empty temporary file, and the project is written into it
            // before scanning.
            projFile = Path.GetTempFileName();
            projectInfo.Save(projFile);

            ScanResult result;
            try
            {
                // Scans into image files; the scan outcome comes back through result, and the
                // returned list may be null or empty.
                files = DeviceRunner.DoScan(parentWindowHandle, device.DriverInfo.Name, projectInfo.ScanSettingFile, false, projectInfo.ScanProfile.ShowConfirmation, isSilent, out result);
                Debug.WriteLine("End DoScan");
            }
            finally
            {
                // DeleteProjectFile runs whether DoScan returns normally or throws.
                projectInfo.DeleteProjectFile();
            }

            // Busy is checked before the file count, so a busy scanner reports its own error
            // instead of ErrorNoDocument.
            if (result == ScanResult.Busy)
            {
                return ProjectResultCode.ErrorScannerBusy;
            }

            // If scanned files are zero.
            if (files == null || files.Count == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }
            else
            {
                // When the model id is 0, the device entry is recreated from the device info file
                // by driver name before it is passed on; DoSave uses its ModelId to build the save
                // registry name.
                if (device.ModelId == 0)
                {
                    IniDocument doc = new IniDocument();
                    doc.Load(SpecialPath.DeviceInfoFile);
                    device = DeviceInfo.Create(device.DriverInfo.Name, doc);
                }

                ProjectResultCode resultCode = ProjectResultCode.Success;
                // Pages are dealt out alternately: five files send indexes 0, 2 and 4 to the first
                // list and 1 and 3 to the second, and each list is then processed as its own
                // stream.
                if (projectInfo.ScanProfile.IsMultiStream)
                {
                    List<string> oddPageFiles = new List<string>();
                    List<string> evenPageFiles = new List<string>();
                    for (int i = 0; i < files.Count; ++i)
                    {
                        if (i % 2 == 0)
                        {
                            oddPageFiles.Add(files[i]);
                        }
                        else
                        {
                            evenPageFiles.Add(files[i]);
                        }
                    }

                    // The processors return the number of target files, which GetResultCode maps
                    // to a result code.
                    resultCode = GetResultCode(ProcessDualFileStream(device, projectInfo, progressCallback, fileNameRequiredDelegate, oddPageFiles, evenPageFiles));
                }
                else
                {
                    resultCode = GetResultCode(ProcessFileStream(device, projectInfo, progressCallback, fileNameRequiredDelegate, files));
                }

                // A successful silent run of a profile that has ShowConfirmation set is reported
                // as ErrorIgnoreConfirmation instead of Success.
                if (isSilent && projectInfo.ScanProfile.ShowConfirmation && resultCode == ProjectResultCode.Success)
                {
                    return ProjectResultCode.ErrorIgnoreConfirmation;
                }

                return resultCode;
            }
        }
        /// <summary>
        /// Get Result Code from given code.
        /// </summary>
        /// <param name="code"> given code. </param>
        /// <returns> result code. </returns>
        private static ProjectResultCode GetResultCode(int code)
        {
            // Only a count of exactly zero maps to ErrorNoDocument; any other count gives Success.
            if (code == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }
            return ProjectResultCode.Success;
        }
        /// <summary>
        /// Process inner image data base.
        /// </summary>
        /// <param name="device"> device. </param>
        /// <param name="pi"> project info. </param>
        /// <param name="progressCallback"> progress call back notify process. </param>
        /// <param name="fileNameRequiredDelegate"> delegate.</param>
        /// <param name="files1">file name list 1</param>
        /// <param name="files2">file name list 2</param>
        /// <returns>number of target files</returns>
        private static int ProcessDualFileStream(
            DeviceInfo device, 
            ProjectInfo pi, 
            IProjectProgressCallback progressCallback, 
            FileNameRequiredDelegate fileNameRequiredDelegate,
            List<string> files1,
            List<string> files2)
        {
            FileEncodeManager encodeManager1 = null;
            FileEncodeManager encodeManager2 = null;

            // All data in imageDb will be auto deleted from disk.
            using (InnerImageDB imageDb1 = new InnerImageDB(files1))
            {
                // Both databases stay open until the end of the inner block, so their images
                // remain available through saving and the action.
                using (InnerImageDB imageDb2 = new InnerImageDB(files2))
                {
                    ProgressChangedEventHandler preProcessHandler1 = null;
                    if (progressCallback != null)
                    {
                        preProcessHandler1 = progressCallback.PrefilterProgressChangedEvent;
                    }

                    IRecognitionResultWindow confirmationWindow1 = null;
                    if (progressCallback != null)
                    {
                        confirmationWindow1 = progressCallback.ConfirmationUI;
                    }

                    // Each stream is separated on its own database; a cancel on either one throws
                    // OperationCanceledException, which leaves both using blocks and propagates
                    // out of RunProject.
                    DialogResult preResult = DoJobSeparation(pi, preProcessHandler1, imageDb1, confirmationWindow1);
                    if (preResult != DialogResult.OK)
                    {
                        throw new OperationCanceledException();
                    }

                    preResult = DoJobSeparation(pi, preProcessHandler1, imageDb2, confirmationWindow1);
                    if (preResult != DialogResult.OK)
                    {
                        throw new OperationCanceledException();
                    }

                    ProgressChangedEventHandler saveProgressHandler = null;
                    if (progressCallback != null)
                    {
                        saveProgressHandler = progressCallback.SaveProgressChangedEvent;
                    }

                    // Stream numbers 0 and 1 give each stream its own save registry name, and the
                    // second stream is saved with SaveSettings2.
                    encodeManager1 = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, saveProgressHandler, imageDb1, fileNameRequiredDelegate, 0);
                    encodeManager2 = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings2, saveProgressHandler, imageDb2, fileNameRequiredDelegate, 1);

                    List<TargetFileInfo> targets = CreateTargetFileInfo(encodeManager1, pi.ScanProfile.SaveSettings);
                    targets.AddRange(CreateTargetFileInfo(encodeManager2, pi.ScanProfile.SaveSettings2));

                    ProgressChangedEventHandler actionProgressHandler = null;
                    if (progressCallback != null)
                    {
                        actionProgressHandler = progressCallback.ActionProgressChangedEvent;
                    }

                    // The action runs only after both streams have been saved.
                    DoAction(device, pi, actionProgressHandler, targets);

                    // Deletion happens after the action returns; a file that cannot be deleted is
                    // skipped without stopping the rest.
                    if (pi.DeleteFileAfterSent)
                    {
                        foreach (IFileInfo target in targets)
                        {
                            try
                            {
                                File.Delete(target.FileName);
                            }
                            catch (Exception)
                            {
                                // ignored.
                            }
                        }
                    }

                    // This count becomes the project result through GetResultCode.
                    return targets.Count;
                }
            }
        }
        /// <summary>
        /// Process inner image data base.
        /// </summary>
        /// <param name="device"> device. </param>
        /// <param name="pi"> project info. </param>
        /// <param name="progressCallback"> progress call back notify process. </param>
        /// <param name="fileNameRequiredDelegate"> delegate.</param>
        /// <param name="files">filename list</param>
        /// <returns>number of target files</returns>
        private static int ProcessFileStream(
            DeviceInfo device,
            ProjectInfo pi,
            IProjectProgressCallback progressCallback,
            FileNameRequiredDelegate fileNameRequiredDelegate,
            List<string> files)
        {
            FileEncodeManager encodeManager = null;

            // All data in imageDb will be auto deleted from disk.
            using (InnerImageDB imageDb = new InnerImageDB(files))
            {
                ProgressChangedEventHandler preProcessHandler = null;
                if (progressCallback != null)
                {
                    preProcessHandler = progressCallback.PrefilterProgressChangedEvent;
                }

                IRecognitionResultWindow confirmationWindow = null;
                if (progressCallback != null)
                {
                    confirmationWindow = progressCallback.ConfirmationUI;
                }

                // Same sequence as the dual path, for a single stream: separation, save with
                // stream number 0, target creation, the action, then optional deletion.
                DialogResult preResult = DoJobSeparation(pi, preProcessHandler, imageDb, confirmationWindow);
                if (preResult != DialogResult.OK)
                {
                    throw new OperationCanceledException();
                }

                ProgressChangedEventHandler saveProgressHandler = null;
                if (progressCallback != null)
                {
                    saveProgressHandler = progressCallback.SaveProgressChangedEvent;
                }

                encodeManager = DoSave(device.ModelId, pi.Id, pi.ScanProfile.SaveSettings, saveProgressHandler, imageDb, fileNameRequiredDelegate, 0);

                List<TargetFileInfo> targets = CreateTargetFileInfo(encodeManager, pi.ScanProfile.SaveSettings);

                ProgressChangedEventHandler actionProgressHandler = null;
                if (progressCallback != null)
                {
                    actionProgressHandler = progressCallback.ActionProgressChangedEvent;
                }

                DoAction(device, pi, actionProgressHandler, targets);

                if (pi.DeleteFileAfterSent)
                {
                    foreach (IFileInfo target in targets)
                    {
                        try
                        {
                            File.Delete(target.FileName);
                        }
                        catch (Exception)
                        {
                            // ignored.
                        }
                    }
                }

                // This count becomes the project result through GetResultCode.
                return targets.Count;
            }
        }

        private static DialogResult DoJobSeparation(ProjectInfo pi, ProgressChangedEventHandler preProcessHandler, InnerImageDB imageDb, IRecognitionResultWindow confirmationWindow)
        {
            // A new manager is made per call, so the progress handler attached below is bound only
            // to this database's separation.
            JobSeparationFilterManager jsManager = new JobSeparationFilterManager(imageDb);
            IImageFilterSetting filter = null;
            IImageFilterSetting confirmationFilter = null;

            JobSeparationSetting jobSeparationSettings = pi.ScanProfile.SaveSettings.JobSeparationSettings;
            // The separator filter is used only when separation is switched on and at least one
            // filter exists; otherwise filter stays null for ProcessFilter.
            if (jobSeparationSettings.UseJobSeparation && jobSeparationSettings.FilterCount > 0)
            {
                // Only the first filter counts, and SelectFilter is what brings a chosen filter to
                // index 0.
                filter = jobSeparationSettings.GetItem(0);
            }

            // The loop overwrites confirmationFilter on each match, so the last non-directory
            // barcode or OCR naming item decides the confirmation filter; with no such item it
            // stays null.
            for (int i = 0; i < pi.ScanProfile.SaveSettings.FileNamingScheme.Count; ++i)
            {
                INamingSchemeItem item = pi.ScanProfile.SaveSettings.FileNamingScheme.GetItem(i);
                if (!item.IsDirectory)
                {
                    if (item is BarcodeCharacterNamingItem)
                    {
                        BarcodeFilterSetting setting = new BarcodeFilterSetting();
                        setting.BarcodeSettings = ((BarcodeCharacterNamingItem)item).BarcodeSettings;
                        confirmationFilter = setting;
                    }

                    if (item is OcrCharacterNamingItem)
                    {
                        OcrFilterSetting setting = new OcrFilterSetting();
                        setting.OcrSettings = ((OcrCharacterNamingItem)item).OcrSettings;
                        confirmationFilter = setting;
                    }
                }
            }


            if (preProcessHandler != null)
            {
                jsManager.ProgressChanged += preProcessHandler;
            }

            // The caller treats any result other than DialogResult.OK as a cancel.
            DialogResult preResult = jsManager.ProcessFilter(filter, confirmationFilter, confirmationWindow);
            return preResult;
        }

        private static FileEncodeManager DoSave(int modelId, int projectId, SaveSetting saveSetting, ProgressChangedEventHandler saveProgressHandler, InnerImageDB innerDb, FileNameRequiredDelegate fileNameRequiredDelegate, int streamNumber)
        {
            FileEncodeManager encodeManager = new FileEncodeManager();
            // Every image in the database is queued for encoding, in database order.
            for (int i = 0; i < innerDb.ItemCount; ++i)
            {
                encodeManager.AddSourceFile(innerDb.GetImageFile(i));
            }

            if (saveProgressHandler != null)
            {
                encodeManager.ProgressChanged += saveProgressHandler;
            }

            // The registry name combines model id, project id and stream number, so the two
            // streams of a dual scan get different names.
            encodeManager.SaveRegistryRoot = ProjectUtility.MakeSaveRegistryName(modelId, projectId, streamNumber);

            try
            {
                encodeManager.Save(saveSetting, fileNameRequiredDelegate);
            }
            catch (IOException ioe)
            {
                // An IOException whose Source is "Disk Full" or "Format Error" shows a matching
                // message box; any other IOException, and any other exception, is swallowed.
                if (ioe.Source == "Disk Full")
                {
                    MessageBox.Show(Properties.Resources.Message_DiskSpaceNoEnough, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (ioe.Source == "Format Error")
                {
                    MessageBox.Show(Properties.Resources.Message_FileFormatLimitation, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                // ignored.
            }

            // The manager is returned even after a failed save, so callers build targets from
            // whatever ResultFiles it holds.
            return encodeManager;
        }

        private static void DoAction(DeviceInfo device, ProjectInfo pi, ProgressChangedEventHandler actionProgressHandler, List<TargetFileInfo> targets)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Actions are created from the *.adi descriptors in the action extensions folder, and
            // Location points at a per-scanner actions folder under the common application data
            // folder, keyed by device Uid.
            ActionStore actionStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
            string actionDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIVOLIX\\DCPS\\Scanners\\" + device.Uid.ToString() + "\\actions");
            actionStore.Location = actionDir;

            ActionProject acp = pi.Action;
            // With no action configured, nothing happens here.
            if (acp != null)
            {
                IAction action = actionStore.CreateAction(acp.TypeId, acp.Uid);

                if (actionProgressHandler != null)
                {
                    // Progress 0 is reported before the null check, so handlers can receive a null
                    // sender.
                    actionProgressHandler(action, new ProgressChangedEventArgs(0, null));
                }

                if (action == null)
                {
                    // A failed creation is raised as ActionException, which also skips the
                    // caller's optional file deletion.
                    throw new ActionException(Properties.Resources.Message_UnknownError);
                }

                sw.Stop();
                Debug.WriteLine("Creation:" + sw.ElapsedMilliseconds);

                // Sets the action parameter.
                if (action != null)
                {
                    // Parameters and files are in place before DoAction runs, and the handler is
                    // attached last so it receives the action's own progress events.
                    SetupActionParameter(pi, action);

                    foreach (IFileInfo target in targets)
                    {
                        action.AddFile(target);
                    }

                    if (actionProgressHandler != null)
                    {
                        action.ProgressChanged += actionProgressHandler;
                    }

                    action.DoAction();
                }
            }
        }

        private static void SetupActionParameter(ProjectInfo pi, IAction action)
        {
            // The base folder is the configured target folder of the first save setting, not the
            // folder of any single saved file.
            string saveFolderPath = GetSaveFolderPath(pi);

            foreach (string key in pi.AttachedActionPropertyKeys)
            {
                // A property the action rejects is skipped, so one bad key does not stop the rest.
                try
                {
                    action.SetParameter(key, pi.GetAttachedActionProperty(key));
                }
                catch (Exception)
                {
                    // ignored.
                }
            }
            try
            {
                // BaseFolder is set after the attached properties, and a failure here is ignored
                // in the same way.
                action.SetParameter("BaseFolder", saveFolderPath);
            }
            catch (Exception)
            {
                // ignored.
            }
        }

        private static string GetSaveFolderPath(ProjectInfo pi)
        {
            string saveFolderPath = string.Empty;
            // Custom uses TargetFolder as stored, Documents maps to the Personal folder, and every
            // other index falls back to My Pictures.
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
        /// Run action.
        /// </summary>
        /// <param name="actionDir"> action directory. </param>
        /// <param name="actionProject"> action project. </param>
        /// <param name="targets"> target files of actions. </param>
        /// <param name="actionProgressChanged"> progress call back,notify process. </param>
        public static void RunAction(string actionDir, ActionProject actionProject, IFileInfo[] targets, ProgressChangedEventHandler actionProgressChanged)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // This uses the same creation path as DoAction, but the caller supplies the action
            // folder and the files, and no project parameters are applied.
            ActionStore actionStore = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));
            actionStore.Location = actionDir;
            // A null actionProject does nothing, not even a progress report.
            if (actionProject != null)
            {
                if (actionProgressChanged != null)
                {
                    // Progress 0 is reported with a null sender before the action exists.
                    actionProgressChanged(null, new ProgressChangedEventArgs(0, null));
                }

                IAction action = actionStore.CreateAction(actionProject.TypeId, actionProject.Uid);
                if (action == null)
                {
                    throw new ActionException(Properties.Resources.Message_UnknownError);
                }

                sw.Stop();
                Debug.WriteLine("Creation:" + sw.ElapsedMilliseconds);

                if (action != null)
                {
                    // targets must not be null, because a foreach over a null array throws
                    // NullReferenceException.
                    foreach (IFileInfo target in targets)
                    {
                        action.AddFile(target);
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
}
