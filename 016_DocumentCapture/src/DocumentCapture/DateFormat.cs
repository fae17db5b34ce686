/*
 * Date layouts; values 0 to 2 give year, month and day without separators in three orders, and 3
 * to 5 give the same three orders joined by underscores.
 */
namespace DocumentCapture
{
    public enum DateFormat
    {
        /// <summary>
        /// YYYYMMDD
        /// </summary>
        YYYYMMDD = 0,
        /// <summary>
        /// MMDDYYYY
        /// </summary>
        MMDDYYYY = 1,
        /// <summary>
        /// DDMMYYYY
        /// </summary>
        DDMMYYYY = 2,
        /// <summary>
        /// YYYY_MM_DD
        /// </summary>
        YYYY_MM_DD = 3,
        /// <summary>
        /// MM_DD_YYYY
        /// </summary>
        MM_DD_YYYY = 4,
        /// <summary>
        /// DD_MM_YYYY
        /// </summary>
        DD_MM_YYYY = 5
    }
}
