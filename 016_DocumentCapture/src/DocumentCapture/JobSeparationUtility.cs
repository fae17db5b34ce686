/*
 * Runs the configured folder (separator) and file recognition filters over every image in an image
 * database, stores the recognised text as per-image properties and then asks the user to confirm
 * it. ProcessFilter clears old properties and creates each filter once. For every page it runs the
 * folder filter and then the file filter through DoFilter, raising ProgressChanged after each
 * page. After the last page it hands the folder setting and then the file setting to the caller's
 * IRecognitionResultWindow, and a non-OK answer to the first stops before the second.
 * ShowFilterResultConfirmation is a static helper that builds the recognition result dialog for
 * one setting, using the same key names DoFilter writes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using Mivolix.Imaging;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
	/// <summary>
	/// ジョブ区切り用の項目
	/// </summary>
	public class JobSeparationConstants
	{
		/// <summary>
		/// ジョブ区切り設定かどうかを示すキー
		/// </summary>
		public const string SeparatorKey = "IsSeparator";
		/// <summary>
		/// ファイル名ラベルのフィルタの結果
		/// </summary>
		public const string FileKey = "File.Text";
		/// <summary>
		/// フォルダ名ラベルのフィルタの結果
		/// </summary>
		public const string FolderKey = "Folder.Text";
		/// <summary>
		/// ファイル名ラベルのバーコードフィルタの結果
		/// </summary>
		public const string FileBarcodeKey = "File.Barcode.Text";
		/// <summary>
		/// フォルダ名ラベルのバーコードフィルタの結果
		/// </summary>
		public const string FolderBarcodeKey = "Folder.Barcode.Text";
		/// <summary>
		/// ファイル名ラベルのOCRフィルタの結果
		/// </summary>
		public const string FileOCRKey = "File.OCR.Text";
		/// <summary>
		/// フォルダ名ラベルのOCRフィルタの結果
		/// </summary>
		public const string FolderOCRKey = "Folder.OCR.Text";
		/// <summary>
		/// バーコードの最大数
		/// </summary>
		public const int MaxBarcode = 4;
	}
	/// <summary>
	/// ジョブ区切りのフィルタを管理するクラス
	/// </summary>
	public class JobSeparationFilterManager
	{
		/// <summary>
		/// Database whose images are filtered and whose per-image properties receive every result;
		/// the same database is passed to the confirmation windows.
		/// </summary>
		IImageDatabase imageDatabase;
		/// <summary>
		/// ジョブ区切りフィルタ処理の進捗状況の更新イベント
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// 区切り用のフィルタの設定と通知先の画像データベースを渡して処理のクラスを初期化する
		/// </summary>
		/// <param name="dataBase">フィルタ処理結果の通知先の画像データベース</param>
		public JobSeparationFilterManager(IImageDatabase dataBase)
		{
			this.imageDatabase = dataBase;
		}
		/// <summary>
		/// 画像データベースに格納された画像をフィルタ処理します
		/// </summary>
		public DialogResult ProcessFilter(IImageFilterSetting folderFilter, IImageFilterSetting fileFilter, IRecognitionResultWindow window)
		{
			Stopwatch sw = new Stopwatch();
			// Clearing first drops properties left by an earlier run, so IsSeparator and the text
			// keys reflect only this pass; it happens before the stopwatch starts, so its time is
			// not counted.
			imageDatabase.ClearAllImageProperties();
			sw.Start();

			IImageFilter folderImageFilter = null;
			IImageFilter fileImageFilter = null;
			// Each filter is created once and reused for every page; a null setting leaves its
			// filter null, and the matching null checks in the loop keep that filter from being
			// used.
			if (fileFilter != null) 
			{
				fileImageFilter = fileFilter.CreateFilter();
			}
			if (folderFilter != null) 
			{
				folderImageFilter = folderFilter.CreateFilter();
			}
			// On each page the folder filter runs before the file filter, and both write into the
			// same page's properties.
			for (int i = 0; i < this.imageDatabase.ItemCount; i++) 
			{
				// An OutOfMemoryException or DivideByZeroException skips the rest of that page,
				// including the file filter if the folder filter threw, and the loop goes on to
				// the next page; other exception types reach the caller.
				try 
				{
					if (folderFilter != null)
					{
						this.DoFolderFilter(folderFilter, folderImageFilter, i);
					}
					
					if (fileFilter != null)
					{
						this.DoFileFilter(fileFilter, fileImageFilter, i);
					}

				} 
				catch (OutOfMemoryException) 
				{
				} 
				catch(DivideByZeroException) 
				{
				}

				// Progress is computed before the page counts as done: with 4 pages the values
				// sent are 0, 25, 50 and 75; ItemCount is at least 1 inside the loop, so the
				// division is never by zero.
				if (this.ProgressChanged != null)
				{
					this.ProgressChanged(this, 
						new ProgressChangedEventArgs((i * 100) / this.imageDatabase.ItemCount, null));
				}
			}
			sw.Stop();
			// The elapsed filtering time goes only to debug output.
			System.Diagnostics.Debug.WriteLine("Filter Process :" + sw.ElapsedMilliseconds);
			// The folder results are confirmed first; if that answer is not OK, for example a
			// cancel, the file results are never shown and that answer is returned.
			DialogResult result = ShowFolderNameConfirmation(folderFilter, imageDatabase, window, true);
			if (result != DialogResult.OK) 
			{
				return result;
			}
			result = ShowFolderNameConfirmation(fileFilter, imageDatabase, window, false);
			return result;
		}

		/// <summary>
		/// フィルタの処理結果の確認ウィンドウを表示する
		/// </summary>
		/// <param name="window">表示する親ウィンドウ</param>
		/// <param name="setting">表示するフィルタの設定</param>
		/// <param name="database">処理結果を参照する画像データベース</param>
		/// <param name="isSeparator">フィルタがジョブ間を区切る設定かどうか</param>
		public static DialogResult ShowFilterResultConfirmation(IWin32Window window, IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
		{
			DialogResult result;

			if (setting != null) 
			{
				IImageFilterSetting current = (IImageFilterSetting)setting;
				// Only a barcode or OCR setting whose ShowConfirmationDialog is set opens the
				// form; a null setting or any other setting type returns OK without showing
				// anything.
				bool showConfirmation = false;
				if (current is BarcodeFilterSetting) 
				{
					showConfirmation |= ((BarcodeFilterSetting)current).BarcodeSettings.ShowConfirmationDialog;
				}
				if (current is OcrFilterSetting)
				{
					showConfirmation |= ((OcrFilterSetting)current).OcrSettings.ShowConfirmationDialog;
				}

				if (showConfirmation)
				{
					using (ImageRecognitionResultForm form = new ImageRecognitionResultForm()) 
					{
						if (current is BarcodeFilterSetting) 
						{
							form.RecognitionMode = RecognitionMode.Barcode;
							form.BarcodeSetting = ((BarcodeFilterSetting)current).BarcodeSettings;
							// The separator flag picks the Folder key and otherwise the File key,
							// matching the property names DoFilter builds from its Folder and File
							// prefixes.
							if (isSeparator) 
							{
								form.ImageDatabaseKey = JobSeparationConstants.FolderBarcodeKey;
							} 
							else 
							{
								form.ImageDatabaseKey = JobSeparationConstants.FileBarcodeKey;
							}
							form.IsSeparator = isSeparator;
						} 
						else if (current is OcrFilterSetting) 
						{
							form.RecognitionMode = RecognitionMode.OCR;
							form.OcrSetting = ((OcrFilterSetting)current).OcrSettings;
							if (isSeparator) 
							{
								form.ImageDatabaseKey = JobSeparationConstants.FolderOCRKey;
							} 
							else 
							{
								form.ImageDatabaseKey = JobSeparationConstants.FileOCRKey;
							}
							form.IsSeparator = isSeparator;
						}
						
						form.Initialize();
						form.ImageDb = database;
						// The dialog's answer is returned unchanged, and the form is disposed when
						// the using block ends.
						result = form.ShowDialog(window);
					}
					return result;
				}
			}
			return DialogResult.OK;
		}
		/// <summary>
		/// Returns OK without asking when there is no setting or no window, so a missing window
		/// never stops processing.
		/// </summary>
		private static DialogResult ShowFolderNameConfirmation(IImageFilterSetting setting, IImageDatabase imageDatabase, IRecognitionResultWindow window, bool isSeparator)
		{
			if (setting == null) 
			{
				return DialogResult.OK;
			}
			if (window != null) 
			{
				return window.ShowConfirmation(setting, imageDatabase, isSeparator);
			}
			return DialogResult.OK;
		}

		private void DoFileFilter(IImageFilterSetting fileFilter, IImageFilter filter, int imageIndex)
		{
			this.DoFilter(fileFilter, filter, imageIndex, "File", false);
		}

		private void DoFolderFilter(IImageFilterSetting folderFilter, IImageFilter filter, int imageIndex)
		{
			this.DoFilter(folderFilter, filter, imageIndex, "Folder", true);
		}

		/// <summary>
		/// Runs one filter on one page and copies every string it reports as Text into properties
		/// named from processingTarget. For example, the folder barcode filter finding A then B
		/// gives IsSeparator true and Folder.Text B, because that key is overwritten each time.
		/// Folder.Barcode.Text keeps the first value, A, and Folder.Barcode.00.Text and
		/// Folder.Barcode.01.Text hold A and B.
		/// </summary>
		private void DoFilter(IImageFilterSetting filterSetting, IImageFilter filter, int imageIndex, string processingTarget, bool isSeparator)
		{
			try 
			{
				// Any failure while processing the image, including a failed cast to Bitmap, is
				// swallowed, and the page gets no properties from this filter.
				filter.ProcessImage((Bitmap) this.imageDatabase.GetImage(imageIndex));
			} 
			catch (Exception)
			{
				return;
			}

			int imageCount = 0;
			for (int j = 0; j < filter.PropertyCount; j++) 
			{
				IImageProperty ip = filter.GetProperty(j);
				object o = ip.GetData("Text");
				// Properties without Text data, or with non-string data, are skipped and do not
				// advance the index.
				if ((o != null) && (o is string))
				{
					// A page is marked as a separator only when the separator filter found at
					// least one string on it.
					if (isSeparator) 
					{
						this.imageDatabase.SetImageProperty(imageIndex, JobSeparationConstants.SeparatorKey, true);
					}
					this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", o);

					if (filterSetting is BarcodeFilterSetting) 
					{
						if (imageCount == 0) 
						{
							this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Barcode.Text", o);
						}
						// D2 pads the index to two digits, so the third result is stored under
						// Barcode.02.Text.
						this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Barcode." + imageCount.ToString("D2") + ".Text", o);
						imageCount++;
					}
					if (filterSetting is OcrFilterSetting)
					{
						if (imageCount == 0) 
						{
							this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".OCR.Text", o);
						}
						this.imageDatabase.SetImageProperty(imageIndex, processingTarget + ".OCR." + imageCount.ToString("D2") + ".Text", o);
						imageCount++;
					}
				}
			}
		}
	}
}
