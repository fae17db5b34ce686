/*
 * Resolution presets stored in the QualityIndex key; GetResolutionValue turns Low, Middle and High
 * into fixed values and Custom into the Resolution property.
 */
namespace DocumentCapture
{
    public enum ResolutionIndex
    {
        /// <summary>
        /// 200 dpi
        /// </summary>
        Low = 0,
        /// <summary>
        /// 300 dpi
        /// </summary>
        Middle = 1,
        /// <summary>
        /// 600 dpi
        /// </summary>
        High = 2,
        /// <summary>
        /// カスタム
        /// </summary>
        Custom = 3,
    }
}
