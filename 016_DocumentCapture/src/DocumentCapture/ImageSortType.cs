/*
 * Sort keys for images: by string, by image type (BW, gray, color) or by image size.
 */
namespace DocumentCapture
{
    using System;
    
    public enum ImageSortType
    {
        /// <summary>
        /// 文字列順
        /// </summary>
        String = 0,
        /// <summary>
        /// イメージ属性順（白黒、グレー、カラー）
        /// </summary>
        ImageType = 1,
        /// <summary>
        /// イメージサイズ順
        /// </summary>
        ImageSize = 2
    }
}
