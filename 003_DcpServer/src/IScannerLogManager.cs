using System;
using System.IO;

namespace DcpServer
{
    /// <summary>
    /// Log management interface definition.
    /// </summary>
    public interface IScannerLogManager
    {
        /// <summary>
        /// Begin write log.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        void BeginLog(Guid scannerId);

        /// <summary>
        /// End write log.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        void EndLog(Guid scannerId);

        /// <summary>
        /// Retrive stream of the log.
        /// </summary>
        /// <param name="scannerId">Scanner id.</param>
        Stream GetLogStream(Guid scannerId);
    }
}
