/*
 * Keeps one scanner's jobs in memory, loaded from the .plg files in that scanner's job settings
 * directory, and writes changes back to those files and to an EventMapping.ini stream. A nested
 * EventMappingManager links panel slots to job numbers: slot i is event key 201 + i and holds a
 * job's numeric Id, or -1 when empty. Saving checks the name, updates or adds the ProjectInfo,
 * writes its file and sets its slot, then rewrites the whole mapping file. Updating or deleting an
 * existing job, or adding a new one, is refused while the scanner is locked. ExecuteJob hands a
 * run to a separate JobRunner.exe process.
 */
namespace DcpServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.Text;
    using DocumentCapture.Core;
    using DcpServer.Properties;
    using System.Diagnostics;

    /// <summary>
    /// Job Manager Implementation
    /// </summary>
    internal class JobManagerImpl
    {
        /// <summary>
        /// Static, so it is shared by all instances and changed through SetMaxJobCount; CreateJob
        /// and SaveJob compare JobCount against it.
        /// </summary>
        private static int MaxJobCount = 30;
        /// <summary>
        /// Serves as the lock object for GetJobInfo(Guid), DeleteJob and SaveJob; the constructor,
        /// JobCount, GetJobInfo(int) and CreateJob read it without taking the lock.
        /// </summary>
        private List<ProjectInfo> projects = new List<ProjectInfo>();
        private Guid scannerId = Guid.Empty;
        /// <summary>
        /// Starts with no scanner id; IntializeEventMapping either fills it from the stored data or
        /// replaces it with one bound to this scanner.
        /// </summary>
        private EventMappingManager eventMappingManager = new EventMappingManager();

        /// <summary>
        /// Initializes a new instance of the <see cref="JobManagerImpl"/> class.
        /// </summary>
        public JobManagerImpl(Guid scannerId)
        {
            this.scannerId = scannerId;
            string jobDir = ScannerDataStoreManager.GetJobSettingsDirectory(scannerId);
            if (Directory.Exists(jobDir))
            {
                // Only files with the .plg extension count as jobs. A file that ProjectInfo cannot
                // load is skipped silently, so one bad file does not stop the rest from loading.
                string[] jobFiles = Directory.GetFiles(jobDir, "*.plg");
                foreach (string jobFile in jobFiles)
                {
                    try
                    {
                        this.projects.Add(new ProjectInfo(jobFile, false));
                    }
                    catch
                    {
                    }
                }
            }

            this.IntializeEventMapping(ScannerDataStoreManager.GetDataStreamManager());
        }

        /// <summary>
        /// Gets the job count.
        /// </summary>
        public int JobCount
        {
            get
            {
                return this.projects.Count;
            }
        }

        /// <summary>
        /// Sets the max job count.
        /// </summary>
        /// <param name="count"></param>
        public static void SetMaxJobCount(int count)
        {
            // Affects every instance because the field is static. Jobs already above a lowered
            // limit are kept and can still be updated, but CreateJob and new saves are refused.
            MaxJobCount = count;
        }

        private void IntializeEventMapping(IDataStreamManager sdm)
        {
            try
            {
                // If opening or reading the stream throws, or parsing fails, the catch starts over
                // with an empty table keyed by this scanner's id.
                using (StreamReader sr = sdm.GetReadbleStream(this.scannerId, MappingFileName))
                {
                    // The scanner id string is the INI section name, so each scanner's slots live
                    // under their own section.
                    this.eventMappingManager.LoadFromStringData(this.scannerId.ToString(), sr.ReadToEnd());
                }
            }
            catch
            {
                this.eventMappingManager = new EventMappingManager(this.scannerId.ToString());
            }
        }

        /// <summary>
        /// Gets the job information
        /// </summary>
        /// <param name="index">Job index</param>
        /// <returns>Job information</returns>
        internal JobInfo GetJobInfo(int index)
        {
            // Indexes out of range, negatives included, return null instead of throwing.
            if (this.projects.Count > index && index >= 0)
            {
                ProjectInfo projectInfo = this.projects[index];
                // PanelJobIndex is -1 when no slot holds this job's numeric Id.
                return new JobInfo(projectInfo) { PanelJobIndex = this.eventMappingManager.GetPanelIndex(projectInfo.Id) };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a QuickScan job
        /// </summary>
        /// <returns>A new quickScan settings</returns>
        internal JobInfo CreateJob()
        {
            // Only checks the limit. The new job is not added to the list or written to disk until
            // SaveJob is called with it.
            if (this.JobCount < MaxJobCount)
            {
                ProjectInfo projectInfo = new ProjectInfo();
                JobInfo jobInfo = this.ConvertJobInfo(projectInfo);
                // New jobs default to naming files by scanner name, with an hour-minute-second
                // time part.
                jobInfo.SaveSettings.NameSettings.TimeFormat = TimeFormat.HHMMSS;
                jobInfo.SaveSettings.NameSettings.FileNameType = FileNameType.ScannerName;
                return jobInfo;
            }
            else
            {
                // When the limit is reached this throws a plain FaultException, unlike the typed
                // DcpsServiceError faults that SaveJob throws.
                throw new FaultException(new FaultReason(Resources.Error_JobLimit));
            }
        }

        /// <summary>
        /// Unlike GetJobInfo(int), this leaves PanelJobIndex for the caller to set.
        /// </summary>
        private JobInfo ConvertJobInfo(ProjectInfo projectInfo)
        {
            JobInfo jobInfo = new JobInfo(projectInfo);

            return jobInfo;
        }

        /// <summary>
        /// Gets the job info.
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        internal JobInfo GetJobInfo(Guid jobId)
        {
            ProjectInfo projectInfo;
            lock (this.projects)
            {
                // Matches on Uid, the Guid, not on the numeric Id used in the panel mapping.
                projectInfo = this.projects.Find(delegate(ProjectInfo p) { return p.Uid == jobId; });
            }

            if (projectInfo != null)
            {
                JobInfo jobInfo = this.ConvertJobInfo(projectInfo);

                jobInfo.PanelJobIndex = this.eventMappingManager.GetPanelIndex(projectInfo.Id);

                return jobInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Delete a quickScan job
        /// </summary>
        /// <param name="jobId">The job id to delete</param>
        internal void DeleteJob(Guid jobId)
        {
            lock (this.projects)
            {
                for (int i = 0; i < this.projects.Count; i++)
                {
                    if (this.projects[i].Uid == jobId)
                    {
                        // The lock is checked only after a match is found, so deleting an unknown
                        // id does nothing, without error, even while the scanner is locked.
                        if (ServiceUtility.IsScannerLocked(this.scannerId))
                        {
                            throw new FaultException<DcpsServiceError>(
                                new DcpsServiceError(
                                    Resources.Error_ScannerInUse,
                                    (int)ScanErrorCode.ResourceInUse)
                                );
                        }

                        // The file is deleted before the list entry is removed; if the deletion
                        // throws, the job stays in the list.
                        this.projects[i].DeleteProjectFile();
                        this.projects.RemoveAt(i);
                        // Stops at the first match, which also keeps the loop from running over
                        // indices that RemoveAt has shifted.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Saves a new job. If the ID in JobInfo is in use, this method creates a new ID to save the data.
        /// </summary>
        /// <param name="jobInfo">Job to save</param>
        internal void SaveJob(JobInfo jobInfo)
        {
            lock (this.projects)
            {
                // The name check runs first, so a name clash is reported even when the save would
                // otherwise be an update.
                this.ValidateJobName(jobInfo);

                for (int i = 0; i < this.projects.Count; i++)
                {
                    // A job with this Uid already exists: it is updated in place and written back
                    // to the file named after its Uid.
                    if (this.projects[i].Uid == jobInfo.Id)
                    {
                        // An update is refused while the scanner is locked; a new job gets the
                        // same check later, after the id and limit checks.
                        if (ServiceUtility.IsScannerLocked(this.scannerId))
                        {
                            throw new FaultException<DcpsServiceError>(
                                new DcpsServiceError(
                                    Resources.Error_ScannerInUse,
                                    (int)ScanErrorCode.ResourceInUse)
                                );
                        }

                        JobSettingsConverter.ApplyJobInfo(this.projects[i], jobInfo);
                        this.WriteJobInfo(this.projects[i], jobInfo.PanelJobIndex);
                        return;
                    }
                }

                // Reached only for new jobs. An empty Guid is refused because job files and
                // lookups are keyed by Uid.
                if (jobInfo.Id == Guid.Empty)
                {
                    throw new FaultException<DcpsServiceError>(
                        new DcpsServiceError(
                            Resources.Error_InvalidJobId,
                            (int)ScanErrorCode.InvalidInputData)
                        );
                }

                // Example: with MaxJobCount 30 and 30 jobs loaded, a new job fails here with
                // ExceedLimitation, while an update to an existing job has already returned above.
                if (this.JobCount >= MaxJobCount)
                {
                    throw new FaultException<DcpsServiceError>(
                        new DcpsServiceError(
                            Resources.Error_JobLimit,
                            (int)ScanErrorCode.ExceedLimitation)
                        );
                }

                if (ServiceUtility.IsScannerLocked(this.scannerId))
                {
                    throw new FaultException<DcpsServiceError>(
                        new DcpsServiceError(
                            Resources.Error_ScannerInUse,
                            (int)ScanErrorCode.ResourceInUse)
                        );
                }

                // Id is set after ApplyJobInfo, so any Id the converter sets is replaced by a free
                // number from GetNewJobId.
                ProjectInfo projectInfo = new ProjectInfo(jobInfo.Id);
                JobSettingsConverter.ApplyJobInfo(projectInfo, jobInfo);
                projectInfo.Id = this.GetNewJobId();
                // The job is added to the list before writing, so the mapping file written next
                // includes its Id=Uid line.
                this.projects.Add(projectInfo);
                this.WriteJobInfo(projectInfo, jobInfo.PanelJobIndex);
            }
        }

        private void ValidateJobName(JobInfo jobInfo)
        {
            for (int i = 0; i < this.projects.Count; i++)
            {
                // The same name on a different Uid is a clash, while a job that keeps its own name
                // passes. The comparison is exact and case-sensitive.
                if (this.projects[i].Name == jobInfo.Name && this.projects[i].Uid != jobInfo.Id)
                {
                    throw new FaultException(new FaultReason("Specified name is already exists. Please sepcify another name."),new FaultCode("SameNameItem"));
                }
            }
        }

        private int GetNewJobId()
        {
            // Returns the lowest number from 700 to 899 that no job uses. Example: with 700 and
            // 701 taken, 702 is returned; once all 200 are taken, a job-limit fault is thrown.
            for (int i = 700; i < 900; i++)
            {
                if (this.projects.FindIndex(delegate(ProjectInfo aProject) { return aProject.Id == i; }) < 0)
                {
                    return i;
                }
            }

            throw new FaultException(new FaultReason(Resources.Error_JobLimit));
        }

        private void WriteJobInfo(ProjectInfo projectInfo, int panelIndex)
        {
            string jobDir = ScannerDataStoreManager.GetJobSettingsDirectory(this.scannerId);
            // The file name is the job's Uid plus .plg, the same pattern the constructor loads.
            projectInfo.Save(Path.Combine(jobDir, projectInfo.Uid.ToString() + ".plg"));
            // The panel slot is changed in memory first, because the mapping file is rewritten
            // from that in-memory table.
            eventMappingManager.SetPanelInfo(projectInfo,panelIndex);
            this.UpdateJobEventMapping(ScannerDataStoreManager.GetDataStreamManager());
        }

        private void UpdateJobEventMapping(IDataStreamManager sdm)
        {
            // The whole stream is rewritten in UTF-16: a [ProjectUid] section listing Id=Uid for
            // every job, then the slot section from CreateStringData.
            using (StreamWriter sw = sdm.GetWritableStream(this.scannerId, MappingFileName, Encoding.Unicode))

            {
                sw.WriteLine("[ProjectUid]");
                foreach (ProjectInfo project in this.projects)
                {
                    sw.WriteLine(project.Id.ToString() + "=" + project.Uid.ToString());
                }
                 // Compiled in only when DEBUG is defined.
                 Debug.WriteLine(this.eventMappingManager.CreateStringData());
                sw.Write(this.eventMappingManager.CreateStringData());
            }
        }
        /// <summary>
        /// The same name is used for both reading and writing the mapping stream.
        /// </summary>
        private const string MappingFileName = "EventMapping.ini";
        /// <summary>
        /// Excute a job
        /// </summary>
        /// <param name="jobId">Job id to execute</param>
        /// <param name="targetAddress">Target address to receive scan image</param>
        /// <param name="serviceController">Job service controller</param>
        internal void ExecuteJob(Guid jobId, Guid pubulishedJobId, string targetAddress, string parameter, IJobServiceControlller serviceController)
        {
            // JobRunner.exe is looked up in the same directory as the executing assembly.
            string myPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(myPath, "JobRunner.exe");

            // The scanner's DriverName goes into the /DS argument.
            ScannerInfo scannerInfo = DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(scannerId);

			// Example: scanner id S, job id J and published id T, with driver D and address A,
			// give /SvJob /Sid:S /Jid:J /Tid:T "/DS:D" "/addr:A" followed by the raw parameter
			// string. The quotes keep spaces in the driver name or address inside one argument.
			string p = "/SvJob /Sid:" + scannerId.ToString() + " /Jid:" + jobId.ToString() + " /Tid:" + pubulishedJobId.ToString() + 
                 " \"/DS:" + scannerInfo.DriverName + "\" \"/addr:" + targetAddress + "\" " + parameter;
			// The process handle is released at once; the method does not wait for the job to
			// finish.
			using (Process process = Process.Start(filePath, p))
            {
            }
        }

        /// <summary>
        /// Maps event keys to job numeric Ids for one scanner. Key 201 + i is panel slot i, for i
        /// from 0 to 29, and a value of -1 marks an empty slot.
        /// </summary>
        private class EventMappingManager
        {
            private const int MaxJob = 30;
            /// <summary>
            /// The key is the event number; the value is the job's numeric Id, or -1.
            /// </summary>
            private Dictionary<int, int> fwdEventTable = new Dictionary<int, int>();
            private Dictionary<int, Guid> projectId = new Dictionary<int, Guid>();
            private const int BaseEventId = 201;
            private string scannerId;
            public EventMappingManager() { }
            public EventMappingManager(string scannerId) { this.scannerId = scannerId; }


            public string CreateStringData()
            {
                IniDocument t = new IniDocument();

                // Writes all 30 keys and fills absent ones with -1, so the output always has a
                // full set. Example: a job with Id 702 in slot 2 gives key 203 = 702.
                for (int i = 0; i < MaxJob; i++)
                {
                    if (fwdEventTable.ContainsKey(BaseEventId + i))
                    {
                        t.SetValueAsInt(this.scannerId, (BaseEventId + i).ToString(), fwdEventTable[BaseEventId + i]);
                    }
                    else
                    {
                        t.SetValueAsInt(this.scannerId, (BaseEventId + i).ToString(), -1);
                    }
                }
                return t.ToString();
            }

            public void LoadFromStringData(string scannerId, string data)
            {
                this.scannerId = scannerId;
                IniDocument t = new IniDocument();

                t.CreateFromString(data);
                for (int i = 0; i < MaxJob; i++)
                {

                    // Keys missing from the data default to -1, so after loading the table covers
                    // all 30 keys.
                    fwdEventTable[BaseEventId + i] = t.GetValueAsInt(scannerId, (BaseEventId + i).ToString(), -1);
                }
            }

            public void SetPanelInfo(ProjectInfo project, int panelIndex)
            {
                // Only the first slot holding this Id is cleared, and the enumeration stops right
                // after the dictionary is changed.
                foreach (int key in this.fwdEventTable.Keys)
                {
                    if (this.fwdEventTable[key] == project.Id)
                    {
                        this.fwdEventTable[key] = -1;
                        break;
                    }
                }
                // A panelIndex of -1 only takes the job off the panel. Example: job Id 702 with
                // panelIndex 4 clears any old slot, then sets key 205 to 702.
                if (panelIndex == -1)
                {
                    return;
                }
                this.fwdEventTable[BaseEventId + panelIndex] = project.Id;
            }


            /// <summary>
            /// The inverse of SetPanelInfo: the first key holding the Id, minus 201, gives the
            /// slot, or -1 when none does. Example: key 205 holding 702 gives 4.
            /// </summary>
            public int GetPanelIndex(int projectId)
            {
                foreach (int key in this.fwdEventTable.Keys)
                {
                    if (this.fwdEventTable[key] == projectId)
                    {
                        return key - BaseEventId;
                    }
                }
                return -1;
            }
        }
    }
}
