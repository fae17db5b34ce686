using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DcpServer
{
    /// <summary>
    /// Job management interface defination.
    /// </summary>
    [ServiceContract]
    public interface IJobManager
    {
        /// <summary>
        /// Get the information about a job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="index">Zero based index of job.</param>
        /// <returns>Information about the job.</returns>
        [OperationContract]
        JobInfo GetJobInfo(Guid scannerId, int index);

        /// <summary>
        /// Get the information about a job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="jobId">Job id.</param>
        /// <returns>Information about the job.</returns>
        [OperationContract]
        JobInfo GetJobInfoFromUid(Guid scannerId, Guid jobId);

        /// <summary>
        /// Create a job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <returns>Information about the new job.</returns>
        [OperationContract]
        JobInfo CreateJob(Guid scannerId);

        /// <summary>
        /// Delete a job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="jobId">Job id.</param>
        [FaultContract(typeof(DcpsServiceError))]
        [OperationContract]
        void DeleteJob(Guid scannerId, Guid jobId);

        /// <summary>
        /// Save the job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="jobInfo">Information about the job.</param>
        [FaultContract(typeof(DcpsServiceError))]
        [OperationContract]
        void SaveJob(Guid scannerId, JobInfo jobInfo);

        /// <summary>
        /// Get the jobs count.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        [OperationContract]
        int GetJobCount(Guid scannerId);

        /// <summary>
        /// Execute a job.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="jobId">Job id.</param>
        /// <param name="jobParameter">Job parameters.</param>
        /// <returns>Status code.</returns>
        [OperationContract]
        int ExecuteJob(Guid scannerId, Guid jobId, String deviceUri, String jobParameter);

        #region Destination settings related

        /// <summary>
        /// Get the destination(backend) types.
        /// </summary>
        /// <returns>Destination types.</returns>
        [OperationContract]
        DestinationDefinition[] GetDestinationTypes();

        /// <summary>
        /// Get destination(backend) id list by the scanner's id and the destination(backend) type id.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="destinationTypeId">Destination(backend) type id.</param>
        /// <returns>Destination(backend) id list.</returns>
        [OperationContract]
        Guid[] GetDestinations(Guid scannerId, Guid destinationTypeId);

        /// <summary>
        /// Get destination setting.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="destinationTypeId">Destination(backend) type id.</param>
        /// <param name="destinationId">Destination id.</param>
        /// <returns>Key-value pairs of settings.</returns>
        [OperationContract]
        Dictionary<String, String> GetDestinationSettings(Guid scannerId, Guid destinationTypeId, Guid destinationId);

        /// <summary>
        /// Delete destination setting.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="destinationTypeId">Destination(backend) type id.</param>
        /// <param name="destinationId">Destination id.</param>
        [OperationContract]
        [FaultContract(typeof(DcpsServiceError))]
        void DeleteDestinationSetting(Guid scannerId, Guid destinationTypeId, Guid destinationId);

        /// <summary>
        /// Create new destination settings.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="destinationTypeId">Destination(backend) type id.</param>
        /// <returns>Key-value pairs of new settings.</returns>
        [OperationContract]
        Dictionary<String, String> CreateDestinationSetting(Guid scannerId, Guid destinationTypeId);

        /// <summary>
        /// Save destination settings
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        /// <param name="destinationTypeId">Destination(backend) type id.</param>
        /// <param name="destinationId">Destination id.</param>
        /// <param name="settings">Key-value pairs of settings.</param>
        [OperationContract]
        [FaultContract(typeof(DcpsServiceError))]
        void SaveDestinationSettings(Guid scannerId, Guid destinationTypeId, Guid destinationId, Dictionary<String, String> settings);

        #endregion
    }
}
