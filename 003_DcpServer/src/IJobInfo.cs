using System;

namespace DcpServer
{
    /// <summary>
    /// Infomation for job.
    /// </summary>
    public interface  IJobInfo
    {
        #region Propeties

        /// <summary>
        /// Panel job index.
        /// </summary>
        int PanelJobIndex { get; set; }

        /// <summary>
        /// Name of job.
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Description of job.
        /// </summary>
        String Description { get; set; }

        #endregion
    }
}
