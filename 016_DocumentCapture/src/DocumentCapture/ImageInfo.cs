/*
 * Holds the pixel size, horizontal and vertical resolution, and pixel format of an image. Only the
 * constructors can set the resolution, while derived classes can also change Size and PixelFormat
 * through their protected setters.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// 画像の情報を格納します。
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// Fixed at construction, since no setter exists, even for subclasses.
        /// </summary>
        private float dpiX;
        private float dpiY;

        /// <summary>
        /// 水平方向のDPIを取得します。
        /// </summary>
        public float DpiX
        {
            get { return dpiX; }
        }

        /// <summary>
        /// 垂直方向のDPIを取得します。
        /// </summary>
        public float DpiY
        {
            get { return dpiY; }
        }

        /// <summary>
        /// 画像のサイズを取得します。
        /// </summary>
        public Size Size { get; protected set; }

        /// <summary>
        /// ピクセルフォーマットを取得します。
        /// </summary>
        public PixelFormat PixelFormat{ get; protected set; }

        /// <summary>
        /// ImageInfoｗｐ初期化して返します。
        /// </summary>
        /// <param name="imageSize">画像のサイズ</param>
        /// <param name="dpiX">水平方向のDPI</param>
        /// <param name="dpiY">垂直方向のDPI</param>
        public ImageInfo(Size imageSize, float dpiX, float dpiY)
        {
           
            Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            // Without an explicit format, the image is taken to be 24-bit RGB.
            PixelFormat = PixelFormat.Format24bppRgb;
        }

        public ImageInfo(Size imageSize, float dpiX, float dpiY, PixelFormat pixelFormat)
        {
            Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.PixelFormat = pixelFormat;
        }
    }
}
