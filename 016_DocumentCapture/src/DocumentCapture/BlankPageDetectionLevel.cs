/*
 * Blank page detection sensitivity; Off is 0 and Low to High rise from 1 to 3, so any value above
 * Off means detection is on.
 */
namespace DocumentCapture
{
    public enum BlankPageDetectionLevel
    {
        /// <summary>
        /// ブランクページ検知機能 OFF
        /// </summary>
        Off = 0,
        /// <summary>
        /// 低
        /// </summary>
        Low = 1,
        /// <summary>
        /// 中
        /// </summary>
        Middle = 2,
        /// <summary>
        /// 高
        /// </summary>
        High = 3
    }
    
}
