/*
 * Holds a pair of 64-bit counters, successes and errors, which the constructor sets and the public
 * setters can change later; nothing here checks their sign or relates them.
 */
namespace DcpServer.Reporting
{
    public class JobResult
    {
        private long successCount;
        private long errorCount;

        public JobResult(long successCount, long errorCount)
        {
            SuccessCount = successCount;
            ErrorCount = errorCount;
        }

        public long SuccessCount
        {
            get { return this.successCount; }
            set { this.successCount = value; }
        }
        public long ErrorCount
        {
            get { return this.errorCount; }
            set { this.errorCount = value; }
        }
    }
}
