/*
 * Provides scanner job logs through one shared ServiceLogManager instance, which is created when
 * the class is first used. Both lookups ignore their arguments and return a single JobLog that
 * holds default values.
 */
using DcpServer;
using System;

namespace DCPServerService
{
    public class JobLog
    {
        public Guid TickageId
        {
            get;
            protected set;
        }

        public int StatusCode
        {
            get;
            protected set;
        }

        public string Message
        {
            get;
            protected set;
        }

        /// <summary>
        /// All properties keep their default values, because nothing shown calls their protected
        /// setters.
        /// </summary>
        public JobLog()
        {

        }
    }

    class ServiceLogManager
    {
        private static ServiceLogManager loggerInstance = new ServiceLogManager();
        private ServiceLogManager()
        {
            
        }

        public static ServiceLogManager Instance 
        {
            get
            {
                return loggerInstance;
            }
        }

        public JobLog[] GetScannerLog(Guid scannerID)
        {
            JobLog[] jobLogs = new JobLog[] { new JobLog() };
            return jobLogs;
        }

        public JobLog[] GetScannerLog(Guid scannerID, DateTime fromDate, DateTime toDate)
        {
            JobLog[] jobLogs = new JobLog[] { new JobLog() };
            return jobLogs;
        }        
    }
}
