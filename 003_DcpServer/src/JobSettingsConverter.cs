/*
 * Copies a submitted JobInfo into a ProjectInfo used for capture. ApplyJobInfo sets the name,
 * description and destination action, then passes the scan profile to ApplyScanSettings and its
 * save settings to ApplySaveSettings. ApplySaveSettings writes per-format key/value strings for
 * JPEG, PDF and TIFF into FileFormatSettings, and first clamps or replaces out-of-range source
 * values, writing the corrected values back into the source object. It then gives the save
 * settings a fresh naming scheme and job separation setting, which ApplyJobSeparationSettings and
 * ApplyFileNameSettings fill in that order, so folder naming items are added before file naming
 * items. Target areas arrive in millimetres and ConvertArea turns them into inches.
 */
using System;
using System.Linq;
using DocumentCapture;
using DocumentCapture.Core;

namespace DcpServer
{
    /// <summary>
    /// This class convert JobInfo 
    /// </summary>
    public class JobSettingsConverter
    {
        /// <summary>
        /// Max Description length
        /// </summary>
        private const int MaxStringLength = 1024;

        /// <summary>
        /// Apply JobInfo data to ProjInfo object
        /// </summary>
        /// <param name="projectInfo"></param>
        /// <param name="jobInfo"></param>
        public static void ApplyJobInfo(ProjectInfo projectInfo, JobInfo jobInfo)
        {
            // Neither argument is checked for null, and projectInfo.ScanProfile must be non-null
            // because its SaveSettings is read below; the two Apply helpers return early only when
            // their own arguments are null.
            projectInfo.Name = jobInfo.Name;
            projectInfo.Description = jobInfo.Description;
            if (!string.IsNullOrEmpty(projectInfo.Description ))
            {
                // Each platform line break becomes the two characters backslash and n, so the
                // description stays on one line: "a" + NewLine + "b" turns into a\nb, four
                // characters. Replacing before truncating means the cap counts the escaped text,
                // and a lone line feed, which is not Environment.NewLine on Windows, is left
                // untouched.
                projectInfo.Description = projectInfo.Description.Replace(System.Environment.NewLine, "\\n");
                if (projectInfo.Description.Length > MaxStringLength)
                {
                    // Keeps the first 1024 characters, so a 1500-character description is cut to
                    // 1024 and shorter ones are unchanged.
                    projectInfo.Description = projectInfo.Description.Substring(0, MaxStringLength);
                }
            }

            // The destination type and id are passed together into a new ActionProject, which
            // replaces any action the project already had.
            projectInfo.Action = new ActionProject(jobInfo.DestinationTypeId, jobInfo.DestinationId);
            ApplyScanSettings(projectInfo.ScanProfile, jobInfo.ScanSettings);
            ApplySaveSettings(projectInfo.ScanProfile.SaveSettings, jobInfo.SaveSettings);
        }
               
        /// <summary>
        /// Override JobInfo.ScanSettings to projectInfo.ScanSettings
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static void ApplyScanSettings (DocumentCapture.Core.ScanSetting dest, DcpServer.ScanSetting src)
        {
            // If either side is null, dest is left exactly as it was.
            if (src == null || dest == null)
            {
                return;
            }
            dest.BlankPageSkip = src.BlankPageSkip;
            dest.CorrectDocumentSkew = src.CorrectDocumentSkew;
            dest.CustomDSData = src.CustomDsData;
            dest.DocumentSource = src.DocumentSource;
            dest.ImageType = src.ImageType;
            // The source property is named Orientaton and maps onto InputOrientation.
            dest.InputOrientation = src.Orientaton;
            dest.PaperSize = src.PaperSize; 
            // Resolution is clamped to the range 50..1200: 2400 becomes 1200, 0 becomes 50 and 300
            // stays 300. ResolutionIndex on the next line is copied as is.
            dest.Resolution = Math.Min(1200, Math.Max(50, src.Resolution));     
            dest.ResolutionIndex = src.ResolutionIndex;
            dest.TextEnhancement = src.TextEnhancement;
            dest.DoubleFeedDetection = src.DoubleFeedDetection;
        }

