/*
 * Implements the document capture service contract as a thin layer over the shared
 * DocumentCaptureServiceManager.Instance singleton, so every caller reads and writes the same
 * process-wide state. Every member forwards to that instance. GetServiceStatus builds a new
 * string-to-string snapshot from several manager values. The two setters ignore null input. The
 * other methods pass their arguments straight through and return the manager's result unchanged.
 */
using System;
using System.Collections.Generic;

namespace DcpServer
{
    public class DocumentCaptureService : IDocumentCaptureService
    {
        #region IDocumentCaptureService Members
        public Dictionary<string, string> GetServiceStatus()
        {
            // A new dictionary is built per call, so callers may change it without touching the
            // manager. ServiceStatus is a fixed string, and the other three values are read from
            // the manager one after another and converted with ToString.
            Dictionary<string, string> result = new Dictionary<string, string>();
            result["ServiceStatus"] = "running";
            result["ServiceStarted"] = DocumentCaptureServiceManager.Instance.TimeStarted.ToString();
            result["MaxAllowedScanningProcess"] = DocumentCaptureServiceManager.Instance.MaxAllowedScanningProcess.ToString();
            result["CurrentScanProcesses"] = DocumentCaptureServiceManager.Instance.GetCurrentScanningProcess().ToString();
            return result;
        }

        public AdministratorInfo GetAdministratorInfo()
        {
            return DocumentCaptureServiceManager.Instance.AdministratorInfo;
        }

        public void SetAdministratorInfo(AdministratorInfo administratorInfo)
        {
            // A null argument is silently ignored, so the previously stored administrator info
            // stays in place instead of being cleared.
            if (administratorInfo != null)
            {
                DocumentCaptureServiceManager.Instance.AdministratorInfo = administratorInfo;
            }
        }

        public void SetEmailSettings(EmailSetting settings)
        {
            // As with the administrator info, null leaves the current email settings untouched.
            if (settings != null)
            {
                DocumentCaptureServiceManager.Instance.EmailSettings = settings;
            }
        }

        public EmailSetting GetEmailSettings()
        {
            return DocumentCaptureServiceManager.Instance.EmailSettings;
        }

        public void WriteLogEntry(DCPSEventLogEntry entry, bool addEntryToWindowsLog)
        {
            DocumentCaptureServiceManager.Instance.WriteLogEntry(entry, addEntryToWindowsLog);
        }

        public string CreateBackupData()
        {
            return DocumentCaptureServiceManager.Instance.CreateBackupData();
        }

        public void RestoreSystemFromBackupData(string data)
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so this trace is absent from
            // release builds.
            System.Diagnostics.Debug.WriteLine("Restore System....");
            DocumentCaptureServiceManager.Instance.RestoreSystemFromBackupData(data);
        }

        public void SendEmail(string[] recipientsAddress, string subject, string body)
        {
            DocumentCaptureServiceManager.Instance.SendMail(recipientsAddress, subject, body);
        }

        public void OnScanEnd(Guid scannerId, Guid ticketId)
        {
            DocumentCaptureServiceManager.Instance.OnScanEnd(scannerId,ticketId);
        }
        #endregion
    }
}
