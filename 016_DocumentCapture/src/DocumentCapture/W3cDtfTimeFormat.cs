/*
 * Precision levels for W3C date-time stamps, from year only to fractional seconds; each step adds
 * one field to the previous layout, so a larger number always means finer precision.
 */
namespace DocumentCapture
{
    public enum W3cDtfTimeFormat
    {
        /// <summary>
        /// YYYY
        /// </summary>
        YearOnly = 0,
        /// <summary>
        /// YYYY-MM
        /// </summary>
        YYYYMM = 1,
        /// <summary>
        /// YYYY-MM-DD
        /// </summary>
        YYYYMMDD = 2,
        /// <summary>
        /// YYYY-MM-DDThh:mmTZD
        /// </summary>
        YYYYMMDDhhmm = 3,
        /// <summary>
        /// YYYY-MM-DDThh:mm:ssTZD
        /// </summary>
        YYYYMMDDhhmmss = 4,
        /// <summary>
        /// YYYY-MM-DDThh:mm:ss.sTZD
        /// </summary>
        YYYYMMDDhhmmss_s = 5,
    }
}