        /// <summary>
        /// Override JobInfo.SaveInfo to projectInfo.SaveInfo
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static void ApplySaveSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.SaveSetting src)
        {
            if (src == null || dest == null)
            {
                return;
            }
            
            // Format selects which per-format block applies, but all three blocks below are
            // written whatever the format is.
            dest.Format = src.FileFormat;        

          
            // Each Set* helper may change src in place before writing, so the caller still sees
            // the clamped or defaulted values after this returns.
            SetJpegSettings(dest, src);
            SetPdfSettings(dest, src);
            SetTiffSettings(dest, src);
            // A new scheme drops any naming items the profile had, and the two Apply calls below
            // both append to it.
            dest.FileNamingScheme = new FileNamingScheme();

            // Replaced before ApplyJobSeparationSettings runs, because that method writes into
            // dest.JobSeparationSettings and would otherwise add filters to the old object.
            dest.JobSeparationSettings = new DocumentCapture.Core.JobSeparationSetting ();            
            ApplyJobSeparationSettings(dest, src.JobSeparationSettings);
            // Runs after job separation, so any folder naming items, which are added only when
            // separation creates folders, go into the scheme before the file naming items.
            ApplyFileNameSettings(dest, src.NameSettings);
        }

        /// <summary>
        /// Writes the same TIFF options for both MultiPageTiff and SingleTiff. Quality is clamped
        /// to 0..100 (150 becomes 100, -5 becomes 0). A black-and-white compression other than MH
        /// or MMR falls back to MH. A colour compression other than LZW, JPEG_YcbCr420 or
        /// JPEG_GRAY0FF falls back to LZW. The corrected values are stored back into src.
        /// </summary>
        private static void SetTiffSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.SaveSetting src)
        {
            // JPEG Quality
            src.Tiff_JPEGQuality = Math.Min(100, Math.Max(src.Tiff_JPEGQuality, 0));
            if (src.Tiff_BWCompressionType != (int)DocumentCapture.Core.TiffBwCompression.MH &&
                src.Tiff_BWCompressionType != (int)DocumentCapture.Core.TiffBwCompression.MMR )
            {
                src.Tiff_BWCompressionType = (int)DocumentCapture.Core.TiffBwCompression.MH;
            }

            if (src.Tiff_ColorCompressionType != (int)DocumentCapture.Core.TiffColorCompression.LZW &&
                src.Tiff_ColorCompressionType != (int)DocumentCapture.Core.TiffColorCompression.JPEG_YcbCr420 &&
                src.Tiff_ColorCompressionType != (int)DocumentCapture.Core.TiffColorCompression.JPEG_GRAY0FF)
            {
                src.Tiff_ColorCompressionType = (int)DocumentCapture.Core.TiffColorCompression.LZW;
            }


            // All values are stored as strings: booleans through bool.ToString, which gives
            // "False", and enum choices as their integer value.
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.MultiTiff,
                                "HasEmbedICCProfile", false.ToString());

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.MultiTiff,
                                                            "BWCompression",
                                                            src.Tiff_BWCompressionType.ToString());

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.MultiTiff,
                                                            "ColorCompression",
                                                            src.Tiff_ColorCompressionType.ToString());

            // Changed to use Intel byte order. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.MultiTiff,
                                                "ByteOrder",
                                                "18761");
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.MultiTiff,
                                                "Quality",
                                                src.Tiff_JPEGQuality.ToString());

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.TIFF,
                                                            "HasEmbedICCProfile",
                                                            false.ToString());

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.TIFF,
                                                            "BWCompression",
                                                            src.Tiff_BWCompressionType.ToString());

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.TIFF,
                                                            "ColorCompression",
                                                            src.Tiff_ColorCompressionType.ToString());

            // Changed to use Intel byte order. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.TIFF,
                                                            "ByteOrder",
                                                            "18761");
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.TIFF,
                                                            "Quality",
                                                            src.Tiff_JPEGQuality.ToString());
        }

        /// <summary>
        /// Writes the PDF keys. AutoRotate, HasSearchText, PaperOrientation and MarginUnit are
        /// fixed values; the other keys come from src.
        /// </summary>
        private static void SetPdfSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.SaveSetting src)
        {
            // Automatic rotation. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "AutoRotate",
                                                            false.ToString());

            // Create All. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "CreateAll",
                                                            src.PDF_CreateAll.ToString());

            // Create PDF/A. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "IsPdfA",
                                                            src.PDF_CreatePDFA.ToString());

            // Prohibit edit. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "IsDenyEdit",
                                                            (! src.PDF_AllowEdit).ToString());

            // The source holds permissions as Allow flags while the keys are Deny flags, so each
            // is negated: PDF_AllowPrint true stores "False" for IsDenyPrint.
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "IsDenyPrint",
                                                            (! src.PDF_AllowPrint).ToString());

            // Both passwords are passed through unchanged, with no check for null or empty.
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "OpenEncryptPassword",
                                                            src.PDF_OpenPassword);

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "PrivilegesEncryptPassword",
                                                            src.PDF_AuthPassword);
            // Search. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "HasSearchText",
                                                            false.ToString());

            // Paper Orientation. 
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "PaperOrientation",
                                                            "0");

            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "MarginUnit",
                                                            "0");
            // A compression value other than DCT or Flate is replaced with DCT, and the
            // replacement is written back into src before it is stored.
            if (src.PDF_CompressionType != (int)DocumentCapture.Core.PdfCompressionString.DCT &&
                src.PDF_CompressionType != (int)DocumentCapture.Core.PdfCompressionString.Flate)
            {
                src.PDF_CompressionType = (int)DocumentCapture.Core.PdfCompressionString.DCT;
            }

            // PDF Compression Method
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "CompressionLevel",
                                                            src.PDF_CompressionType.ToString());
            
            // Max Page Number
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.PDF,
                                                            "MaxPageNumber",
                                                            src.PDF_MaxPageNumber.ToString());
        }

        /// <summary>
        /// Clamps JPEG_Quality to 0..100 in src itself, then stores it, with progressive output and
        /// the embedded ICC profile both fixed off.
        /// </summary>
        private static void SetJpegSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.SaveSetting src)
        {
            // JPEG Quality
            src.JPEG_Quality = Math.Min(100, Math.Max(src.JPEG_Quality, 0));
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.JPEG,
                                            "Quality",
                                            src.JPEG_Quality.ToString());
            // Progressive JPEG
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.JPEG,
                                            "IsProgressive",
                                            false.ToString());
            // ICC profile.
            dest.FileFormatSettings.SetData(DocumentCapture.Core.SaveFormat.JPEG,
                                            "HasEmbedICCProfile",
                                            false.ToString());
        }

        /// <summary>
        /// Apply File Name Settings
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="fileNameSetting"></param>
        public static void ApplyFileNameSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.FileNameSetting fileNameSetting)
        {            
            // Adds at most one base item, chosen by FileNameType; a value not listed here adds
            // none, which leaves only the optional date-time and counter items. fileNameSetting
            // must be non-null because it is read unconditionally.
            switch (fileNameSetting.FileNameType)
            {
                case FileNameType.Barcode:
                    BarcodeCharacterNamingItem item = CreateBarcodeFileNameSetting(fileNameSetting);
                    dest.FileNamingScheme.Add(item);
                    break;
                case FileNameType.OCR:
                    OcrCharacterNamingItem ocrItem = CreateOcrFileNameSetting(fileNameSetting);
                    dest.FileNamingScheme.Add(ocrItem);
                    break;
                case FileNameType.Prefix:
                    // Both trailing flags are false here; the ScannerName case differs only in its
                    // third flag, and both cases take their text from FilePrefix.
                    FixedStringCharacterNamingItem strItem = new FixedStringCharacterNamingItem (fileNameSetting.FilePrefix, false, false );
                    dest.FileNamingScheme.Add(strItem);
                    break;
                case FileNameType.ScannerName:
                    FixedStringCharacterNamingItem scannerNameItem = new FixedStringCharacterNamingItem(fileNameSetting.FilePrefix, false, true);
                    dest.FileNamingScheme.Add(scannerNameItem);
                    break;
            }

            // Items are appended in a fixed order: base item, then date-time, then counter. With
            // Prefix, UseDateTime and UsePageCounter all set, the scheme holds three items in that
            // order.
            if (fileNameSetting.UseDateTime == true)
            {
                INamingSchemeItem dataTimeItem = null;
                // The time passed is DateTime.Now at the moment of conversion, together with the
                // chosen date and time formats.
                dataTimeItem = new DateTimeCharacterNamingItem(System.DateTime.Now, 
                    fileNameSetting.DateFormat, fileNameSetting.TimeFormat);                        
                dest.FileNamingScheme.Add(dataTimeItem);
            }  
          
            if (fileNameSetting.UsePageCounter == true)
            {
                // CounterDigit and CounterStartNumber are passed on without range checks.
                CounterCharacterNamingItem counterItem = new CounterCharacterNamingItem(fileNameSetting.CounterDigit, fileNameSetting.CounterStartNumber);
                dest.FileNamingScheme.Add(counterItem);
            }
                        
        }

        /// <summary>
        /// Convert mm area data to inch area data
        /// </summary>
        /// <param name="xInMM"></param>
        /// <param name="yInMM"></param>
        /// <param name="widhtInMM"></param>
        /// <param name="HeightInMM"></param>
        /// <returns></returns>
        private static DocumentCapture.Core.DcRectangleF ConvertArea(double xInMM, double yInMM, double widhtInMM, double HeightInMM)
        {         
            // Divides each value by 25.4 millimetres per inch: (25.4, 50.8, 210, 297) mm becomes
            // about (1, 2, 8.27, 11.69) inches.
            return new DocumentCapture.Core.DcRectangleF(xInMM / 25.4, yInMM / 25.4, widhtInMM / 25.4, HeightInMM / 25.4);
        }

        /// <summary>
        /// The nested initializer sets properties on the OcrSettings object the new item already
        /// holds instead of replacing it, so that object must exist after construction. The same
        /// applies to the barcode and filter builders below.
        /// </summary>
        private static OcrCharacterNamingItem CreateOcrFileNameSetting(DcpServer.FileNameSetting fileNameSetting)
        {
            OcrCharacterNamingItem Item = new OcrCharacterNamingItem() { 
                OcrSettings = {FontType = fileNameSetting.OcrFontType, 
                              TargetCharacter = fileNameSetting.OcrTargetCharacter,
                              TargetArea= ConvertArea(fileNameSetting.TargetAreaX, fileNameSetting.TargetAreaY,
                                                fileNameSetting.TargetAreaWidth, fileNameSetting.TargetAreaHeight)}
            };
            return Item;
        }

        private static BarcodeCharacterNamingItem CreateBarcodeFileNameSetting(DcpServer.FileNameSetting fileNameSetting)
        {            
            // DetectAllArea follows BarcodeAutoDetection, and the target area is converted and set
            // even when auto detection is on.
            BarcodeCharacterNamingItem Item = new BarcodeCharacterNamingItem() { 
                BarcodeSettings = { DetectAllArea = fileNameSetting.BarcodeAutoDetection, 
                             TargetType = fileNameSetting.BarcodeType,
                             TargetArea = ConvertArea(fileNameSetting.TargetAreaX , fileNameSetting.TargetAreaY, 
                                            fileNameSetting.TargetAreaWidth, fileNameSetting.TargetAreaHeight)}
            };            
            return Item;
        }

        /// <summary>
        /// Create OCR Filter setting
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static OcrFilterSetting CreateOcrFilterSetting(JobSeparationSetting src)
        {   
            // JobSeparationSetting has one set of TargetArea fields that both OCR and barcode
            // separation use; only the builder chosen in ApplyJobSeparationSettings reads them.
            OcrFilterSetting Item = new OcrFilterSetting() { OcrSettings = 
            { TargetArea= ConvertArea(src.TargetAreaX,src.TargetAreaY, src.TargetAreaWidth, 
                    src.TargetAreaHeight), FontType = src.TargetOcrFontType, TargetCharacter = src.OcrTargetCharacter } };
            return Item;
        }

        /// <summary>
        /// Create Fixed Page Filter Setting 
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static FixedPageFilterSetting  CreateFixedPageFilterSetting (JobSeparationSetting src)
        {
            FixedPageFilterSetting  Item = new FixedPageFilterSetting()
            {
                 SeparationPageCount = src.FixedPageCount };
                 return Item;
        }

        /// <summary>
        /// Create Blank Filter Setting
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static BlankPageFilterSetting CreateBlankPageFilterSettin(JobSeparationSetting src)
        {
            BlankPageFilterSetting Item = new BlankPageFilterSetting()
            {
                DetectionLevel= src.BlankPageDetectionLevel
            };
            return Item;
        }

        /// <summary>
        /// Create Barcode Filter Setting
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static BarcodeFilterSetting CreateBarcodeSetting(JobSeparationSetting src)
        {
            BarcodeFilterSetting Item = new BarcodeFilterSetting()
            {
                BarcodeSettings = { DetectAllArea = src.BarcodeAutoDetection, 
                TargetArea = ConvertArea(src.TargetAreaX, src.TargetAreaY, src.TargetAreaWidth, src.TargetAreaHeight),
                TargetType = src.TargetBarcodeType} };
            return Item;
        }

        /// <summary>
        /// Adds one folder naming item, chosen by FolderName.NameType, to the same FileNamingScheme
        /// that holds the file name items; a NameType not listed here adds nothing.
        /// </summary>
        private static void UpdateFolderNamingScheme(DocumentCapture.Core.SaveSetting dest, JobSeparationSetting src) 
        {
            switch (src.FolderName.NameType)
            {
                case DcpServer.FolderNameType.Barcode:
                    dest.FileNamingScheme.Add(new BarcodeCharacterNamingItem(true));
                    break;
                case DcpServer.FolderNameType.DateTime:
                    dest.FileNamingScheme.Add(new DateTimeCharacterNamingItem(System.DateTime.Now, true, 
                                                                 src.FolderName.DateFormat, src.FolderName.TimeFormat));
                    break;
                case DcpServer.FolderNameType.OCR:
                    dest.FileNamingScheme.Add(new OcrCharacterNamingItem(true));
                    break;
                case DcpServer.FolderNameType.PrefixWithNumber:
                    // The counter is nested inside the prefix item, so prefix and counter form a
                    // single scheme entry instead of two.
                    CounterCharacterNamingItem counterItem = new CounterCharacterNamingItem(
                            src.FolderName.FolderDigitLength, src.FolderName.FolderStartNumber, false);
                    FixedStringCharacterNamingItem strItem = new FixedStringCharacterNamingItem(src.FolderName.Prefix, true, false);
                    strItem.Add(counterItem);

                    dest.FileNamingScheme.Add(strItem);
                    break;
            }
        }
      
        /// <summary>
        /// Apply job separation settings
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static void ApplyJobSeparationSettings(DocumentCapture.Core.SaveSetting dest, DcpServer.JobSeparationSetting src)
        {
            // A null source turns separation off and skips everything else, including folder
            // naming.
            if (src == null)
            {
                dest.JobSeparationSettings.UseJobSeparation = false;
                return;
            }

            // Both flags are copied even when separation is off, so DeleteSeparatorPage can be set
            // on a disabled setting.
            dest.JobSeparationSettings.UseJobSeparation = src.UseJobSeparation;
            dest.JobSeparationSettings.DeleteSeparatorPage = src.DeleteSeparatorPage;
          
            if (src.UseJobSeparation)
            {                
                IImageFilterSetting filterSetting = null;
                // A JobSeparationType not listed here leaves filterSetting null, so no filter is
                // added while UseJobSeparation stays true.
                switch (src.JobSeparationType)
                {
                    case DcpServer.JobSeparationType.Barcode:
                        BarcodeFilterSetting barcodeSetting = CreateBarcodeSetting(src);
                        filterSetting = barcodeSetting;
                        break;
                    case DcpServer.JobSeparationType.BlankPage:
                        BlankPageFilterSetting blankSetting = CreateBlankPageFilterSettin(src);
                        filterSetting = blankSetting;
                        break;
                    case DcpServer.JobSeparationType.FixedPage:
                        FixedPageFilterSetting fixedSetting = CreateFixedPageFilterSetting(src);
                        filterSetting = fixedSetting;
                        break;
                    case DcpServer.JobSeparationType.OCR:
                        OcrFilterSetting ocrSetting = CreateOcrFilterSetting(src);
                        filterSetting = ocrSetting;
                        break;
                }

                if (filterSetting != null)
                {
                    dest.JobSeparationSettings.AddFilter(filterSetting);
                }

                // FolderName is read only when separation is on, so it must be non-null in that
                // case; folder naming is never added when separation is off.
                if (src.FolderName.CreateFolder)
                {
                    UpdateFolderNamingScheme(dest, src);
                }
            }
        }        
    }
}
