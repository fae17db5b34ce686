/*
 * Defines the serializable folder naming and job separation settings carried by WCF data
 * contracts, and builds them from a core file naming scheme plus a core job separation setting.
 * The converting JobSeparationSetting constructor reads the scheme's first item into a fresh
 * FolderNameSetting when that item is a directory. It then copies the separator page flags and
 * walks the filter list, letting each recognized filter type fill its own properties and set
 * JobSeparationType. Barcode and OCR filters both write the shared TargetArea properties and
 * convert inches to millimetres on the way. All properties are plain field wrappers, so nothing
 * checks the values they carry.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DocumentCapture.Core;

namespace DcpServer
{
	/// <summary>
	/// Describes how output folders are named; only members marked DataMember are serialized, so
	/// the private backing fields are not part of the contract on their own.
	/// </summary>
	[DataContract]
	public class FolderNameSetting			
	{
		/// <summary>
		/// Defaults give a prefix-with-number name with three digits, while FolderStartNumber stays
		/// 0 and CreateFolder stays false until a caller or UpdateFolderProperty sets them.
		/// </summary>
		public FolderNameSetting() 
		{
			this.NameType = FolderNameType.PrefixWithNumber;
			this.FolderDigitLength = 3;
			this.DateFormat = DateFormat.YYYYMMDD;
			this.TimeFormat = TimeFormat.HHMMSS;
            this.Prefix = "folder";
		}


		[DataMember]
		public string Prefix
		{
			get { return this.prefix; }
			set { this.prefix = value; }
		}
        private string prefix;


		[DataMember]
		public Int32 FolderStartNumber
		{
			get { return this.folderStartNumber; }
			set { this.folderStartNumber = value; }
		}
        private Int32 folderStartNumber;


		/// <summary>
		/// Number of digits for the folder counter; it is replaced by the counter item's
		/// NumberOfDigit only when the scheme's fixed string has a counter as its first child.
		/// </summary>
		[DataMember]
		public Int32 FolderDigitLength
		{
			get { return this.folderDigitLength; }
			set { this.folderDigitLength = value; }
		}
        private Int32 folderDigitLength;


		[DataMember]
		public FolderNameType NameType
		{
			get { return this.nameType; }
			set { this.nameType = value; }
		}
        private FolderNameType nameType;


		/// <summary>
		/// Set to true only by UpdateFolderProperty, that is, only when the scheme's first item is
		/// a directory; the default constructor leaves it false.
		/// </summary>
		[DataMember]
		public Boolean CreateFolder
		{
			get { return this.createFolder; }
			set { this.createFolder = value; }
		}
        private bool createFolder;


		[DataMember]
		public DateFormat DateFormat
		{
			get { return this.dateFormat; }
			set { this.dateFormat = value; }
		}
        private DateFormat dateFormat;


		[DataMember]
		public TimeFormat TimeFormat
		{
			get { return this.timeFormat; }
			set { this.timeFormat = value; }
		}
        private TimeFormat timeFormat;

	}


	/// <summary>
	/// Job separation settings for the service contract, either filled with defaults or converted
	/// from a core naming scheme and core separation setting.
	/// </summary>
	[DataContract]
	public class JobSeparationSetting
	{
        /// <summary>
        /// Multiplier that turns the core target area values from inches into millimetres: an X of
        /// 2 inches becomes 2 × 25.4 = 50.8.
        /// </summary>
        private const double UnitBias = 25.4;   // inch -> mm


        /// <summary>
        /// Defaults select fixed-page separation and enable every OCR character class and every
        /// barcode type; FixedPageCount and the target area stay 0.
        /// </summary>
        public JobSeparationSetting()
		{
			this.JobSeparationType = JobSeparationType.FixedPage;
            this.FolderName = new FolderNameSetting();

            this.TargetOcrFontType = OcrFontType.OCRA;
            this.OcrTargetCharacter = OcrTargetCharacter.Numeric | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Symbol;  // all
            this.TargetBarcodeType = BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417;  // all
		}


        /// <summary>
        /// Unlike the default constructor, this one sets no separation type, OCR or barcode
        /// defaults, so anything that no filter supplies keeps its type's zero value; with no
        /// filters at all, JobSeparationType holds the enum's zero value.
        /// </summary>
        public JobSeparationSetting(FileNamingScheme scheme, DocumentCapture.Core.JobSeparationSetting jobSeparationSetting)
        {
            // A fresh FolderNameSetting supplies the defaults that UpdateFolderProperty overrides;
            // the Count check keeps GetItem(0) from running on an empty scheme, which then leaves
            // CreateFolder false.
            this.FolderName = new FolderNameSetting();

            // Update folder property
            if (scheme.Count > 0 && scheme.GetItem(0).IsDirectory)
            {
                UpdateFolderProperty(scheme);
            }

            // Set JobSeperation property, except scheme(file name part).
            this.DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;
            this.UseJobSeparation = jobSeparationSetting.UseJobSeparation;
            // Filter
            for (int i = 0; i < jobSeparationSetting.FilterCount; i++)
            {
                // Filters are handled in list order with independent type tests, so each
                // recognized filter assigns JobSeparationType and the last one decides it; a
                // barcode filter followed by an OCR filter ends as OCR, with the OCR area
                // replacing the barcode area.
                IImageFilterSetting filterSetting = jobSeparationSetting.GetItem(i);
                // for barcode filter
                if (filterSetting is BarcodeFilterSetting)
                {
                    AssignBarcodeFilterSettings(filterSetting);
                }
                // for OCR filter
                if (filterSetting is OcrFilterSetting)
                {
                    AssignOcrFilterSettings(filterSetting);
                }
                // for Fixed page filter
                if (filterSetting is FixedPageFilterSetting)
                {
                    AssignFixedPageFilerSettings(filterSetting);
                }
                // for Blank page filter
                if (filterSetting is BlankPageFilterSetting)
                {
                    AssignBlankPageFilterSettings(filterSetting);
                }
            }
        }

        /// <summary>
        /// Copies the blank page detection level and selects blank-page separation.
        /// </summary>
        private void AssignBlankPageFilterSettings(IImageFilterSetting setting)
        {
            BlankPageFilterSetting filterSetting = (BlankPageFilterSetting)setting;

            BlankPageDetectionLevel = filterSetting.DetectionLevel;

            JobSeparationType = JobSeparationType.BlankPage;
        }


        /// <summary>
        /// Copies the number of pages per job and selects fixed-page separation.
        /// </summary>
        private void AssignFixedPageFilerSettings(IImageFilterSetting setting)
        {
            FixedPageFilterSetting filterSetting = (FixedPageFilterSetting)setting;

            FixedPageCount = filterSetting.SeparationPageCount;

            JobSeparationType = JobSeparationType.FixedPage;
        }


        /// <summary>
        /// Copies the font, the character classes and the target area converted to millimetres,
        /// then selects OCR separation.
        /// </summary>
        private void AssignOcrFilterSettings(IImageFilterSetting setting)
        {
            OcrFilterSetting filterSetting = (OcrFilterSetting)setting;

            this.TargetOcrFontType = filterSetting.OcrSettings.FontType;
            this.OcrTargetCharacter = filterSetting.OcrSettings.TargetCharacter;
            this.TargetAreaX = filterSetting.OcrSettings.TargetArea.X * UnitBias;
            this.TargetAreaY = filterSetting.OcrSettings.TargetArea.Y * UnitBias;
            this.TargetAreaWidth = filterSetting.OcrSettings.TargetArea.Width * UnitBias;
            this.TargetAreaHeight = filterSetting.OcrSettings.TargetArea.Height * UnitBias;

            this.JobSeparationType = JobSeparationType.OCR;

        }


        /// <summary>
        /// Copies the auto detection flag, the barcode type and the target area in millimetres,
        /// then selects barcode separation; the area is copied even when DetectAllArea is set.
        /// </summary>
        private void AssignBarcodeFilterSettings(IImageFilterSetting setting)
        {
            BarcodeFilterSetting filterSetting = (BarcodeFilterSetting)setting;

            this.BarcodeAutoDetection = filterSetting.BarcodeSettings.DetectAllArea;
            this.TargetAreaX = filterSetting.BarcodeSettings.TargetArea.X * UnitBias;
            this.TargetAreaY = filterSetting.BarcodeSettings.TargetArea.Y * UnitBias;
            this.TargetAreaWidth = filterSetting.BarcodeSettings.TargetArea.Width * UnitBias;
            this.TargetAreaHeight = filterSetting.BarcodeSettings.TargetArea.Height * UnitBias;
            this.TargetBarcodeType = filterSetting.BarcodeSettings.TargetType;

            this.JobSeparationType = JobSeparationType.Barcode;
        }


        /// <summary>
        /// Maps the scheme's first item to a folder naming mode. A fixed string gives the prefix
        /// and, when its first child is a counter, the digit length and start number. A date-time
        /// item gives the formats, while barcode and OCR items only set the mode. The tests are
        /// separate, so an item matching more than one ends with the later NameType.
        /// </summary>
        private void UpdateFolderProperty(FileNamingScheme scheme)
        {
            this.FolderName.CreateFolder = true;

            INamingSchemeItem folderName = scheme.GetItem(0);
            if (folderName is FixedStringCharacterNamingItem)
            {
                FixedStringCharacterNamingItem fixedString = (FixedStringCharacterNamingItem)folderName;
                this.FolderName.Prefix = fixedString.NameString;

                // Without a counter child, the digit length and start number keep their defaults
                // of 3 and 0.
                if (fixedString.Count > 0 && fixedString.GetItem(0) is CounterCharacterNamingItem)
                {
                    CounterCharacterNamingItem counter = (CounterCharacterNamingItem)fixedString.GetItem(0);
                    this.FolderName.FolderDigitLength = counter.NumberOfDigit;
                    this.FolderName.FolderStartNumber = counter.StartNumber;
                }
                this.FolderName.NameType = FolderNameType.PrefixWithNumber;
            }

            if (folderName is DateTimeCharacterNamingItem)
            {
                DateTimeCharacterNamingItem dt = (DateTimeCharacterNamingItem)folderName;

                this.FolderName.DateFormat = dt.DateFormat;
                this.FolderName.TimeFormat = dt.TimeFormat;

                this.FolderName.NameType = FolderNameType.DateTime;
            }
            if (folderName is BarcodeCharacterNamingItem)
            {
                this.FolderName.NameType = FolderNameType.Barcode;
            }
            if (folderName is OcrCharacterNamingItem)
            {
                this.FolderName.NameType = FolderNameType.OCR;
            }
        }
        
 
        /// <summary>
        /// Copied straight from the core setting by the converting constructor; the default
        /// constructor leaves it false.
        /// </summary>
        [DataMember]
		public Boolean UseJobSeparation
		{
			get { return this.useJobSeparation; }
			set { this.useJobSeparation = value; }
		}
        private bool useJobSeparation;

		[DataMember]
		public JobSeparationType JobSeparationType
		{
			get { return this.jobSeparationType; }
			set { this.jobSeparationType = value; }
		}
        private JobSeparationType jobSeparationType;


		[DataMember]
		public Boolean DeleteSeparatorPage
		{
			get { return this.deleteSeparatorPage; }
			set { this.deleteSeparatorPage = value; }
		}
        private bool deleteSeparatorPage;


		/// <summary>
		/// Neither constructor sets this, so it stays false unless a caller assigns it.
		/// </summary>
		[DataMember]
		public Boolean DeleteBacksideOfSeparatorPage
		{
			get { return this.deleteBacksideOfSeparatorPage; }
			set { this.deleteBacksideOfSeparatorPage = value; }
		}
        private bool deleteBacksideOfSeparatorPage;


		[DataMember]
		public FolderNameSetting FolderName
		{
			get { return this.folderName; }
			set { this.folderName = value; }
		}
        private FolderNameSetting folderName;


        [DataMember]
		public Boolean BarcodeAutoDetection
		{
			get { return this.barcodeAutoDetection; }
			set { this.barcodeAutoDetection = value; }
		}
        private bool barcodeAutoDetection;


		/// <summary>
		/// The target area fields are shared by barcode and OCR separation, and hold millimetres
		/// when built from a core setting.
		/// </summary>
		[DataMember]
		public Double TargetAreaX
		{
			get { return this.targetAreaX; }
			set { this.targetAreaX = value; }
		}
        private double targetAreaX;


		[DataMember]
		public Double TargetAreaY
		{
			get { return this.targetAreaY; }
			set { this.targetAreaY = value; }
		}
        private double targetAreaY;


		[DataMember]
		public Double TargetAreaWidth
		{
			get { return this.targetAreaWidth; }
			set { this.targetAreaWidth = value; }
		}
        private double targetAreaWidth;


        [DataMember]
		public Double TargetAreaHeight
		{
			get { return this.targetAreaHeight; }
			set { this.targetAreaHeight = value; }
		}
        private double targetAreaHeight;


        [DataMember]
		public BarcodeType TargetBarcodeType
		{
			get { return this.targetBarcodeType; }
			set { this.targetBarcodeType = value; }
		}
        private BarcodeType targetBarcodeType;


        [DataMember]
		public OcrFontType TargetOcrFontType
		{
			get { return this.targetOcrFontType; }
			set { this.targetOcrFontType = value; }
		}
        private OcrFontType targetOcrFontType;


		[DataMember]
		public OcrTargetCharacter OcrTargetCharacter
		{
			get { return this.ocrTargetCharacter; }
			set { this.ocrTargetCharacter = value; }
		}
        private OcrTargetCharacter ocrTargetCharacter;


        [DataMember]
        public BlankPageDetectionLevel BlankPageDetectionLevel
        {
            get { return this.blankPageDetectionLevel; }
            set { this.blankPageDetectionLevel = value; }
        }
        private BlankPageDetectionLevel blankPageDetectionLevel;


		/// <summary>
		/// Pages per job for fixed-page separation; it stays 0 unless a fixed page filter was
		/// converted or a caller sets it.
		/// </summary>
		[DataMember]
		public int FixedPageCount
		{
			get { return this.fixedPageCount; }
			set { this.fixedPageCount = value; }
		}
        private Int32 fixedPageCount;


	}
}
