/*
 * Shared page-property names: the text keys match the names JobSeparationFilterManager builds from
 * a File or Folder prefix, plus the separator flag key.
 */
namespace JobCore {
	public class JobSeparationConstants {
		public const string SeparatorKey = "IsSeparator";
		public const string FileKey = "File.Text";
		public const string FolderKey = "Folder.Text";
		public const string FileBarcodeKey = "File.Barcode.Text";
		public const string FolderBarcodeKey = "Folder.Barcode.Text";
		public const string FileOCRKey = "File.OCR.Text";
		public const string FolderOCRKey = "Folder.OCR.Text";
		public const int MaxBarcode = 4;
	}
}
