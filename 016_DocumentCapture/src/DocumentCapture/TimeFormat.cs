/*
 * Time-of-day layouts; None (0) omits the time, and the rest differ only in the separator between
 * hours, minutes and seconds.
 */
namespace DocumentCapture
{
    public enum TimeFormat
    {
        /// <summary>
        /// なし　
        /// </summary>
        None = 0,
        /// <summary>
        /// hhmmss
        /// </summary>
        HHMMSS = 1,
        /// <summary>
        /// hh.mm.ss
        /// </summary>
        HHdotMMdotSS = 2,
        /// <summary>
        /// hh_mm_ss
        /// </summary>
        HH_MM_SS = 3
    }
}
