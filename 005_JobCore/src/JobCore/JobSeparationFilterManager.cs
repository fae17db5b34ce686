/*
 * Runs an optional folder-separation filter and an optional file-name filter over every page in an
 * image database and writes the text they recognize back as page properties. ProcessFilter builds
 * each filter once, applies both to each page in turn and raises ProgressChanged per page. It then
 * asks the result window to confirm the folder results and, only if those are accepted, the file
 * results. Accepted barcode or OCR file names are finally carried forward to following pages that
 * had none.
 */
using Mivolix.Imaging.Filter;
using IImageFilter = Mivolix.Imaging.Filter.IImageFilter;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using DocumentCapture;
using DocumentCapture.Core;

namespace JobCore {
	public class JobSeparationFilterManager {
		private IImageDatabase imageDatabase;

		public JobSeparationFilterManager(IImageDatabase dataBase) {
			this.imageDatabase = dataBase;
		}

		public CustomDialogResult ProcessFilter(IImageFilterSetting folderFilter, IImageFilterSetting fileFilter, IRecognitionResultWindow window) {
			Stopwatch sw = new Stopwatch();
			sw.Start();
			IImageFilter filter = null;
			IImageFilter folderFilterImageFilter = null;

			if (fileFilter != null) {
				filter = fileFilter.CreateFilter();
			}
			if (folderFilter != null) {
				folderFilterImageFilter = folderFilter.CreateFilter();
			}

			// An out-of-memory or divide-by-zero failure on one page leaves that page partly or
			// wholly unlabeled, and the loop moves on to the next page.
			for (int i = 0; i < this.imageDatabase.ItemCount; i++) {
				try {
					if (folderFilter != null) {
						this.DoSeparationFilter(folderFilter, folderFilterImageFilter, i);
					}
					if (fileFilter != null) {
						this.DoFilenameFilter(fileFilter, filter, i);
					}
				}
				catch (OutOfMemoryException) {
					/* ignore */
				}
				catch (DivideByZeroException) {
					/* ignore */
				}

				if (this.ProgressChanged != null) {
					// Progress is reported after each page using its index, so four pages give 0,
					// 25, 50 and 75; this loop does not report 100.
					this.ProgressChanged(this, new ProgressChangedEventArgs(i * 100 / this.imageDatabase.ItemCount, null));
				}
			}

			sw.Stop();

			// A non-OK answer for the folder results returns at once, and the file results are not
			// shown.
			CustomDialogResult result = ShowFilterResultConfirmation(folderFilter, this.imageDatabase, window, true);
			if (result != CustomDialogResult.OK) {
				return result;
			}

			result = ShowFilterResultConfirmation(fileFilter, this.imageDatabase, window, false);

			if (result == CustomDialogResult.OK) {
				if (fileFilter is BarcodeFilterSetting) {
					UpdateFileNameForRecoginition(JobSeparationConstants.FileBarcodeKey);
				}

				if (fileFilter is OcrFilterSetting) {
					UpdateFileNameForRecoginition(JobSeparationConstants.FileOCRKey);
				}
			}

			return result;
		}

		/// <summary>
		/// Fills gaps by carrying the last text forward: pages 0 to 3 with texts A, none, B, none
		/// end as A, A, B, B, and pages before the first text stay empty.
		/// </summary>
		private void UpdateFileNameForRecoginition(string target) {
			string barcodetext = string.Empty;

			for (int i = 0; i < imageDatabase.ItemCount; i++) {
				object oo = imageDatabase.GetImageProperty(i, target);

				if (oo != null && oo is string) {
					barcodetext = (string)oo;
				}

				if (!string.IsNullOrEmpty(barcodetext)) {
					imageDatabase.SetImageProperty(i, target, barcodetext);
				}
			}
		}

