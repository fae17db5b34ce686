/*
 * Prints image and PDF files by drawing one page for each image frame or PDF page through a
 * System.Drawing PrintDocument. DoAction checks the printer and applies any stored driver bytes.
 * It then wraps each added file in a raster or PDF page source, patches the color and duplex
 * fields of the driver's DEVMODE, and starts printing. For each page, pd_PrintPage draws the
 * current frame at its physical size and moves printedIndex across files and frames; when GDI+
 * runs out of memory, ImageRenderer redraws the page row by row. The shouldCancel flag is shared
 * by Cancel, DoAction and the page handler, and ReadXml and WriteXml store the settings as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.IO.Imaging;
using PrintAction.Properties;

namespace Mivolix.Action.Print
{
	/// <summary>
	/// PrintAction
	/// </summary>
	[XmlRoot("PrintAction")]
	public class PrintActionImpl : IXmlSerializable, IAction
	{
        /// <summary>
        /// Can't more copies than 1000
        /// </summary>
        private const int MaxCopies = 1000;

		#region const DEVMODE
		/// <summary>
		/// Values written to DEVMODE.dmColor by SetColorSetting when black-and-white or color
		/// output is forced.
		/// </summary>
		private const short DMCOLOR_MONOCHROME = 1; // No Color
		private const short DMCOLOR_COLOR      = 2; // Color
		
		/// <summary>
		/// Values written to DEVMODE.dmDuplex by SetDuplexSettings; the vertical value matches the
		/// Duplex.Vertical that SetupPrinterSettings sets through the managed API.
		/// </summary>
		private const short DMDUP_VERTICAL     = 2; // Short Edge
		private const short DMDUP_SIMPLEX      = 1; // No

		/// <summary>
		/// Bits ORed into DEVMODE.dmFields; a driver reads dmColor or dmDuplex only when the
		/// matching bit is set, so both setters add the bit together with the value.
		/// </summary>
		private const int DM_COLOR             = 2048; // Color (True) ->  Mono Color
		private const int DM_DUPLEX			   = 4096; // Duplex
		#endregion

		/// <summary>
		/// DEVMODE structure for win32 API
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DEVMODE
		{
			/// <summary>
			/// Device Name
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;
			/// <summary>
			/// dmSpecVersion
			/// </summary>
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 dmSpecVersion;
			/// <summary>
			/// dmDriverVersion
			/// </summary>
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 dmDriverVersion;
			/// <summary>
			/// dmSize
			/// </summary>
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 dmSize;
			/// <summary>
			/// dmDriverExtra
			/// </summary>
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 dmDriverExtra;
			/// <summary>
			/// dmFields
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmFields;

			/// <summary>
			/// dmPosition
			/// </summary>
			public POINTL dmPosition;
			/// <summary>
			/// dmDisplayOrientation
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmDisplayOrientation;
			/// <summary>
			/// dmDisplayFixedOutput
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmDisplayFixedOutput;

			/// <summary>
			/// Color Mode
			/// </summary>
			[MarshalAs(UnmanagedType.I2)]
			public Int16 dmColor;
			/// <summary>
			/// Duplex Mode
			/// </summary>
			[MarshalAs(UnmanagedType.I2)]
			public Int16 dmDuplex;
			/// <summary>
			/// dmYResolution
			/// </summary>
			[MarshalAs(UnmanagedType.I2)]
			public Int16 dmYResolution;
			/// <summary>
			/// dmTTOption
			/// </summary>
			[MarshalAs(UnmanagedType.I2)]
			public Int16 dmTTOption;
			/// <summary>
			/// dmCollate
			/// </summary>
			[MarshalAs(UnmanagedType.I2)]
			public Int16 dmCollate;
			/// <summary>
			/// dmFormName
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;
			/// <summary>
			/// dmLogPixels
			/// </summary>
			[MarshalAs(UnmanagedType.U2)]
			public UInt16 dmLogPixels;
			/// <summary>
			/// dmBitsPerPel
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmBitsPerPel;
			/// <summary>
			/// dmPelsWidth
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmPelsWidth;
			/// <summary>
			/// dmPelsHeight
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmPelsHeight;
			/// <summary>
			/// dmDisplayFlags
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmDisplayFlags;
			/// <summary>
			/// dmDisplayFrequency
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmDisplayFrequency;
			/// <summary>
			/// dmICMMethod
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmICMMethod;
			/// <summary>
			/// dmICMIntent
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmICMIntent;
			/// <summary>
			/// dmMediaType
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmMediaType;
			/// <summary>
			/// dmDitherType
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmDitherType;
			/// <summary>
			/// dmReserved1
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmReserved1;
			/// <summary>
			/// dmReserved2
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmReserved2;
			/// <summary>
			/// dmPanningWidth
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmPanningWidth;
			/// <summary>
			/// dmPanningHeight
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dmPanningHeight;
		}

		/// <summary>
		///	POINTL structure for win32 API
		/// </summary>
		public struct POINTL
		{
			/// <summary>
			/// Position x
			/// </summary>
			[MarshalAs(UnmanagedType.I4)]
			public int x;
			/// <summary>
			/// Position y
			/// </summary>
			[MarshalAs(UnmanagedType.I4)]
			public int y;
		}

        /// <summary>
        /// Inner interface to render image
        /// </summary>
        private interface IRenderImageInfo
        {
            /// <summary>
            /// Get whole image
            /// </summary>
            /// <returns>Whole image</returns>
            Bitmap GetImage();

            /// <summary>
            /// Move to next image
            /// </summary>
            /// <returns>True if next image exists</returns>
            bool NextImage();

            /// <summary>
            /// FileName
            /// </summary>
            string FileName { get; }

            /// <summary>
            /// Has multi image flag
            /// </summary>
            bool HasMultiPage{ get; }
        }

        /// <summary>
        /// Render image info, target is Raster Format that can load by System classes
        /// </summary>
        private class RenderImageInfo : IRenderImageInfo
        {
            /// <summary>
            /// Initialized flag
            /// </summary>
            private bool isImageInit;

            /// <summary>
            /// image frame count
            /// </summary>
            private int frameCount;

            /// <summary>
            /// Current image index
            /// </summary>
            private int currentIndex;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="fileName">File Name</param>
            public RenderImageInfo(string fileName)
            {
                // Nothing is opened here; the frame count and multi-page flag stay at zero and
                // false until the first GetImage call reads the file.
                FileName = fileName;
                HasMultiPage = false;
                currentIndex = 0;
                frameCount = 0;
            }

            /// <summary>
            /// Get whole image
            /// </summary>
            /// <returns>Whole image</returns>
            public Bitmap GetImage()
            {
                // The file is opened again on every call, so each page gets a fresh Bitmap that
                // the caller owns and disposes, while the frame position lives in currentIndex.
                var bmp = new Bitmap(FileName);
                if (!isImageInit)
                {
                    // The first frame dimension is used both to count frames and to select them,
                    // so a TIFF with 3 pages gives frameCount 3 and HasMultiPage true.
                    var frameDimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    HasMultiPage = bmp.GetFrameCount(frameDimension) > 1;
                    currentIndex = 0;
                    frameCount = bmp.GetFrameCount(frameDimension);

                    isImageInit = true;
                }

                // Only multi-frame files need a frame selected; a single-frame image is already on
                // its only frame.
                if (HasMultiPage)
                {
                    var frameDimension = new FrameDimension(bmp.FrameDimensionsList[0]);
                    // Selects the frame that NextImage last moved to, so successive pages show
                    // frames 0, 1, 2 and so on.
                    bmp.SelectActiveFrame(frameDimension, currentIndex);
                }

                return bmp;
            }

            /// <summary>
            /// Get next image
            /// </summary>
            /// <returns>True if next image</returns>
            public bool NextImage()
            {
                // Advancing past the last frame returns false, which tells pd_PrintPage to move on
                // to the next file; with 3 frames, the third call returns false when currentIndex
                // reaches 3.
                if (HasMultiPage)
                {
                    currentIndex++;
                    return currentIndex < frameCount;
                }
                // A single-image file always reports no further image, so it prints exactly one
                // page.
                return false;
            }

            /// <summary>
            /// File Name
            /// </summary>
            public string FileName { get; protected set; }

            /// <summary>
            /// Has multi image
            /// </summary>
            public bool HasMultiPage { get; protected set; }
        }

        /// <summary>
        /// Render image info, target is PDF
        /// </summary>
        private class PDFRenderImageInfo : IRenderImageInfo
        {
            /// <summary>
            /// PDF decoder
            /// </summary>
            private PDFDecoder decoder = new PDFDecoder();

            /// <summary>
            /// Is initialized flag
            /// </summary>
            private bool isImageInit;

            /// <summary>
            /// Last rendering page
            /// </summary>
            private IPdfPage pdfPage;

            /// <summary>
            /// Current page index
            /// </summary>
            private int currentIndex;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="fileName">File Name</param>
            public PDFRenderImageInfo(string fileName)
            {
                // The decoder does not read the PDF until the first GetImage call.
                FileName = fileName;
                HasMultiPage = false;
                currentIndex = 0;
            }

            /// <summary>
            /// Get whole image
            /// </summary>
            /// <returns>Whole image</returns>
            public Bitmap GetImage()
            {
                if (!isImageInit)
                {
                    // If reading fails, the error is passed on to the caller with its original
                    // cause.
                    decoder.ReadFile(FileName);

                    // The PDF is decoded only once per instance; later calls reuse the decoder and
                    // only move currentIndex.
                    HasMultiPage = decoder.PageCount > 1;
                    currentIndex = 0;

                    isImageInit = true;
                }

                // Keeps the last page object so it can be disposed when the next page is fetched,
                // holding at most one rendered page at a time.
                if (pdfPage != null)
                {
                    pdfPage.Dispose();
                }
                pdfPage = decoder.GetImage(currentIndex);

                // Returns the bitmap held by the page object, which stays in pdfPage until the
                // next GetImage call replaces it.
                return pdfPage.Bitmap;
            }

            /// <summary>
            /// Goto Next image
            /// </summary>
            /// <returns>True if next image</returns>
            public bool NextImage()
            {
                // Works like the raster version, but the limit is the decoder's PageCount; for a
                // 2-page PDF, the second call returns false.
                if (HasMultiPage)
                {
                    currentIndex++;
                    return currentIndex < decoder.PageCount;
                }
                return false;
            }

            /// <summary>
            /// File Name
            /// </summary>
            public string FileName { get; protected set; }

            /// <summary>
            /// Has multi image
            /// </summary>
            public bool HasMultiPage { get; protected set; }
        }

        /// <summary>
        /// Printed file index
        /// </summary>
        private int printedIndex;

        /// <summary>
        /// Render image files
        /// </summary>
        private List<IRenderImageInfo> renderFiles = new List<IRenderImageInfo>();

        /// <summary>
        /// File information to send
        /// </summary>
        private List<IFileInfo> sendFiles = new List<IFileInfo>();

        /// <summary>
        /// Print Document for Print API
        /// </summary>
        private PrintDocument printDocument = new PrintDocument();

        /// <summary>
        /// Render image class
        /// </summary>
        private static class ImageRenderer
        {
            /// <summary>
            /// Image size in pixels above which the custom render method is used
            /// </summary>
            private const int LargeImageSizeInPixels = 25000000;

            /// <summary>
            /// Is this image can render using custom render method
            /// </summary>
            /// <param name="bmp">bitmap data</param>
            /// <returns>True if can render</returns>
            private static bool CanRender(Bitmap bmp)
            {
                // These are the pixel layouts that the row renderers below can copy byte for byte;
                // any other format, including premultiplied 32bpp, goes through the 24bpp
                // conversion path on fallback.
                return (bmp.PixelFormat == PixelFormat.Format24bppRgb) ||
                       (bmp.PixelFormat == PixelFormat.Format32bppRgb) ||
                       (bmp.PixelFormat == PixelFormat.Format32bppArgb) ||
                       (bmp.PixelFormat == PixelFormat.Format8bppIndexed);
            }

            /// <summary>
            /// Draw Image
            /// </summary>
            /// <param name="g">Graphic</param>
            /// <param name="bmp">Bitmap</param>
            /// <param name="rcImage">draw rect</param>
            public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                // A null bitmap draws nothing.
                if (bmp == null)
                {
                    return;
                }

                // Images over 25,000,000 pixels skip the normal GDI+ draw; for example, 6000 x
                // 5000 = 30,000,000 goes straight to the row-by-row path when its format is
                // supported.
                if (bmp.Width * bmp.Height > LargeImageSizeInPixels && CanRender(bmp))
                {
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                    return;
                }

                // The normal full-image draw is tried first; only an out-of-memory failure leads
                // to the fallback below, while other exceptions pass to the caller.
                bool isRenderComplete = false;
                try
                {
                    g.DrawImage(bmp, rcImage);
                    isRenderComplete = true;
                }
                catch (OutOfMemoryException)
                {
                }

                // Any error in the fallback is swallowed, so the page keeps whatever rows were
                // drawn before the failure.
                try
                {
                    if (!isRenderComplete)
                    {
                        rcImage = FallbackRender(g, bmp, rcImage);
                    }
                }
// ReSharper disable EmptyGeneralCatchClause
                catch (Exception)
// ReSharper restore EmptyGeneralCatchClause
                {
                }
            }

            /// <summary>
            /// Render image when out of memory exception occured.
            /// </summary>
            /// <param name="g">Graphic</param>
            /// <param name="bmp">Bitmap</param>
            /// <param name="rcImage">draw rect</param>
            /// <returns>Image Rectangle</returns>
            private static Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                // Supported formats keep their own pixel layout; all others are read as 24bpp rows
                // instead.
                if (CanRender(bmp))
                {
                    rcImage = DrawWithCustomRender(g, bmp, rcImage);
                }
                else
                {
                    // The 24bpp path works for any source format because Render24bppBigImage locks
                    // each source row as Format24bppRgb, which makes GDI+ convert that row.
                    rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
                }
                return rcImage;
            }

            /// <summary>
            /// Draw image to Graphics with new Render method
            /// </summary>
            /// <param name="g">drawing graphics</param>
            /// <param name="bmp">image</param>
            /// <param name="rcImage">image rectangle</param>
            /// <returns>drawed rectangle</returns>
            private static Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                // Smoothing and text hints are saved so they can be restored after drawing; they
                // are turned off while drawing so the one-pixel rows are placed without blending
                // between them.
                var oldSmoothingMode = g.SmoothingMode;
                var oldTextRenderingHint = g.TextRenderingHint;

                g.SmoothingMode = SmoothingMode.None;
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

                // A single reusable row bitmap as wide as the target rectangle holds each scaled
                // row before it is drawn.
                using (var destLineBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb))
                {
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                }

                g.SmoothingMode = oldSmoothingMode;
                g.TextRenderingHint = oldTextRenderingHint;
                return rcImage;
            }

            /// <summary>
            /// Draw image to Graphics with new Render method
            /// </summary>
            /// <param name="g">drawing graphics</param>
            /// <param name="bmp">image</param>
            /// <param name="rcImage">image rectangle</param>
            /// <returns>drawed rectangle</returns>
            private static Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage)
            {
                // Same save, switch off and restore of Graphics state as the 24bpp variant, so the
                // caller's settings come back unchanged.
                var oldSmoothingMode = g.SmoothingMode;
                var oldTextRenderingHint = g.TextRenderingHint;

                g.SmoothingMode = SmoothingMode.None;
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

                // The row bitmap uses the source's pixel format, so scaled bytes can be copied
                // into it without conversion.
                using (var destLineBmp = new Bitmap(rcImage.Width, 1, bmp.PixelFormat))
                {
                    rcImage = RenderBigImage(g, bmp, rcImage, destLineBmp);
                }

                g.SmoothingMode = oldSmoothingMode;
                g.TextRenderingHint = oldTextRenderingHint;
                return rcImage;
            }

            /// <summary>
            /// Render big image for Any pixel format
            /// </summary>
            /// <param name="g">drawing graphics</param>
            /// <param name="bmp">image</param>
            /// <param name="rcImage">image rectangle</param>
            /// <param name="destLineBmp">render destination line image</param>
            /// <returns>drawed rectangle</returns>
            private static Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                // Chooses the per-pixel byte width of the copy: 3, 4 or 1 bytes. A format not
                // listed draws nothing and returns the rectangle unchanged.
                switch (bmp.PixelFormat)
                {
                    case PixelFormat.Format24bppRgb:
                        rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                        break;
                    case PixelFormat.Format32bppRgb:
                    case PixelFormat.Format32bppPArgb:
                    case PixelFormat.Format32bppArgb:
                        rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
                        break;
                    case PixelFormat.Format8bppIndexed:
                        rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
                        break;
                }
                return rcImage;
            }

            /// <summary>
            /// Render big image(8bpp)
            /// </summary>
            /// <param name="g">drawing graphics</param>
            /// <param name="bmp">image</param>
            /// <param name="rcImage">image rectangle</param>
            /// <param name="destLineBmp">render destination line image</param>
            /// <returns>drawed rectangle</returns>
            private static Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                // Scales by nearest neighbour: each target row and column picks one source row and
                // column, so memory use stays at one source row and one target row.
                var width = rcImage.Width;
                var height = rcImage.Height;

                // A locked row's stride is the row width rounded up to a multiple of 4 bytes, so
                // width plus 4 is always enough room for the Marshal.Copy of Stride bytes.
                var srcLine = new byte[bmp.Width + 4];
                var dstLine = new byte[width + 4];

                var palette = bmp.Palette;
                // The row bitmap gets the source palette, so index values copied straight across
                // keep their colors.
                destLineBmp.Palette = palette;

                for (int y = 0; y < height; y++)
                {
                    BitmapData srcData = null;
                    try
                    {
                        // Target row y reads source row y * sourceHeight / targetHeight; for a
                        // source 10000 rows high drawn into 2000 rows, y = 3 reads source row 15.
                        srcData = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1),
                            ImageLockMode.ReadOnly, bmp.PixelFormat);

                        // Copies the whole padded stride, so srcLine must hold at least Stride
                        // bytes.
                        Marshal.Copy(srcData.Scan0, srcLine, 0, srcData.Stride);

                        // Stretch image
                        for (int x = 0; x < width; x++)
                        {
                            // Maps target column x to source column x * (sourceWidth - 1) /
                            // targetWidth; with sourceWidth 8000 and target 1600, x = 1599 gives
                            // 7994, so the index never passes the last source pixel.
                            var orgPos = x * (bmp.Width - 1) / width;
                            dstLine[x] = srcLine[orgPos];
                        }

                        // Copy destination bitmap image
                        var dstData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1),
                            ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        // Copies the scaled row into the row bitmap and unlocks it before drawing,
                        // because a bitmap must not be drawn while it is locked.
                        if (dstData != null)
                        {
                            Marshal.Copy(dstLine, 0, dstData.Scan0, dstData.Stride);
                            destLineBmp.UnlockBits(dstData);
                        }

                        // Draw Single line
                        g.DrawImage(destLineBmp,
                            new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), // output
                            new Rectangle(0, 0, rcImage.Width, 1), // Input
                            GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                    }

                    // The source row is unlocked after the catch, so a row that failed midway
                    // still releases its lock before the next row is locked.
                    if (srcData != null)
                    {
                        bmp.UnlockBits(srcData);
                    }
                }
                // The rectangle is returned unchanged; the drawing itself is the result.
                return rcImage;
            }

            /// <summary>
            /// Render big image(32bpp)
            /// </summary>
            /// <param name="g">drawing graphics</param>
            /// <param name="bmp">image</param>
            /// <param name="rcImage">image rectangle</param>
            /// <param name="destLineBmp">render destination line image</param>
            /// <returns>drawed rectangle</returns>
            private static Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                // Same row-by-row nearest-neighbour scaling as the 8bpp version, with 4 bytes per
                // pixel and no palette.
                var width = rcImage.Width;
                var height = rcImage.Height;

                // Four bytes per pixel plus 4 bytes of slack so that copying a full stride never
                // overruns the buffer.
                var srcLine = new byte[bmp.Width * 4 + 4];
                var dstLine = new byte[width * 4 + 4];

                for (int y = 0; y < height; y++)
                {
                    BitmapData srcData = null;
                    try
                    {
                        // Locks the row in the source's own 32bpp format, so the bytes keep their
                        // existing channel order.
                        srcData = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1),
                            ImageLockMode.ReadOnly, bmp.PixelFormat);

                        Marshal.Copy(srcData.Scan0, srcLine, 0, srcData.Stride);

                        // Stretch image
                        for (int x = 0; x < width; x++)
                        {
                            // The column is divided before it is multiplied by 4, so the byte
                            // offset always falls on a pixel boundary; with sourceWidth 1000 and
                            // target 500, x = 10 gives column 19 and byte 76.
                            var orgPos = x * (bmp.Width - 1) / width * 4;

                            // All four channels, alpha included, are copied unchanged.
                            dstLine[x * 4] = srcLine[orgPos];
                            dstLine[x * 4 + 1] = srcLine[orgPos + 1];
                            dstLine[x * 4 + 2] = srcLine[orgPos + 2];
                            dstLine[x * 4 + 3] = srcLine[orgPos + 3];
                        }

                        // Copy destination bitmap image
                        var dstData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1),
                            ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if (dstData != null)
                        {
                            Marshal.Copy(dstLine, 0, dstData.Scan0, dstData.Stride);
                            destLineBmp.UnlockBits(dstData);
                        }

                        // Draw Single line
                        g.DrawImage(destLineBmp,
                            new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), // output
                            new Rectangle(0, 0, rcImage.Width, 1), // Input
                            GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                    }

                    // Always releases the source row lock, even when drawing the row threw.
                    if (srcData != null)
                    {
                        bmp.UnlockBits(srcData);
                    }
                }
                return rcImage;
            }

            /// <summary>
            /// Render 24bpp Big image
            /// </summary>
            /// <param name="g">Target Graphics</param>
            /// <param name="bmp">soruce bitmap</param>
            /// <param name="rcImage">draw rect</param>
            /// <param name="destLineBmp">destination line bitmap</param>
            private static Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
            {
                // Row-by-row scaling with 3 bytes per pixel. It is used for 24bpp sources and,
                // through DrawWithCustomRenderAs24bpp, for every format that CanRender rejects.
                var width = rcImage.Width;
                var height = rcImage.Height;

                // Three bytes per pixel plus 4 bytes of slack, which covers the up-to-3-byte
                // padding of a 24bpp stride.
                var srcLine = new byte[bmp.Width * 3 + 4];
                var dstLine = new byte[width * 3 + 4];

                for (int y = 0; y < height; y++)
                {
                    BitmapData srcData = null;
                    try
                    {
                        // Locking as Format24bppRgb, whatever the source format, makes GDI+ hand
                        // back converted 24bpp bytes for this row.
                        srcData = bmp.LockBits(new Rectangle(0, y * bmp.Height / height, bmp.Width, 1),
                            ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                        Marshal.Copy(srcData.Scan0, srcLine, 0, srcData.Stride);

                        // Stretch image
                        for (int x = 0; x < width; x++)
                        {
                            // Integer division comes first, so the offset is a whole pixel times
                            // 3; with sourceWidth 900 and target 300, x = 100 gives column 299 and
                            // byte 897.
                            var orgPos = x * (bmp.Width - 1) / width * 3;

                            dstLine[x * 3] = srcLine[orgPos];
                            dstLine[x * 3 + 1] = srcLine[orgPos + 1];
                            dstLine[x * 3 + 2] = srcLine[orgPos + 2];
                        }

                        // Copy destination bitmap image
                        var dstData = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1),
                            ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                        if (dstData != null)
                        {
                            Marshal.Copy(dstLine, 0, dstData.Scan0, dstData.Stride);
                            destLineBmp.UnlockBits(dstData);
                        }

                        // Draw Single line
                        g.DrawImage(destLineBmp,
                            new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), // output
                            new Rectangle(0, 0, rcImage.Width, 1), // Input
                            GraphicsUnit.Pixel);
                    }
                    catch (Exception)
                    {
                    }

                    // The lock is released after every row, because only one row of the source is
                    // meant to be locked at a time.
                    if (srcData != null)
                    {
                        bmp.UnlockBits(srcData);
                    }
                }
                return rcImage;
            }
        }

		/// <summary>
		/// constructor
		/// </summary>
		public PrintActionImpl()
		{
			// Defaults to one copy and a fresh Id for each instance; ReadXml replaces both when it
			// loads stored settings.
			Copies = 1;
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// Show confirmation screen flag
		/// </summary>
		public bool ShowConfirmationScreen { get; set; }

        /// <summary>
        /// Device Raw data using a driver defined.
        /// </summary>
        public byte[] DeviceRawData { get; set; }

		/// <summary>
		/// Print copies
		/// </summary>
        public int Copies { get; set; }

		/// <summary>
		/// B/W print
		/// </summary>
        public bool UseBW { get; set; }

		/// <summary>
		/// Duplex print
		/// </summary>
        public bool UseDuplex { get; set; }

        /// <summary>
        /// PaperName
        /// </summary>
        public string PaperName { get; set; }

		/// <summary>
		/// Printer name
		/// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// Get drawing image offset
        /// </summary>
        /// <param name="g">Graphic</param>
        /// <param name="bmp">bitmap to print</param>
        /// <returns>offset of bitmap to print</returns>
        private static PointF GetPageOffset(Graphics g, Bitmap bmp)
        {
            // Returns zero offsets unless the image overflows the printable area by less than 2 cm
            // on an axis; only then is it centered on that axis.
            PointF rtnOffset = new PointF(0, 0);

            // Save graphic page unit to back up page unit
            var pageUnit = g.PageUnit;

            // Select for pixel based size
            g.PageUnit = GraphicsUnit.Pixel;

			// With the page unit in pixels, the visible clip is the printable area in printer
			// pixels.
			var clipWidth = g.VisibleClipBounds.Width;
			var clipHeight = g.VisibleClipBounds.Height;

            // Converts image pixels to printer pixels through the image's own DPI; a
            // 2480-pixel-wide image at 300 DPI on a 600 DPI printer becomes 4960 printer pixels.
            float imageWidth = g.DpiX*bmp.Width/bmp.HorizontalResolution;
            float imageHeight = g.DpiY*bmp.Height/bmp.VerticalResolution;

            // Need to shift horizontal axis to center?
            if (imageWidth > clipWidth)
            {
                // The overflow is converted to centimetres; if the 4960-pixel image meets a
                // 4800-pixel clip, that is 160 / 600 * 2.54 ≈ 0.68 cm.
                float borderSizeInCm = (imageWidth - clipWidth)/g.DpiX*2.54f;
                if (borderSizeInCm < 2)
                {
                    // Below 2 cm, half the overflow becomes the offset (80 pixels in the example),
                    // so both edges are trimmed equally; at 2 cm or more, the offset stays 0 and
                    // the image keeps its top-left corner.
                    rtnOffset.X = (imageWidth - clipWidth)/2;
                }
            }

            // Need to shift vertical axis to center?
            if (imageHeight > clipHeight)
            {
                // The same 2 cm rule is applied to the height.
                float borderSizeInCm = (imageHeight - clipHeight)/g.DpiY*2.54f;
                if (borderSizeInCm < 2)
                {
                    rtnOffset.Y = (imageHeight - clipHeight)/2;
                }
            }

            // Restore page unit
            g.PageUnit = pageUnit;

            // The caller negates this offset so that the image moves up and left.
            return rtnOffset;
        }

        /// <summary>
        /// Print Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">page event parametors</param>
        private void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The file name is kept only to build the error message if drawing fails.
            string fileName = string.Empty;
            try
            {
				// A missing file or an index outside the list draws nothing, but the finally block
				// still moves to the next file, so that page prints blank.
				if (printedIndex >= 0 && printedIndex < renderFiles.Count && File.Exists(renderFiles[printedIndex].FileName))
                {
					fileName = Path.GetFileName(renderFiles[printedIndex].FileName);
					// GetImage returns the current frame or PDF page; the using block disposes the
					// bitmap after this page is drawn.
					using (Bitmap bmp = renderFiles[printedIndex].GetImage())
                    {
                        bool isRenderComplete = false;
                        var pageOffset = GetPageOffset(e.Graphics, bmp);
                        try
                        {
                            // The first attempt draws the bitmap at its physical size with a
                            // single GDI+ call.
                            RenderImage(e.Graphics, bmp, new PointF(-pageOffset.X, -pageOffset.Y));
                            isRenderComplete = true;
                        }
                        catch (OutOfMemoryException)
                        {
                        }

                        // After an out-of-memory failure, the same position and size in printer
                        // pixels are computed and handed to ImageRenderer, which can draw the
                        // image one row at a time.
                        if (!isRenderComplete)
                        {
                            var pageUnit = e.Graphics.PageUnit;
                            try
                            {
                                // Select for pixel based size
                                e.Graphics.PageUnit = GraphicsUnit.Pixel;

                                // Rounding the size up with Math.Ceiling makes sure the last
                                // partial pixel row and column are still covered.
                                float imageWidth = e.Graphics.DpiX*bmp.Width/bmp.HorizontalResolution;
                                float imageHeight = e.Graphics.DpiY*bmp.Height/bmp.VerticalResolution;

                                ImageRenderer.DrawImage(e.Graphics, bmp,
                                    new Rectangle(
                                        (int) (-pageOffset.X),
                                        (int) (-pageOffset.Y),
                                        (int) Math.Ceiling(imageWidth),
                                        (int) Math.Ceiling(imageHeight)));
                            }
                            finally
                            {
                                // Restore page unit
                                e.Graphics.PageUnit = pageUnit;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Marks the job as canceled so the finally block stops paging, then rethrows as an
                // ActionException that includes the file name; DoAction does not catch this type,
                // so it reaches DoAction's caller.
                shouldCancel = true;
				throw new ActionException(Resources.Message_Error_CannotPrintFile + Environment.NewLine +
				                          fileName, ex);
            }
            finally
            {
                // A file stays on the same index while it still has frames or pages, and
                // printedIndex moves forward only when NextImage reports that the file is
                // finished; this runs even after an error.
                if (printedIndex < renderFiles.Count && !renderFiles[printedIndex].NextImage())
                {
                    printedIndex++;
                }

                // More pages are requested while files remain, unless Cancel or an error has set
                // shouldCancel, which also cancels the job.
                e.HasMorePages = printedIndex < renderFiles.Count;
                if (shouldCancel)
                {
                    e.HasMorePages = false;
                }

                e.Cancel = shouldCancel;
            }
        }

        /// <summary>
        /// Render Image
        /// </summary>
        /// <param name="g">Graphic</param>
        /// <param name="bmp">image</param>
        /// <param name="offset">page offset</param>
        private void RenderImage(Graphics g, Bitmap bmp, PointF offset)
        {
            // The page unit is switched to pixels only for the draw and is restored in the finally
            // block, so later drawing on this Graphics uses the printer's original unit.
            var pageUnit = g.PageUnit;
            try
            {
                // Select for pixel based size
                g.PageUnit = GraphicsUnit.Pixel;

                // Draw bitmap
                g.DrawImage(bmp, offset);

            }
            finally
            {
                g.PageUnit = pageUnit;
            }

            // Progress is the share of whole files already finished; with 3 files and printedIndex
            // 1, it reports 33 percent, and it is raised only after a successful first-try draw.
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(printedIndex*100/renderFiles.Count, string.Empty));
            }

        }
		/// <summary>
		/// validate printer
		/// </summary>
		private void ValidatePrinter()
		{
			// The printer name must match an installed printer exactly, as an ordinal
			// case-sensitive string comparison; a null or unknown name throws an ActionException.
			bool isExist = false;

			PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;
			foreach (string p in printers)
			{
				if (p == PrinterName)
				{
					isExist = true;
					break;
				}
			}

			if (!isExist)
			{
				throw new ActionException(Resources.Message_Error_CannotFindPrinter);
			}
		}

		/// <summary>
		/// Add FileInfo to Action
		/// </summary>
		/// <param name="fileInfo">file info</param>
		public void AddFile(IFileInfo fileInfo)
		{
			// Files are only collected here; they are turned into page sources when DoAction runs.
			sendFiles.Add(fileInfo);
		}

		/// <summary>
		/// Do Action
		/// </summary>
		public void DoAction()
		{
		    try
		    {
		        // The cancel flag is cleared first, so a Cancel from an earlier run does not stop
		        // this job.
		        shouldCancel = false;

		        ValidatePrinter();

		        printDocument.PrintPage -= pd_PrintPage;
		        printDocument.PrintPage += pd_PrintPage;

		        // The printer is chosen before any DEVMODE data is applied, so the stored driver
		        // bytes and later patches go to that printer.
		        printDocument.PrinterSettings.PrinterName = PrinterName;
		        printDocument.DocumentName = Name;

                // The page sources are rebuilt from sendFiles on every run, so each run starts
                // every file at its first page.
                renderFiles.Clear();

                // Stored driver bytes are applied first; SetupPrinterParam runs later, so the
                // copies, color, duplex and paper options set on this action take priority over
                // the same fields in the stored data.
                if (DeviceRawData != null && DeviceRawData.Length > 0)
                {
                    // The stored bytes are copied into a global memory block because SetHdevmode
                    // takes a handle rather than a managed array.
                    IntPtr pDeviceMode = Marshal.AllocHGlobal(DeviceRawData.Length);
                    
                    if (pDeviceMode != IntPtr.Zero)
                    {
                        try
                        {
                            IntPtr pMem = UnsafeNativeMethods.GlobalLock(pDeviceMode);

                            Marshal.Copy(DeviceRawData, 0, pMem, DeviceRawData.Length);

                            UnsafeNativeMethods.GlobalUnlock(pDeviceMode);

                            printDocument.PrinterSettings.SetHdevmode(pDeviceMode);
                        }
                        catch (TypeLoadException)
                        {
                            // No kernel32 Global* functions (Mono): the stored driver bytes are
                            // left out, and the settings of this action still apply below.
                        }
                        catch (NotImplementedException)
                        {
                            // No SetHdevmode (Mono): as above.
                        }

                        // The block is released once SetHdevmode has read it.
                        Marshal.FreeHGlobal(pDeviceMode);
                    }
                }

		        foreach (IFileInfo fileInfo in sendFiles)
		        {
		            // Each file name is turned into a PDF or raster page source by its extension.
		            renderFiles.Add(CreateRenderer(fileInfo.FileName));
		        }

		        SetupPrinterParam();

		        // Printing starts again at the first file; Print then calls pd_PrintPage once per
		        // page until HasMorePages is false.
		        printedIndex = 0;
		        printDocument.Print();
		    }
		    catch (ArgumentException ex)
		    {
		        // Argument and invalid-printer errors from setup or printing are wrapped in a
		        // single "cannot print" ActionException; other exceptions pass through unchanged.
		        throw new ActionException(Resources.Message_Error_CannotPrint, ex);
		    }
            catch (InvalidPrinterException ex)
            {
                throw new ActionException(Resources.Message_Error_CannotPrint, ex);
            }
		}

		/// <summary>
        /// Set up printer environment
		/// </summary>
		private void SetupPrinterParam()
		{
            try
            {
                // The managed settings are set first, so that the DEVMODE read next already
                // contains them before its color and duplex fields are patched.
                SetupPrinterSettings();

                try
                {
                    // GetHdevmode returns a new global block holding the current settings; the
                    // caller has to free it after use.
                    IntPtr pDevmode = printDocument.PrinterSettings.GetHdevmode();
                    IntPtr pDevmodeData = UnsafeNativeMethods.GlobalLock(pDevmode);

                    if (pDevmodeData != IntPtr.Zero)
                    {
                        // The settings are copied into the managed DEVMODE struct, patched, and
                        // written back to the same locked memory before it is unlocked and handed
                        // back with SetHdevmode.
                        DEVMODE dm = (DEVMODE)Marshal.PtrToStructure(pDevmodeData, typeof(DEVMODE));

                        dm = SetColorSetting(dm);
                        dm = SetDuplexSettings(dm);

                        Marshal.StructureToPtr(dm, pDevmodeData, false);

                        UnsafeNativeMethods.GlobalUnlock(pDevmode);

                        printDocument.PrinterSettings.SetHdevmode(pDevmode);
                    }
                    // The handle is freed whether or not locking succeeded; any error in this
                    // block is ignored, and the copies setting below still applies.
                    if (pDevmode != IntPtr.Zero)
                    {
                        UnsafeNativeMethods.GlobalFree(pDevmode);
                    }
                }
                catch
                {
                }

                // Copies setting
                printDocument.PrinterSettings.Copies = (short)Math.Max(1, Math.Min(MaxCopies, Copies));
            }
            catch
            {
            }
		}

        /// <summary>
        /// Set paper type
        /// </summary>
        private void SetPaperType()
        {
            try
            {
                // Looks for a paper size whose name matches PaperName exactly; if none matches, or
                // PaperName is null, the printer's default paper is kept.
                foreach (PaperSize ps in printDocument.PrinterSettings.PaperSizes)
                {
                    if (ps.PaperName == PaperName)
                    {
                        printDocument.DefaultPageSettings.PaperSize = ps;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set Printer settings
        /// </summary>
        private void SetupPrinterSettings()
        {
            // duplex setting
            if (UseDuplex)
            {
                // Duplex uses the same vertical value that SetDuplexSettings writes.
                printDocument.PrinterSettings.Duplex = Duplex.Vertical;
            }
            else if (printDocument.PrinterSettings.CanDuplex)
            {
                // As SetDuplexSettings does in the DEVMODE, simplex is set on a printer that can
                // duplex, for where no DEVMODE can be patched (Mono).
                printDocument.PrinterSettings.Duplex = Duplex.Simplex;
            }
            // Color is always set explicitly, to true unless black-and-white output is requested,
            // on the page settings that the document prints with.
            if (!UseBW)
            {
                printDocument.DefaultPageSettings.Color = true;
            }
            else
            {
                printDocument.DefaultPageSettings.Color = false;
            }

            // Paper is chosen last, after the printer and its duplex and color settings are in
            // place.
            SetPaperType();
        }

        /// <summary>
        /// Setup Color Setting
        /// </summary>
        /// <param name="devMode">Device Mode</param>
        /// <returns>Device Mode</returns>
        private DEVMODE SetColorSetting(DEVMODE devMode)
        {
            // B/W Setting
            if (UseBW)
            {
                // Black-and-white output forces monochrome even on a color printer.
                devMode.dmColor = DMCOLOR_MONOCHROME;
                devMode.dmFields = devMode.dmFields | DM_COLOR;
            }
            else
            {
                // Color is forced only on printers that report color support; otherwise dmColor is
                // left as the driver set it.
                if (printDocument.PrinterSettings.SupportsColor)
                {
                    devMode.dmColor = DMCOLOR_COLOR;
                    devMode.dmFields = devMode.dmFields | DM_COLOR;
                }
            }
            return devMode;
        }

        /// <summary>
        /// Setup Duplex Setting
        /// </summary>
        /// <param name="devMode">Device Mode</param>
        /// <returns>Device Mode</returns>
        private DEVMODE SetDuplexSettings(DEVMODE devMode)
        {
            if (UseDuplex)
            {
                // Duplex uses the short-edge value defined above.
                devMode.dmDuplex = DMDUP_VERTICAL;
                devMode.dmFields = devMode.dmFields | DM_DUPLEX;
            }
            else
            {
                // Simplex is written only when the printer can duplex; on a printer without
                // duplex, the field is left as it is.
                if (printDocument.PrinterSettings.CanDuplex)
                {
                    devMode.dmDuplex = DMDUP_SIMPLEX;
                    devMode.dmFields = devMode.dmFields | DM_DUPLEX;
                }
            }
            return devMode;
        }

        /// <summary>
        /// Create renderer for a file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Renderer for the file</returns>
        private IRenderImageInfo CreateRenderer(String fileName)
        {
            // Only the .pdf extension, in any letter case, gets the PDF decoder, so "SCAN.PDF" is
            // decoded as a PDF; every other file is loaded as a raster image.
            if (Path.GetExtension(fileName).ToLower() == ".pdf")
            {
                var pdfRenderInfo = new PDFRenderImageInfo(fileName);
                return pdfRenderInfo;
            }
            return new RenderImageInfo(fileName);
        }

        /// <summary>
        /// ActionID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Action name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Save file
        /// </summary>
        /// <param name="fileName">file name with path</param>
        public void Save(string fileName)
        {
            // The serializer calls this class's WriteXml, because it implements IXmlSerializable,
            // and wraps the output in the PrintAction root element.
            XmlSerializer xs = new XmlSerializer(typeof(PrintActionImpl));
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                xs.Serialize(sw, this);
            }
        }

		/// <summary>
		/// Set Parameter
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="value">value</param>
		public void SetParameter(string name, object value)
		{
            // Null values and empty names are ignored without raising an error.
            if (value == null || string.IsNullOrEmpty(name))
            {
                return;
            }
            // Only a boxed int under the exact name "Copies" is accepted; a long or a string value
            // is ignored. Accepted values are clamped into 1..1000.
            if ((name == "Copies") && (value.GetType() == typeof(int)))
            {
                Copies = Math.Max(1, Math.Min(MaxCopies, (int)value));
            }
		}

		/// <summary>
        /// Action Type GUID, '{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}'
		/// </summary>
		public Guid TypeId
		{
			get
			{
                // A fixed value, the same on every call, that identifies this type of action.
                return new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");
			}
		}

		/// <summary>
        /// ProgressChanged event handler
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

	    /// <summary>
	    /// Should cancel flag
	    /// </summary>
	    private bool shouldCancel;

		/// <summary>
		/// Cancel
		/// </summary>
		public bool Cancel()
		{
			// Only sets the flag; the next call to pd_PrintPage reads it and stops the job. It
			// always returns true.
			shouldCancel = true;
            return shouldCancel;
		}

		#region IXmlSerializable メンバ

		/// <summary>
		/// Returns null, so no XML schema is provided for this type.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Each handler is keyed by element name and reads the contents of that element; the
			// table and the root name are passed to SerializationUtility.ParseTree.
			Dictionary<string, XmlElementFoundEventHandler> tagParser = new Dictionary<string, XmlElementFoundEventHandler>();
			tagParser.Add("Version", delegate()
			{
				reader.ReadStartElement();
				// The version text is parsed only as a check and not stored; text that isn't a
				// valid version throws here.
				new Version(reader.ReadString());
				SerializationUtility.SkipElement(reader);
			});
			tagParser.Add("Name", delegate()
			{
				Name = reader.ReadElementContentAsString();
			});
			tagParser.Add("PrinterName", delegate()
			{
				PrinterName = reader.ReadElementContentAsString();
			});
			tagParser.Add("UseBW", delegate()
			{
				UseBW = reader.ReadElementContentAsBoolean();
			});
			tagParser.Add("UseDuplex", delegate()
			{
				UseDuplex = reader.ReadElementContentAsBoolean();
			});
            tagParser.Add("PaperName", delegate()
            {
                try
                {
                    // A failure while reading the paper name is ignored, and PaperName keeps its
                    // previous value.
                    PaperName = reader.ReadElementContentAsString();
                }
                catch
                {
                }
            });
            tagParser.Add("Id", delegate()
            {
                // The stored Id replaces the one made in the constructor, so a reloaded action
                // keeps its identity; text that isn't a GUID throws.
                Id = new Guid(reader.ReadElementContentAsString());
            });
            tagParser.Add("Copies", delegate()
            {
                // The number is read without clamping; SetupPrinterParam limits it to 1..1000 only
                // when printing.
                Copies = reader.ReadElementContentAsInt();
            });
            tagParser.Add("DeviceRawData", delegate()
            {
                // The byte count comes from the bytecount attribute and is parsed with the
                // invariant culture; a missing attribute makes int.Parse throw.
                int bytecount = int.Parse(reader.GetAttribute("bytecount"), System.Globalization.CultureInfo.InvariantCulture);
                DeviceRawData = SerializationUtility.ReadElementContentsAsBaseEncodedBinary(reader, bytecount);
            });
			tagParser.Add("ShowConfirmationScreen", delegate()
			{
				ShowConfirmationScreen =  reader.ReadElementContentAsBoolean();
			});
			SerializationUtility.ParseTree(reader, tagParser, "PrintAction");
		}

		public void WriteXml(XmlWriter writer)
		{
			// A null writer writes nothing.
			if (writer == null)
			{
				return;
			}
			// A null printer name is stored as empty text, and the property itself is changed to
			// that value.
			if (string.IsNullOrEmpty(PrinterName))
			{
				PrinterName = string.Empty;
			}
			// The version written here is the text that ReadXml parses as a check.
			writer.WriteElementString("Version", "1.01");

			writer.WriteElementString("Name", Name);
			// Copies and Id are written in invariant and "D" formats, so ReadXml can parse them
			// the same way on any culture.
			writer.WriteElementString("Copies", Copies.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString("Id", Id.ToString("D"));
			writer.WriteElementString("PrinterName", PrinterName);
			// Null driver data becomes an empty array, so the DeviceRawData element is always
			// written; the property itself is set to that array.
			if( DeviceRawData == null ) 
			{
				DeviceRawData = new byte[]{};
			}
            SerializationUtility.WriteElementContentsAsBaseEncodedBinary(writer, "DeviceRawData", DeviceRawData);
			SerializationUtility.WriteBooleanElement(writer, "ShowConfirmationScreen", ShowConfirmationScreen);
            SerializationUtility.WriteBooleanElement(writer, "UseBW", UseBW);
            SerializationUtility.WriteBooleanElement(writer, "UseDuplex", UseDuplex);
            // The paper name is written last; ReadXml matches elements by name, so the order
            // doesn't matter when reading.
            writer.WriteElementString("PaperName", PaperName);
		}
		#endregion
	}
}
