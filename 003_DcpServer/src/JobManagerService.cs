/*
 * Exposes job and destination operations by delegating to the shared manager singleton. Job calls
 * first resolve a per-scanner JobManagerImpl through GetJobManager(scannerId) and then act on it,
 * so each scanner's jobs are reached through its own manager. Destination calls go to the
 * singleton's DestinationManagerService, with the scanner, destination type and destination ids
 * passed through unchanged. ExecuteJob hands the job to PublishJob and returns its integer result
 * as is. No method here checks its arguments.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DcpServer
{
    public class JobManagerService : IJobManager
    {
        public JobInfo GetJobInfo(Guid scannerId, int index)
        {
            // The resolved job manager is used directly, with no handling added here for a
            // scannerId the singleton does not know.
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            // This is the index-based lookup. Together with GetJobCount, a client can enumerate a
            // scanner's jobs from 0 to count minus one.
            return jmi.GetJobInfo(index);
        }

        public JobInfo GetJobInfoFromUid(Guid scannerId, Guid jobId)
        {
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            // This is the Guid overload of GetJobInfo on the same per-scanner manager, used when
            // the caller already holds the job's id.
            return jmi.GetJobInfo(jobId);
        }

        public JobInfo CreateJob(Guid scannerId)
        {
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            return jmi.CreateJob();
        }

        public void DeleteJob(Guid scannerId, Guid jobId)
        {
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            jmi.DeleteJob(jobId);
        }

        public void SaveJob(Guid scannerId, JobInfo jobInfo)
        {
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            // The scannerId chooses which job manager receives the save. The JobInfo itself does
            // not redirect it.
            jmi.SaveJob(jobInfo);
        }

        public int GetJobCount(Guid scannerId)
        {
            JobManagerImpl jmi = DocumentCaptureServiceManager.Instance.GetJobManager(scannerId);
            return jmi.JobCount;
        }

        public Guid[] GetDestinations(Guid scannerId, Guid destinationTypeId)
        {
            // Destinations are listed per scanner and per destination type, so the same
            // destination type under two scanners yields separate id lists.
            return DocumentCaptureServiceManager.Instance.DestinationManagerService.GetDestinationIDs(scannerId, destinationTypeId);
        }

        public void DeleteDestinationSetting(Guid scannerId, Guid destinationTypeId, Guid destinationId)
        {
            DocumentCaptureServiceManager.Instance.DestinationManagerService.DeleteDestinationSetting(scannerId, destinationTypeId, destinationId);
        }

        public Dictionary<string, string> CreateDestinationSetting(Guid scannerId, Guid destinationTypeId)
        {
            // The new setting is returned as a key/value dictionary. It is passed back later
            // through SaveDestinationSettings, which is addressed by a destination id.
            return DocumentCaptureServiceManager.Instance.DestinationManagerService.CreateDestinationSetting(scannerId, destinationTypeId);
        }

        public Dictionary<string, string> GetDestinationSettings(Guid scannerId, Guid destinationTypeId, Guid destinationId)
        {
            return DocumentCaptureServiceManager.Instance.DestinationManagerService.GetDestinationSetting(scannerId, destinationTypeId, destinationId);
        }

        public void SaveDestinationSettings(Guid scannerId, Guid destinationTypeId, Guid destinationId, Dictionary<string, string> settings)
        {
            DocumentCaptureServiceManager.Instance.DestinationManagerService.SaveDestinationSetting(scannerId, destinationTypeId, destinationId, settings);
        }

        public DestinationDefinition[] GetDestinationTypes()
        {
            // This is the only destination call without a scanner id, so the list of types is
            // shared by all scanners.
            return DocumentCaptureServiceManager.Instance.DestinationManagerService.GetTypes();
        }

        public int ExecuteJob(Guid scannerId, Guid jobId, string deviceUri, string jobParameter)
        {
            // Execution is routed through the singleton's PublishJob rather than through the
            // scanner's JobManagerImpl.
            return DocumentCaptureServiceManager.Instance.PublishJob(scannerId,jobId,deviceUri,jobParameter);
        }
    }
}