		public static CustomDialogResult ShowFilterResultConfirmation(
		IntPtr window, IImageFilterSetting setting, IImageDatabase database, bool isSeparator) {
			if (setting != null) {
				IImageFilterSetting settingint = setting;
				bool showDialog = false;

				if (settingint is BarcodeFilterSetting) {
					showDialog |= ((BarcodeFilterSetting)settingint).BarcodeSettings.ShowConfirmationDialog;

				}
				if (settingint is OcrFilterSetting) {
					showDialog |= ((OcrFilterSetting)settingint).OcrSettings.ShowConfirmationDialog;
				}
			}

			return CustomDialogResult.OK;
		}

		/// <summary>
		/// A missing setting or a missing window counts as confirmed, so processing goes on without
		/// a dialog.
		/// </summary>
		private static CustomDialogResult ShowFilterResultConfirmation(IImageFilterSetting setting, IImageDatabase imageDatabase, IRecognitionResultWindow window, bool isSeparator) {
			if (setting == null) {
				return CustomDialogResult.OK;
			}

			if (window != null) {
				return window.ShowConfirmation(setting, imageDatabase, isSeparator);
			}

			return CustomDialogResult.OK;
		}

		private void DoFilenameFilter(IImageFilterSetting fileFilter, IImageFilter filter, int imageIndex) {
			this.DoFilter(fileFilter, filter, imageIndex, "File", false);
		}

		private void DoSeparationFilter(IImageFilterSetting folderFilter, IImageFilter filter, int imageIndex) {
			if (this.ShouldSkipFilter(folderFilter, imageIndex)) {
				return;
			}

			this.DoFilter(folderFilter, filter, imageIndex, "Folder", true);
		}

		/// <summary>
		/// Only blank-page detection skips pages: a duplex back side is skipped unless
		/// ApplyBacksideOfDuplex is set, and a missing or non-bool Duplex.Backside value never
		/// causes a skip.
		/// </summary>
		private bool ShouldSkipFilter(IImageFilterSetting folderFilter, int imageIndex) {
			if (folderFilter is BlankPageFilterSetting) {
				try {
					BlankPageFilterSetting imagefilter = (BlankPageFilterSetting)folderFilter;
					object backsideofduplex = this.imageDatabase.GetImageProperty(imageIndex, "Duplex.Backside");

					if (backsideofduplex != null) {
						return ((bool)backsideofduplex) && !imagefilter.ApplyBacksideOfDuplex;
					}
				}
				catch {
					/* ignore */
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Property names are built from processingTarget. A "Folder" pass with a barcode filter
		/// that finds X then Y writes Folder.Text = Y, Folder.Barcode.Text = X,
		/// Folder.Barcode.00.Text = X and Folder.Barcode.01.Text = Y; OCR follows the same pattern
		/// with .OCR.
		/// </summary>
		private void DoFilter(IImageFilterSetting filterSetting, IImageFilter filter, int imageIndex, string processingTarget, bool isSeparator) {
			try {
				filter.ProcessImage((Bitmap)imageDatabase.GetImage(imageIndex));

			}
			catch (Exception) {
				return;
			}

			int barcodeIndex = 0;

			for (int j = 0; j < filter.PropertyCount; j++) {
				IImageProperty imageproperty = filter.GetProperty(j);
				object objresult = imageproperty.GetData("Text");

				// Only non-null string results count; other results neither mark the page nor
				// advance barcodeIndex.
				if (objresult != null && objresult is string) {
					// A page becomes a separator only in the folder pass, and only when it yielded
					// at least one text.
					if (isSeparator) {
						this.imageDatabase.SetImageProperty(imageIndex, "IsSeparator", true);
					}

					this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", objresult);

					if (filterSetting is BarcodeFilterSetting) {
						if (barcodeIndex == 0) {
							this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Barcode.Text", objresult);
						}
						this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Barcode." + barcodeIndex.ToString("D2") + ".Text", objresult);
						barcodeIndex++;
					}
					if (filterSetting is OcrFilterSetting) {
						if (barcodeIndex == 0) {
							this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".OCR.Text", objresult);
						}
						this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".OCR." + barcodeIndex.ToString("D2") + ".Text", objresult);
						barcodeIndex++;
					}
				}
			}
		}

		public event ProgressChangedEventHandler ProgressChanged;
	}
}
