namespace DcpServer
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represent scanner capabilities.
    /// </summary>
    [DataContract]
    public class ScannerCapability
    {
        private bool documentTableAutoSizeSupported;
        private bool adfAutoSizeSupported;
        private bool autoImageTypeSupported;
        private bool skewCorrectionSupported;
        private bool blankPageSkipSupported;
        private bool punchHoleRemovalSupported;
        private bool hasAdf;
        private bool hasDocumentTable;
        private bool duplexSupported;
        private bool autoRotationSupported;
        private int minResolution;
        private int maxResolution;
        private float documentTableAreaWidth;
        private float documentTableAreaHeight;
        private float duplexAdfAreaWidth;
        private float duplexAdfAreaHeight;
        private float simplexAdfAreaWidth;
        private float simplexAdfAreaHeight;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ScannerCapability"/> class.
        /// </summary>
        public ScannerCapability()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ScannerCapability"/> class from existing instance.
        /// </summary>
        /// <param name="scannerCap"></param>
        public ScannerCapability(DocumentCapture.Core.ScannerCapability scannerCap)
        {
            if (scannerCap == null)
            {
                throw new System.ArgumentNullException("scannerCap");
            }
            this.AdfAutoSizeSupported = scannerCap.SupportADFAutoSizeDetection;
            this.AutoImageTypeSupported = scannerCap.SupportAutoColorDetection;
            this.AutoRotationSupported = scannerCap.SupportAutoRotate;
            this.BlankPageSkipSupported = scannerCap.SupportBlankPageSkip;
            this.DocumentTableAreaHeight = scannerCap.FlatbedArea.Height;
            this.DocumentTableAreaWidth = scannerCap.FlatbedArea.Width;
            this.DocumentTableAutoSizeSupported = scannerCap.SupportDocumentTableAutoSizeDetection;
            this.DuplexAdfAreaHeight = scannerCap.DuplexAdfArea.Height;
            this.DuplexAdfAreaWidth = scannerCap.DuplexAdfArea.Width;
            this.DuplexSupported = scannerCap.DuplexAdfAvailable;
            this.HasAdf = scannerCap.ADFAvailable;
            this.HasDocumentTable = scannerCap.FlatbedAvailable;
            this.MaxResolution = scannerCap.MaxResolution;
            this.MinResolution = scannerCap.MinResolution;
            this.PunchHoleRemovalSupported = scannerCap.SupportPunchHoleRemoval;
            this.SimplexAdfAreaHeight = scannerCap.AdfArea.Height;
            this.SimplexAdfAreaWidth = scannerCap.AdfArea.Width;
            this.SkewCorrectionSupported = scannerCap.SupportSkewCorrection;

        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports Document table auto size detection or not.
        /// </summary>
        [DataMember]
        public bool DocumentTableAutoSizeSupported
        {
            get { return this.documentTableAutoSizeSupported; }
            protected set { documentTableAutoSizeSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports ADF auto size detection or not.
        /// </summary>
        [DataMember]
        public bool AdfAutoSizeSupported
        {
            get { return this.adfAutoSizeSupported; }
            protected set { adfAutoSizeSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports ACS or not.
        /// </summary>
        [DataMember]
        public bool AutoImageTypeSupported
        {
            get { return this.autoImageTypeSupported; }
            protected set { autoImageTypeSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports ASC or not.
        /// </summary>
        [DataMember]
        public bool SkewCorrectionSupported
        {
            get { return this.skewCorrectionSupported; }
            protected set { skewCorrectionSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports blank page skip or not.
        /// </summary>
        [DataMember]
        public bool BlankPageSkipSupported
        {
            get { return this.blankPageSkipSupported; }
            protected set { blankPageSkipSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports punch hole removal or not.
        /// </summary>
        [DataMember]
        public bool PunchHoleRemovalSupported
        {
            get { return this.punchHoleRemovalSupported; }
            protected set { punchHoleRemovalSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports ADF or not.
        /// </summary>
        [DataMember]
        public bool HasAdf
        {
            get { return this.hasAdf; }
            protected set { hasAdf = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scanner supports FlatBed or not.
        /// </summary>
        [DataMember]
        public bool HasDocumentTable
        {
            get { return this.hasDocumentTable; }
            protected set { hasDocumentTable = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whetehr the scanner supports dupliex or not.
        /// </summary>
        [DataMember]
        public bool DuplexSupported
        {
            get { return this.duplexSupported; }
            protected set { duplexSupported = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whehter the scanner supports auto rotation or not.
        /// </summary>
        [DataMember]
        public bool AutoRotationSupported
        {
            get { return this.autoRotationSupported; }
            protected set { autoRotationSupported = value; }
        }

        /// <summary>
        /// Gets or sets a minimum resolution of the scanner.
        /// </summary>
        [DataMember]
        public int MinResolution
        {
            get { return this.minResolution; }
            protected set { minResolution = value; }
        }

        /// <summary>
        /// Gets or sets a maximum resolution of the scanner
        /// </summary>
        [DataMember]
        public int MaxResolution
        {
            get { return this.maxResolution; }
            protected set { maxResolution = value; }
        }

        /// <summary>
        /// Gets or sets a width of the generic area on the flat bed.
        /// </summary>
        [DataMember]
        public float DocumentTableAreaWidth
        {
            get { return this.documentTableAreaWidth; }
            protected set { documentTableAreaWidth = value; }
        }

        /// <summary>
        /// Gets or sets the height of the generic area on the flat bed.
        /// </summary>
        [DataMember]
        public float DocumentTableAreaHeight
        {
            get { return this.documentTableAreaHeight; }
            protected set { documentTableAreaHeight = value; }
        }

        /// <summary>
        /// Gets or sets the width of the generic area on the duplex ADF.
        /// </summary>
        [DataMember]
        public float DuplexAdfAreaWidth
        {
            get { return this.duplexAdfAreaWidth; }
            protected set { duplexAdfAreaWidth = value; }
        }

        /// <summary>
        /// Gets or sets the height of the generic area on the duplex ADF.
        /// </summary>
        [DataMember]
        public float DuplexAdfAreaHeight
        {
            get { return this.duplexAdfAreaHeight; }
            protected set { duplexAdfAreaHeight = value; }
        }

        /// <summary>
        /// Gets or sets the width of generic area on the simplex ADF.
        /// </summary>
        [DataMember]
        public float SimplexAdfAreaWidth
        {
            get { return this.simplexAdfAreaWidth; }
            protected set { simplexAdfAreaWidth = value; }
        }

        /// <summary>
        /// Gets or sets the height of generic area on the simplex ADF.
        /// </summary>
        [DataMember]
        public float SimplexAdfAreaHeight
        {
            get { return this.simplexAdfAreaHeight; }
            protected set { simplexAdfAreaHeight = value; }
        }
    }
}
