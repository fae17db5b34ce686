/*
 * Declares the WCF service contract for server-wide administration rather than per-scanner work.
 * Clients read and replace the e-mail notification and administrator settings as whole objects
 * through Get/Set pairs, and query service status as name-value pairs. They also write event log
 * entries, report the end of a scan by scanner id and ticket id, send e-mail, and take or restore
 * backups. Backup data travels as a single string in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace DcpServer
{
    /// <summary>
    /// Only members marked OperationContract are exposed to clients. None of these operations
    /// declares a FaultContract, so unlike DeleteJob or SaveJob in IJobManager they carry no
    /// DcpsServiceError detail. A new operation here that must report typed errors needs its own
    /// FaultContract attribute.
    /// </summary>
    [ServiceContract]
    public interface IDocumentCaptureService
    {
        /// <summary>Get the information about email notification.</summary>
        [OperationContract]
        EmailSetting GetEmailSettings();
        
        /// <summary>Set the information about email notification.</summary>
        [OperationContract]
        void SetEmailSettings(EmailSetting settings);
        
        /// <summary>Retriebe a catolog of service status and return.</summary>
        [OperationContract]
        Dictionary<string, string> GetServiceStatus();

        /// <summary>Get the administrator's information.</summary>
        [OperationContract]
        AdministratorInfo GetAdministratorInfo();

        /// <summary>Set the administrator's information.</summary>
        [OperationContract]
        void SetAdministratorInfo(AdministratorInfo administratorInfo);

		/// <summary>Write the log into the database.</summary>
		[OperationContract]
		void WriteLogEntry(DCPSEventLogEntry entry, bool addEntryToWindowsLog);
		
		/// <summary>
        /// End scanning.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        [OperationContract]
        void OnScanEnd(Guid scannerId, Guid ticketId);

        /// <summary>
        /// Send email.
        /// </summary>
        /// <param name="recipientsAddress">Recipients' address.</param>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body.</param>
        [OperationContract]
        void SendEmail(string[] recipientsAddress, string subject, string body);

        /// <summary>
        /// Create backup data string.
        /// </summary>
        /// <returns>Data string.</returns>
        [OperationContract]
        string CreateBackupData();

        /// <summary>
        /// Restore from a backup.
        /// </summary>
        /// <param name="data"></param>
        [OperationContract]
        void RestoreSystemFromBackupData(string data);
    }
}
