using System;

namespace DcpServer
{
    /// <summary>
    /// Information about a scanner.
    /// </summary>
    public interface IScannerInfo
    {
        #region Settings
        
        /// <summary>
        /// Name of scanner device.
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Id of scanner device.
        /// </summary>
        Guid Id { get; }
        
        /// <summary>
        /// Location description of scanner device.
        /// </summary>
        String LocationDescription { get; set; }

        /// <summary>
        /// Address of scanner device.
        /// </summary>
        String Address { get; set; }

        /// <summary>
        /// Connection type of scanner device.
        /// </summary>
        String ConnectionType { get; set; }

        /// <summary>
        /// Keyword of scan function.
        /// </summary>
        String ProtectKeyword { get; set; }
        
        #endregion
    }
}
