/*
 * Exposes one shared service object whose accessors return the same static scanner and job
 * managers on every call, and which forwards report-listener lookup, data reset and system-error
 * checks to DocumentCaptureServiceManager.
 */
namespace DcpServer
{
    public class DCPSServiceInterface: IDCPSServiceInterface
    {
        /// <summary>
        /// Static fields are initialized in declaration order, so both managers exist before obj is
        /// created.
        /// </summary>
        static ScannerManagerService scannerManager = new ScannerManagerService();

        static JobManagerService jobManager = new JobManagerService();

        static DCPSServiceInterface obj = new DCPSServiceInterface();

        /// <summary>
        /// Private, so the only instance is the static obj returned by GetServiceInterface.
        /// </summary>
        private DCPSServiceInterface()
        {
        }

        public static IDCPSServiceInterface GetServiceInterface()
        {
            return obj;
        }

        #region IDCPSServiceInterface members

        public IScannerManager GetScannerManager()
        {
            return scannerManager;
        }

        public IJobManager GetJobManager()
        {
            return jobManager;
        }

        public Reporting.IReportListenerManager GetReportListenerManager()
        {
            return DocumentCaptureServiceManager.Instance.ReportListenerManager;
        }

        public void ResetData()
        {
            DocumentCaptureServiceManager.Instance.ResetData();
        }
        #endregion

        #region IReportListenerManager members

        public void CheckSystemErrors()
        {
            DocumentCaptureServiceManager.Instance.CheckSystemErrors();
        }
        #endregion


    }
}
