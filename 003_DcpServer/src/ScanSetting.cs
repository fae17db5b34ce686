/*
 * A serializable data-contract copy of DocumentCapture.Core.ScanSetting. Each scan option sits in
 * a private field and is exposed as a [DataMember] property, so the serializer reads and writes
 * the options by property. The copying constructor transfers eleven values from a core setting
 * object into the matching properties. The parameterless constructor leaves every field at its
 * type's default.
 */
namespace DcpServer
{
    using DocumentCapture.Core;
    using System.Runtime.Serialization;

    /// <summary>
    /// With no Name given, the contract takes the class name ScanSetting in a namespace derived
    /// from DcpServer. This keeps it distinct from the core type of the same name on the wire.
    /// </summary>
    [DataContract]
    public class ScanSetting
    {
        /// <summary>
        /// These fields use the core library's types directly, so the serialized form depends on
        /// those types being serializable as well.
        /// </summary>
        DocumentCapture.Core.DocumentSource documentSource;
        DocumentCapture.Core.PaperSize paperSize;
        DocumentCapture.Core.ImageType imageType;
        DocumentCapture.Core.ScanOrientation inputOrientation;
        DocumentCapture.Core.ResolutionIndex resolutionIndex;
        /// <summary>
        /// The resolution value and the resolution index are stored independently, and neither the
        /// constructor nor the setters check that they agree.
        /// </summary>
        int resolution;

        bool textEnhancement;
        bool correctDocumentSkew;
        bool blankPageSkip;
        bool doubleFeedDetection;
        /// <summary>
        /// This is copied as is from the core object's CustomDSData and may therefore be null.
        /// </summary>
        string customDsData;


        public ScanSetting()
        {
        }
        /// <summary>
        /// Passing a null scanSetting throws NullReferenceException on the first property read.
        /// </summary>
        public ScanSetting(DocumentCapture.Core.ScanSetting scanSetting)
        {
            this.BlankPageSkip = scanSetting.BlankPageSkip;
            this.CorrectDocumentSkew = scanSetting.CorrectDocumentSkew;
            this.CustomDsData = scanSetting.CustomDSData;
            this.DocumentSource = scanSetting.DocumentSource;
            this.DoubleFeedDetection = scanSetting.DoubleFeedDetection;
            this.ImageType = scanSetting.ImageType;
            // The core InputOrientation property maps onto the property spelled Orientaton here.
            this.Orientaton = scanSetting.InputOrientation;
            this.PaperSize = scanSetting.PaperSize;
            this.ResolutionIndex = scanSetting.ResolutionIndex;
            this.Resolution = scanSetting.Resolution;
            this.TextEnhancement = scanSetting.TextEnhancement;
        }

        [DataMember]
        public DocumentSource DocumentSource
        {
            get { return this.documentSource; }
            set { this.documentSource = value; }
        }

        [DataMember]
        public PaperSize PaperSize
        {
            get { return this.paperSize; }
            set { this.paperSize = value; }
        }

        [DataMember]
        public ImageType ImageType
        {
            get { return this.imageType; }
            set { this.imageType = value; }
        }

        /// <summary>
        /// The data member name defaults to the property name, so the serialized element is spelled
        /// Orientaton. Renaming the property would change the wire format.
        /// </summary>
        [DataMember]
        public ScanOrientation Orientaton
        {
            get { return this.inputOrientation; }
            set { this.inputOrientation = value; }
        }

        [DataMember]
        public ResolutionIndex ResolutionIndex
        {
            get { return this.resolutionIndex; }
            set { this.resolutionIndex = value; }
        }

        [DataMember]
        public int Resolution
        {
            get { return this.resolution; }
            set { this.resolution = value; }
        }

        [DataMember]
        public bool TextEnhancement
        {
            get { return this.textEnhancement; }
            set { this.textEnhancement = value; }
        }

        [DataMember]
        public bool CorrectDocumentSkew
        {
            get { return this.correctDocumentSkew; }
            set { this.correctDocumentSkew = value; }
        }

        [DataMember]
        public bool BlankPageSkip
        {
            get { return this.blankPageSkip; }
            set { this.blankPageSkip = value; }
        }

        [DataMember]
        public bool DoubleFeedDetection
        {
            get { return this.doubleFeedDetection; }
            set { this.doubleFeedDetection = value; }
        }

        [DataMember]
        public string CustomDsData
        {
            get { return this.customDsData; }
            set { this.customDsData = value; }
        }
    }
}
