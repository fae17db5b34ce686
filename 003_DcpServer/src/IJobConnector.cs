/*
 * Plain interface, not a WCF contract, for scan-finished notices and job execution keyed by
 * scanner id; its members mirror IJobManager.ExecuteJob and the IScannerManager lookups.
 */
using System;

namespace DcpServer
{
    /// <summary>
    /// Manager for jobs.
    /// </summary>
    public interface IJobConnector
    {
        /// <summary>
        /// Call this on scan finished.
        /// </summary>
        /// <param name="scannerId">Scanner device's id.</param>
        void OnScanFinished(Guid scannerId, Guid ticketId);

        /// <summary>
        /// Execute job.
        /// </summary>
        /// <param name="scannerId">Scanner device's id.</param>
        /// <param name="jobId">Job Id.</param>
        /// <param name="jobParameter">Job parameters.</param>
        int ExecuteJob(Guid scannerId, Guid jobId, String deviceUri, String jobParameter);

        /// <summary>
        /// Returns a String, not the ScannerInfo that IScannerManager.GetScannerById returns.
        /// </summary>
        String GetScannerById(Guid scannerId);

        String GetScannerByAddress(String address);
        /// <summary>
        /// Takes several addresses where GetScannerByAddress takes one, yet still returns a single
        /// String.
        /// </summary>
        String GetScannerByAddressList(String[] addresses);
    }
}
