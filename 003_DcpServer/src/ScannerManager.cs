/*
 * Defines two data types for the server. SaveSetting is a serializable copy of a scanned
 * document's output settings for PDF, JPEG and TIFF, built from the core save setting by reading
 * string values with defaults and parsing them. PublishedJob records one job started from a
 * device, keyed by scanner, job and ticket ids.
 */
using System;
using System.Runtime.Serialization;
using System.Net.Sockets;
using System.Timers;
using System.Security.Authentication;
using DcpServer.Properties;
using ScannerFactory;
using DocumentCapture.Core;
using ScannerFactory.HttpFeatures;

namespace DcpServer
{
    [DataContract()]
    public class SaveSetting
    {
        /// <summary>
        /// Leaves NameSettings non-null but JobSeparationSettings null and all other members at
        /// their defaults. DataContractSerializer does not run constructors when deserializing, so
        /// these defaults apply only to objects built in code.
        /// </summary>
        public SaveSetting()
        {
            NameSettings = new FileNameSetting();
        }

        /// <summary>
        /// Each value is read as a string, with a default used when it is absent. The Parse calls
        /// throw FormatException on a stored value that is not a valid bool or integer, and the
        /// object is then not built.
        /// </summary>
        public SaveSetting(DocumentCapture.Core.SaveSetting saveSetting)
        {
            this.FileFormat = saveSetting.Format;
            // Stored flags are deny flags, inverted here into allow flags: an absent IsDenyEdit
            // reads "False" and gives PDF_AllowEdit true.
            this.PDF_AllowEdit = !Boolean.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "IsDenyEdit", "False"));
            this.PDF_AllowPrint = !Boolean.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "IsDenyPrint", "False"));
            this.PDF_CreatePDFA= Boolean.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "IsPdfA", "False"));
            this.PDF_CreateAll = Boolean.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "CreateAll", "True"));
            this.PDF_OpenPassword = saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "OpenEncryptPassword", string.Empty);
            this.PDF_AuthPassword = saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "PrivilegesEncryptPassword", string.Empty);
            this.PDF_MaxPageNumber = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "MaxPageNumber", "1"));
            this.PDF_CompressionType = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.PDF, "CompressionLevel", "1"));
            // Must follow the parse of CompressionLevel; it replaces any value other than 1 or 8
            // with 1, e.g. a stored "5" becomes 1.
            ValidatePDFCompression();
            // Use flags are derived, not stored: a password counts as used exactly when it is
            // non-empty.
            this.PDF_UseOpenPassword = !string.IsNullOrEmpty(this.PDF_OpenPassword);
            this.PDF_UseAuthPassword = !string.IsNullOrEmpty(this.PDF_AuthPassword);

            this.JPEG_Quality = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.JPEG, "Quality", "84"));

            this.Tiff_BWCompressionType = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.TIFF, "BWCompression", "1"));
            this.Tiff_ColorCompressionType = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.TIFF, "ColorCompression", "1"));
            this.Tiff_JPEGQuality = Int32.Parse(saveSetting.FileFormatSettings.GetData(SaveFormat.TIFF, "Quality", "84"));

            // The name settings and the job separation settings are both built from the same
            // naming scheme.
            this.NameSettings = new FileNameSetting(saveSetting.FileNamingScheme);

            this.JobSeparationSettings = new JobSeparationSetting(saveSetting.FileNamingScheme, saveSetting.JobSeparationSettings);
        }

        private void ValidatePDFCompression()
        {
            if (this.PDF_CompressionType != 1
                && this.PDF_CompressionType != 8)
            {
                this.PDF_CompressionType = 1;
            }
        }

        [DataMember()]
        public SaveFormat FileFormat { get; set; }
        [DataMember()]
        public FileNameSetting NameSettings { get; set; }
        [DataMember()]
        public JobSeparationSetting JobSeparationSettings { get; set; }

        [DataMember()]
        public int JPEG_Quality { get; set; }

        [DataMember()]
        public int Tiff_ColorCompressionType { get; set; }
        [DataMember()]
        public int Tiff_JPEGQuality { get; set; }
        [DataMember()]
        public int Tiff_BWCompressionType { get; set; }

        // PDF V2
        [DataMember()]
        public bool PDF_CreatePDFA { get; set; }
        [DataMember()]
        public int PDF_CompressionType { get; set; }
        [DataMember()]
        public bool PDF_CreateAll { get; set; }
        [DataMember()]
        public int PDF_MaxPageNumber { get; set; }
        [DataMember()]
        public bool PDF_UseOpenPassword { get; set; }
        [DataMember()]
        public string PDF_OpenPassword { get; set; }
        [DataMember()]
        public bool PDF_UseAuthPassword { get; set; }
        [DataMember()]
        public string PDF_AuthPassword { get; set; }
        [DataMember()]
        public bool PDF_AllowEdit { get; set; }
        [DataMember()]
        public bool PDF_AllowPrint { get; set; }
    }

    /// <summary>
    /// Identity of one started job, fixed at construction by protected setters so that only ScanEnd
    /// can change afterwards; publishedJobId is kept as TicketId and sourceAddress as DeviceUri.
    /// </summary>
    class PublishedJob
    {
        public PublishedJob(DateTime timeStarted, string sourceAddress, Guid scannerId, Guid jobId, Guid publishedJobId)
        {
            this.ScannerId = scannerId;
            this.JobId = jobId;
            this.TicketId = publishedJobId;
            this.TimeStarted = timeStarted;
            this.DeviceUri = sourceAddress;
        }
        public Guid TicketId { get; protected set; }

        public Guid JobId { get; protected set; }

        public Guid ScannerId { get; protected set; }

        public DateTime TimeStarted { get; protected set; }

        public string DeviceUri{ get; protected set; }

        public bool ScanEnd { get; set; }
    }
}
