/*
 * Turns a list of scanned page images into output files through an encoder loaded from a plugin
 * assembly, and names every output file from a template. Save walks the pages in order and cuts
 * the job into separate encoder runs at separator pages, or after MultiPageMax pages for PDF and
 * multi-page TIFF. It copies each page's barcode and OCR text into a nested name generator, keyed
 * by the page's position in the current run. The generator renders the template, steps a
 * per-folder counter past existing files, and asks the caller or a dialog how to proceed when the
 * counter runs out; it then records the name chosen for each page. Encoder progress is rescaled
 * into a whole-job percentage, and after all runs are written a CSV line per source page records
 * its flags, texts, time and output file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Mivolix.Imaging.IO;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using DocumentCaptureCore;
using DocumentCapture.Core;

namespace DocumentCapture
{
    public class FileEncodeManager :IFileNameStore
    {
        /// <summary>
        /// Raised with a 0 to 100 percentage, both when a run is written and, through
        /// encoder_ProgressChanged, while an encoder is working.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Largest number of pages gathered into one PDF or multi-page TIFF run; reaching it forces
        /// a save before the next page is added.
        /// </summary>
        public const int MultiPageMax = 999;

        /// <summary>
        /// Set once in the constructor from the plugin assembly, and stays null if that assembly or
        /// its factory type cannot be loaded.
        /// </summary>
        private IFileEncoderFactory factory;

        /// <summary>
        /// Pages in the order they were added; Save and the CSV log both index this list, so a
        /// page's position here is its page number in the log minus one.
        /// </summary>
        private List<IImageFile> sources = new List<IImageFile>();
        /// <summary>
        /// Used as a set: only the keys matter and AddFileName skips duplicates, so each path
        /// appears once in ResultFiles.
        /// </summary>
        private Dictionary<string, string> fileNames = new Dictionary<string, string>();

        /// <summary>
        /// Yields lazily from the live dictionary, so adding names while enumerating makes the
        /// enumeration throw InvalidOperationException.
        /// </summary>
        public IEnumerable<string> ResultFiles
        {
            get
            {
                foreach (string fileName in fileNames.Keys)
                {
                    yield return fileName;
                }
            }
        }

        /// <summary>
        /// Fraction of the job, 0 to 1, that will be reached once the page now being handled is
        /// done; the upper end of the window that encoder progress is mapped into.
        /// </summary>
        private double totalProgress = 0.0;
        /// <summary>
        /// Fraction of the job already written by earlier runs; the lower end of that window, reset
        /// to 0 at the start of each Save.
        /// </summary>
        private double prevProgress = 0.0;

        public FileEncodeManager()
        {
            InitializeEncoderFactory();

            // The project number 0 is formatted to four digits, so the key ends in 0000; each
            // encoder receives this value as its "RegistryBase" property.
            this.SaveRegistryRoot = "Software\\Mivolix\\Document Capture\\CustomProject" + 0.ToString("D4");
        }

        private string _saveRegistryRoot;
        public string SaveRegistryRoot
        {
            get { return _saveRegistryRoot; }
            set { _saveRegistryRoot = value; }
        }

        /// <summary>
        /// Holds the naming state for one Save call: per-page texts supplied by Save, the last
        /// counter value used in each folder, the rule chosen for counter overflow, and the name
        /// given to each source page. SetupNamingEngine builds a new instance per Save, so this
        /// state does not carry over between calls.
        /// </summary>
        class FileNameGenerator : IFileNameGenerator
        {
            /// <summary>
            /// Maps a folder path to the last counter value given out in it, so later names in the
            /// same folder continue upward instead of reusing lower numbers.
            /// </summary>
            public Dictionary<string, int> directoryCounter = new Dictionary<string, int>();

            /// <summary>
            /// Bumped on every CreateFileName call and on every probe past an existing file; only
            /// the fallback "img" names read it.
            /// </summary>
            private int index = 0;

            /// <summary>
            /// Texts for the current run, keyed first by the page's position within the run and
            /// then by property name such as "File.OCR.Text".
            /// </summary>
            private Dictionary<int, Dictionary<string, object>> pageInfoList = new Dictionary<int, Dictionary<string, object>>();

            /// <summary>
            /// Folder-level texts persist from the page that last supplied them until
            /// ClearPageInfo, so pages without their own folder text keep the previous folder.
            /// </summary>
            private string barcodeFolderText = string.Empty;
            private string ocrFolderText = string.Empty;

            /// <summary>
            /// Keyed by source page index, with the full output path plus extension as the value;
            /// GetPageFileName reads it back for the CSV log.
            /// </summary>
            private Dictionary<int, string> nameDict = new Dictionary<int, string>();

            #region IFileNameGenerator Members

            public string BaseDirectory { get; set; }
            public int FileBaseIndex { get; set; }
            public SaveFormat Format { get; set; }
            public FileNamingScheme NamingScheme { get; set; }
            public int PageIndexOffset { get; set; }

            public event FileNameRequiredDelegate FileNameRequired;

            /// <summary>
            /// Chosen the first time a name clash cannot be settled by the counter, then reused for
            /// every later clash in this generator without asking again.
            /// </summary>
            private FileNameCreationMode creationMode = FileNameCreationMode.None;

            /// <summary>
            /// Called after each run is saved, so texts keyed by run position do not leak into the
            /// next run, which restarts its positions at 0.
            /// </summary>
            public void ClearPageInfo()
            {
                pageInfoList = new Dictionary<int, Dictionary<string, object>>();

                //folderテキストのクリア
                barcodeFolderText = string.Empty;
                ocrFolderText = string.Empty;
            }

            /// <summary>
            /// Returns the path without extension for the encoder to write, or an empty string when
            /// this page must not be saved. That happens when the DontSave rule applies, when the
            /// path falls outside BaseDirectory, or when any step throws.
            /// </summary>
            public string CreateFileName(int pageIndex)
            {
                index++;

                // Without a template, every call gets a sequential name; the first call gives
                // BaseDirectory\img1.
                if (NamingScheme != null)
                {
                    UpdateNamingScheme(pageIndex);
                    try
                    {
                        //計算してみて、ファイル名を設定
                        //その際重複チェックも行う
                        string fileName = this.FindNewFileName();
                        // An empty name comes from the DontSave rule or from a failed overflow
                        // search, and is passed on as "do not save".
                        if (string.IsNullOrEmpty(fileName))
                        {
                            return string.Empty;
                        }

                        string path = Path.Combine(BaseDirectory, fileName);
                        // Characters that the system ANSI code page cannot hold become "_" here,
                        // so the checks and folder creation below use the same path the file will
                        // get.
                        path = GetSafeEncodedStringForACP(path);
                        // A name whose text parts contain ".." or a rooted path can resolve
                        // outside the save folder; such names are refused rather than created.
                        if (!IsUnderBaseDirectory(path))
                        {
                            return string.Empty;
                        }
                        // Template items marked as directories produce sub-folders, and these must
                        // exist before the encoder writes into them.
                        string pathToCreate = Path.GetDirectoryName(path);
                        if (!Directory.Exists(pathToCreate))
                        {
                            Directory.CreateDirectory(pathToCreate);
                        }

                        // The key turns the run-relative page number back into a source index:
                        // FileBaseIndex is the source index where this run's chunk began, and
                        // PageIndexOffset is the number of deleted separator pages in it. For
                        // example, a deleted separator at source 5 gives FileBaseIndex 5 and
                        // offset 1, so page 0 of the run is recorded as source 6.
                        this.nameDict[pageIndex + FileBaseIndex + PageIndexOffset] = path + SaveSetting.GetFileExtension(Format);
                        return path;
                    }
                    catch (Exception)
                    {
                        // Any failure, including folder creation, leaves this page unsaved instead
                        // of stopping the job.
                        return String.Empty;
                    }
                }
                else
                {
                    return Path.Combine(BaseDirectory, "img" + index.ToString());
                }
            }

            /// <summary>
            /// pathがBaseDirectory以下に収まっているかどうかを判定する
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            private bool IsUnderBaseDirectory(string path)
            {
                // An empty BaseDirectory is treated as the current working folder.
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(BaseDirectory) ? "." : BaseDirectory);
                // Ending the base with exactly one separator makes the prefix test match whole
                // folder names: base C:\Scan becomes C:\Scan\, so C:\Scan\a.pdf passes while
                // C:\Scan2\a.pdf does not.
                baseFull = baseFull.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // GetFullPath has already resolved any ".." segments, and the comparison ignores
                // case, as Windows paths do.
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// IE9版.
            /// path文字列をwindowsデフォルトのエンコード方式一致するように正規化する. fallbackは"_". 英語版windows7だとPathSearchSize.PC24-OCR(3.4)-2011-04-05-16-28-09となる
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            private static string GetSafeEncodedStringForACP(string path)
            {
                try
                {
                    // Code page 0 asks for the system default ANSI code page, and the replacement
                    // fallback swaps each unmappable character for "_" instead of throwing.
                    Encoding enc = Encoding.GetEncoding(0, new EncoderReplacementFallback("_"), DecoderFallback.ReplacementFallback);
                    byte[] bytes = enc.GetBytes(path);
                    // The byte round trip leaves representable characters unchanged, so only the
                    // replaced ones differ from the input.
                    path = enc.GetString(bytes);
                }
                catch (EncoderFallbackException)
                {
                }

                return path;
            }

            /// <summary>
            /// 新しいファイル名を計算する. 
            /// 
            /// 具体的にはNamingSchemeオブジェクトに含まれる、CounterCharacterItemからファイル名に使用するカウンター値を決定し有効なファイル名となるようにする
            /// 有効なファイル名とは、BaseDirectory(格納先のベースディレクトリ)以下に、NamingSchemeで定義された名前から作成したファイル名が存在しない状態のこと
            /// </summary>
            private string FindNewFileName()
            {
                // The extension is needed for the existence checks, because the rendered template
                // has none.
                string extenstion = SaveSetting.GetFileExtension(this.Format);

                CounterCharacterNamingItem counter = null;
                // When several non-directory counters exist, the last one in the template is the
                // one that gets stepped.
                for (int i = 0; i < NamingScheme.Count; i++)
                {
                    INamingSchemeItem item = NamingScheme.GetItem(i);
                    if (item is CounterCharacterNamingItem && !item.IsDirectory)
                    {
                        counter = (CounterCharacterNamingItem)item;
                    }

                    // File-level date items are switched to the current time here, before the name
                    // is rendered below.
                    if (item is DateTimeCharacterNamingItem && !item.IsDirectory)
                    {
                        ((DateTimeCharacterNamingItem)item).UseCurrentTime = true;
                    }
                }

                bool bCounterOverflow = false;

                // This rendering is the name to check when there is no counter;
                // FindNewFileNameWithCounter renders again after setting the counter.
                string name = NamingScheme.ToString();

                if (counter != null)
                {
                    // True means every counter value tried was taken, which leaves the clash to
                    // the overflow rules below.
                    bCounterOverflow = FindNewFileNameWithCounter(extenstion, counter, ref name);
                }
                else
                {
                    // Without a counter the plain name is the only candidate, so any existing file
                    // at that path counts as an overflow.
                    string path = Path.Combine(BaseDirectory, name + extenstion);
                    bCounterOverflow = File.Exists(path);
                }

                //カウンターのオーバーフローが発生しているでかつ
                //オーバーフローに対する固定ルールが存在しない場合
                if (bCounterOverflow && creationMode == FileNameCreationMode.None)
                {
                    // The dialog is created in both branches but shown only when no
                    // FileNameRequired handler is attached, so a handler's answer takes priority.
                    // If the dialog is cancelled, creationMode stays None, none of the rules below
                    // applies, the clashing name is returned as it is, and the next clash asks
                    // again.
                    using (FileNamePromptForm dlg = new FileNamePromptForm())
                    {
                        if (FileNameRequired != null)
                        {
                            creationMode = FileNameRequired();
                        }
                        else
                        {
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                creationMode = dlg.Mode;
                            }
                        }
                    }
                }

                //取得したルールにしたがって、ファイルを保存しない. ファイル名は作成しない
                if (bCounterOverflow && creationMode == FileNameCreationMode.DontSave)
                {
                    // DontSave yields an empty name, which CreateFileName passes on as "skip this
                    // page".
                    return string.Empty;
                }

                if (bCounterOverflow && creationMode == FileNameCreationMode.Counter)
                {
                    if (counter != null)
                    {
                        // Pins the main counter at its largest value for its digit count (3 digits
                        // give 999), so the name keeps that value while a suffix counter settles
                        // the clash.
                        counter.Counter = (int)Math.Pow(10, counter.NumberOfDigit) - 1;
                    }

                    try
                    {
                        // The search throws once the suffix counter runs out; that is handled as
                        // "do not save" for this page, with no retry.
                        name = FineNewOverflowName(extenstion, name);
                    }
                    catch (Exception) //ファイル作成の再試行は行わない
                    {
                        return string.Empty;
                    }
                }

                //カウンターのオーバーフローが発生しているでかつ
                //オーバーフローの固定ルールに「上書き」が選択されている場合
                if (bCounterOverflow && creationMode == FileNameCreationMode.Overwrite)
                {
                    // Overwrite takes the next counter value for the folder without any existence
                    // check, so the returned name may be one that already exists.
                    name = CreateOverwriteFileName(counter, name);
                }

                return name;
            }

            /// <summary>
            /// オーバーライト設定の時にファイル名を作る
            /// </summary>
            /// <param name="counter"></param>
            /// <param name="name"></param>
            /// <returns></returns>
            private string CreateOverwriteFileName(CounterCharacterNamingItem counter, string name)
            {
                // Without a counter, the scheme is rendered unchanged and gives the same clashing
                // name.
                if (counter != null)
                {
                    String overwriteFileName = Path.Combine(this.BaseDirectory, name);
                    string key = Path.GetDirectoryName(overwriteFileName);
                    if (this.directoryCounter.ContainsKey(key))
                    {
                        counter.Counter = this.directoryCounter[key];
                    }
                    else
                    {
                        // When the folder has no record, the count starts from StartNumber and is
                        // still incremented below, so StartNumber 1 gives 2 on first use.
                        counter.Counter = counter.StartNumber;
                    }

                    counter.Counter++;
                    // Recorded so that the next Overwrite name in this folder is one higher.
                    this.directoryCounter[key] = counter.Counter;
                }

                name = NamingScheme.ToString();

                return name;
            }

            /// <summary>
            /// カウンターが桁あふれを起こしているが、補正する固定ルールが無い場合の名前付け計算
            /// </summary>
            /// <param name="extenstion"></param>
            /// <param name="name"></param>
            private string FineNewOverflowName(string extenstion, string name)
            {
                //カウンターのオーバーフローを防ぐための桁数を補充する
                CounterCharacterNamingItem fixCounter = new CounterCharacterNamingItem(4, 1);
                // A second scheme is built from the template with "_" and a separate counter added
                // at its end, so the clashing name gains an extra number while the main counter
                // stays fixed.
                FileNamingScheme namingScheme2 = new FileNamingScheme(NamingScheme);
                FixedStringCharacterNamingItem separator = new FixedStringCharacterNamingItem("_", false, false);
                namingScheme2.Add(separator);
                namingScheme2.Add(fixCounter);

                name = namingScheme2.ToString();
                string path = System.IO.Path.Combine(BaseDirectory, name);
                string fileName = path + extenstion;

                int counterCount = 0;
                // Each existing file steps the suffix counter by one and renders the name again;
                // after fixCounter.Max probes the search gives up by throwing.
                while (System.IO.File.Exists(fileName))
                {
                    index++;
                    counterCount++;
                    if (counterCount >= fixCounter.Max)
                    {
                        throw new IndexOutOfRangeException();
                    }

                    fixCounter.Counter = fixCounter.Counter + 1;
                    name = namingScheme2.ToString();
                    fileName = BaseDirectory + System.IO.Path.DirectorySeparatorChar + name + extenstion;
                }

                return name;
            }

            /// <summary>
            /// カウンター調整によるファイル名の作成
            /// </summary>
            /// <param name="extenstion"></param>
            /// <param name="counter"></param>
            /// <param name="name"></param>
            private bool FindNewFileNameWithCounter(string extenstion
                , CounterCharacterNamingItem counter
                , ref string name)
            {
                bool counterOverflow = false;
                string path = Path.Combine(BaseDirectory, name);

                //ファイル保存ディレクトリごとのカウンタ値を記録し、原則継続して増加させるようにする
                //原則継続させるのは、直前の保存ファイル名はPC24-2011-03-15-11-01-002だった場合、PC24-2011-03-15-11-01-001は作成しないため
                //これは現実的でないという判断
                //現在の最大値を超えた場合、カウンタを初期値に戻して集計する。この時、BaseDir＋counter最大値１を最終カウント値として記録する
                //カウンタを初期値に戻した時、戻した値に対応するフォルダが存在しない場合、counterの最大値に達した場合はファイル作成不可能と判断しオーバーフロー時の固定ルールに処理を委ねる
                string key = Path.GetDirectoryName(path);
                // The folder that the rendered name falls in is the key for directoryCounter. A
                // folder seen before continues one past its recorded value, so a record of 7 tries
                // 8 first; a new folder starts at StartNumber.
                if (this.directoryCounter.ContainsKey(key))
                {
                    counter.Counter = this.directoryCounter[key];
                    counter.Counter++;
                }
                else
                {
                    counter.Counter = counter.StartNumber;
                }

                name = NamingScheme.ToString();
                path = Path.Combine(BaseDirectory, name);
                string fileName = path + extenstion;

                int counterCount = 0;
                // Probes upward one value at a time while a file with that name exists. With a
                // record of 7 and files for 8 and 9 already present, it tries 8 and 9, then
                // settles on 10.
                while (File.Exists(fileName))
                {
                    index++;
                    counterCount++;
                    // After counter.Max probes the search stops and reports overflow, and the
                    // folder's record is set to counter.Max.
                    if (counterCount >= counter.Max)
                    {
                        //オーバーフローの固定ルールが存在する場合はここからは処理しない. 現在の値をマックスを記録しreturnする
                        counterOverflow = true;
                        directoryCounter[key] = counter.Max;
                        break;
                    }

                    counter.Counter = counter.Counter + 1;
                    name = NamingScheme.ToString();
                    fileName = BaseDirectory + System.IO.Path.DirectorySeparatorChar + name + extenstion;
                }

                // Only a successful search stores the value found, so the next name in this folder
                // starts one above it.
                if (!counterOverflow)
                {
                    directoryCounter[key] = counter.Counter;
                }
                return counterOverflow;
            }

            /// <summary>
            /// ページの情報を求め、更新
            /// </summary>
            /// <param name="pageIndex"></param>
            private void UpdateNamingScheme(int pageIndex)
            {
                string ocrText = string.Empty;
                string barcodeText = string.Empty;

                //フォルダ情報を更新する
                UpdateFolderNaming(pageIndex);

                Dictionary<string, object> namingDictionaly = null;
                // File-level texts are looked up at the run position shifted by PageIndexOffset,
                // which skips a deleted separator stored at position 0. Folder texts are read at
                // the unshifted position, so the separator's folder text is still found.
                if (pageInfoList.ContainsKey(pageIndex + this.PageIndexOffset))
                {
                    namingDictionaly = pageInfoList[pageIndex + this.PageIndexOffset];
                }

                if (namingDictionaly != null)
                {
                    if (namingDictionaly.ContainsKey("File.Barcode.Text"))
                    {
                        barcodeText = (string)namingDictionaly["File.Barcode.Text"];
                    }
                    if (namingDictionaly.ContainsKey("File.OCR.Text"))
                    {
                        ocrText = (string)namingDictionaly["File.OCR.Text"];
                    }
                }

                //該当するファイル・フォルダ名を更新する
                for (int i = 0; i < NamingScheme.Count; i++)
                {
                    INamingSchemeItem item = NamingScheme.GetItem(i);

                    // Directory items keep their previous text when no folder text is known, while
                    // file items always take this page's text, which is empty when the page
                    // supplied none.
                    if (item is BarcodeCharacterNamingItem)
                    {
                        BarcodeCharacterNamingItem barcodeItem = (BarcodeCharacterNamingItem)item;
                        if (barcodeItem.IsDirectory && !string.IsNullOrEmpty(this.barcodeFolderText))
                        {
                            barcodeItem.SetText(this.barcodeFolderText);
                        }

                        if (!barcodeItem.IsDirectory)
                        {
                            barcodeItem.SetText(barcodeText);
                        }
                    }
                    if (item is OcrCharacterNamingItem)
                    {
                        OcrCharacterNamingItem ocrItem = (OcrCharacterNamingItem)item;
                        if (ocrItem.IsDirectory && !string.IsNullOrEmpty(this.ocrFolderText))
                        {
                            ocrItem.SetText(this.ocrFolderText);
                        }

                        if (!ocrItem.IsDirectory)
                        {
                            ocrItem.SetText(ocrText);
                        }
                    }
                }
            }

            /// <summary>
            /// ページの情報を求め、更新
            /// </summary>
            /// <param name="pageIndex"></param>
            private void UpdateFolderNaming(int pageIndex)
            {
                Dictionary<string, object> namingDictionaly = null;
                // Uses the raw position, so when a deleted separator sits at position 0, the
                // folder text for run page 0 comes from that separator.
                if (pageInfoList.ContainsKey(pageIndex))
                {
                    namingDictionaly = pageInfoList[pageIndex];
                }

                if (namingDictionaly != null)
                {
                    if (namingDictionaly.ContainsKey("Folder.Barcode.Text"))
                    {
                        this.barcodeFolderText = (string)namingDictionaly["Folder.Barcode.Text"];
                    }
                    if (namingDictionaly.ContainsKey("Folder.OCR.Text"))
                    {
                        this.ocrFolderText = (string)namingDictionaly["Folder.OCR.Text"];
                    }
                }
            }

            #endregion

            #region IFileNameGenerator Members


            internal void SetValue(int pageIndex, string key, object value)
            {
                // Creates the inner dictionary on first use; a repeated key for the same position
                // overwrites the earlier value.
                if (!pageInfoList.ContainsKey(pageIndex))
                {
                    pageInfoList[pageIndex] = new Dictionary<string, object>();
                }

                pageInfoList[pageIndex][key] = value;
            }

            #endregion

            /// <summary>
            /// Returns the name recorded for fileIndex, or else the one recorded for the nearest
            /// lower index. With names at 0 and 3, index 2 gets the name of 0; with nothing at or
            /// below it, the result is empty.
            /// </summary>
            internal string GetPageFileName(int fileIndex, int max)
            {
                string name;
                if (nameDict.ContainsKey(fileIndex))
                {
                    name = nameDict[fileIndex];
                }
                else
                {
                    for (int i = fileIndex; i >= 0; i--)
                    {
                        if (nameDict.ContainsKey(i))
                        {
                            return nameDict[i];
                        }
                    }

                    name = string.Empty;
                }

                return name;
            }
        }

        /// <summary>
        /// 省スペース型CSVロガー
        /// </summary>
        internal class Logger : IDisposable
        {
            /// <summary>
            /// ログを書き出すファイル名
            /// </summary>
            private const string DefaultFileName = "savelog.csv";

            private StreamWriter sw = null;

            /// <summary>
            /// Opens one log for the whole job. It goes in the save folder by default, or in the
            /// custom folder when LogLocationMode is not 0, and uses the file name from settings or
            /// savelog.csv.
            /// </summary>
            public Logger(SaveSetting setting)
            {
                //保存場所
                string folder = setting.GetSaveFolder();

                //設定値を読み込む
                AppGlobalSettings.LoadFromXmlFile();

                // Global settings are reread from their XML file just before this check, so
                // changes made since the last save take effect.
                if (AppGlobalSettings.Instance.LogLocationMode != 0)
                {
                    folder = AppGlobalSettings.Instance.CustomLogFolder;
                    if (!Directory.Exists(folder))
                    {
                        try
                        {
                            Directory.CreateDirectory(folder);
                        }
                        catch (IOException)
                        {
                            // Only an IOException during folder creation falls back to the save
                            // folder; other exceptions, such as UnauthorizedAccessException, reach
                            // the caller.
                            folder = setting.GetSaveFolder();
                        }
                    }
                }

                //ファイル名
                string name = DefaultFileName;
                if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.LogFileName))
                {
                    name = AppGlobalSettings.Instance.LogFileName;
                }

                // When logging is off, or the file cannot be opened, sw stays null and Write and
                // Close do nothing.
                if (AppGlobalSettings.Instance.ShouldOutputLog)
                {
                    try
                    {
                        // Overwrites any earlier log of the same name and writes UTF-16 text.
                        sw = new StreamWriter(Path.Combine(folder, name), false, Encoding.Unicode);
                    }
                    catch (IOException)
                    {
                        //ログ出力失敗は無視する
                    }
                }
            }

            public void Write(string text)
            {
                if (sw != null)
                {
                    sw.WriteLine(text);
                }
            }

            public void Close()
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            public void Dispose()
            {
                Close();
            }
        }

        /// <summary>
        /// ファイル形式のリストの内容に従って保存する.
        /// パワーポイント/ワード/コンポジット印刷の各バッチ処理に適用される
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="fileNameRequired">
        /// コンポジットで作成されるファイル名のテンプレートはすべて同名称であるため、
        /// 終了処理が行われるまで実際に作成したファイル名が不明.
        /// したがってカウンター満了のタイミングはこの関数からコールバックで外部にゆだねるほか無い
        /// </param>
        public void Save(SaveSetting setting, FileNameRequiredDelegate fileNameRequired)
        {
            // One encoder gathers the pages of one output run; a fresh one is created after each
            // run is saved.
            IFileEncoder encoder = CreateEncoder(setting);
            FileNameGenerator fgn = SetupNamingEngine(setting);
            // Whenever a name clash needs a rule, the caller's handler is asked before the dialog.
            fgn.FileNameRequired += fileNameRequired;
            int fileIndex = 0;

            int pageIndex = 0;
            int restPages = 0;

            prevProgress = 0.0;

            // pageIndex counts the separator pages dropped from the current run and becomes
            // PageIndexOffset. restPages counts every page in the current run, dropped ones
            // included, and is the position under which page texts are stored.
            while (fileIndex < sources.Count)
            {
                totalProgress = (double)(fileIndex + 1) / sources.Count;

                bool isSeparator = false;
                // A page is a separator only when its "IsSeparator" property is a bool set to true
                // and job separation is on.
                object o = sources[fileIndex].GetProperty("IsSeparator");
                if (o != null
                    && o is bool
                    && setting.JobSeparationSettings.UseJobSeparation)
                {
                    if ((bool)o)
                    {
                        isSeparator = true;
                        // A separator first closes the run gathered so far, if there is one; it
                        // then becomes position 0 of the new run.
                        if (restPages > 0)
                        {
                            // The run being closed is given the number of its dropped separators
                            // as its offset.
                            fgn.PageIndexOffset = pageIndex;
                            DoSave(encoder, fgn, fileIndex);

                            // The next run needs a fresh encoder; the one just saved is not
                            // reused.
                            encoder = CreateEncoder(setting);
                            if (ProgressChanged != null)
                            {
                                // Reports the share of pages handled before this one, so a
                                // separator at index 40 of 100 reports 40.
                                int progress = fileIndex * 100 / sources.Count;
                                Debug.WriteLine(progress);
                                ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
                            }

                            restPages = 0;
                            pageIndex = 0;
                        }
                    }
                }
                else if (IsMultiPageMax(setting, restPages)) //最大ページ数を超えている場合
                {
                    // For PDF and multi-page TIFF, a run that already holds MultiPageMax pages is
                    // saved before this page is added, so page 1000 starts a new file. Separator
                    // pages take the branch above instead of this check.
                    fgn.PageIndexOffset = pageIndex;
                    DoSave(encoder, fgn, fileIndex);

                    encoder = CreateEncoder(setting);
                    if (ProgressChanged != null)
                    {
                        int progress = fileIndex * 100 / sources.Count;
                        Debug.WriteLine(progress);
                        ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
                    }

                    pageIndex = 0;
                    restPages = 0;
                }

                // A separator marked for deletion is not given to the encoder, but restPages still
                // counts it and its texts are still stored, so pageIndex records the gap that the
                // name generator must skip.
                if (setting.JobSeparationSettings.UseJobSeparation
                    && setting.JobSeparationSettings.DeleteSeparatorPage
                    && isSeparator)
                {
                    //ジョブ分割ページは消すように設定されている場合、出力に加えないでスキップ
                    pageIndex++;
                }
                else
                {
                    encoder.AddFile(sources[fileIndex]);
                }

                //ファイルごとの情報を渡す
                for (int i = 0; i < 4; i++)
                {
                    // Texts are stored under the page's run position (restPages) before it is
                    // incremented, so the first page of a run is position 0; only string values
                    // are copied.
                    UpdateKey(fgn, fileIndex, restPages, "Folder.Barcode." + i.ToString("D2") + ".Text");
                }
                UpdateKey(fgn, fileIndex, restPages, "Folder.Barcode.Text");
                UpdateKey(fgn, fileIndex, restPages, "Folder.OCR.Text");

                for (int i = 0; i < 4; i++)
                {
                    UpdateKey(fgn, fileIndex, restPages, "File.Barcode." + i.ToString("D2") + ".Text");
                }
                UpdateKey(fgn, fileIndex, restPages, "File.Barcode.Text");
                UpdateKey(fgn, fileIndex, restPages, "File.OCR.Text");

                restPages++;
                fileIndex++;
            }

            // The last run is saved directly rather than through DoSave, so the naming state is
            // not advanced or cleared afterwards.
            if (restPages > 0)
            {
                fgn.PageIndexOffset = pageIndex;
                encoder.Save(fgn, this);

                if (ProgressChanged != null)
                {
                    int progress = fileIndex * 100 / sources.Count;
                    Debug.WriteLine(progress);
                    ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
                }
            }

            // The log is written only after every run, because the output names come from what the
            // generator recorded during the saves.
            OutputCSVLog(setting, fgn);
        }

        /// <summary>
        /// 1回のSaveでページ数ぶんだけファイルを保存する. フォーマットがミュータイプ以外だと常に0判定
        /// false: 今のrestPages数で最大ページ数に達していないためまだ保存しない方が良い
        /// true : 今は1ページの保存動作を行っておくべき
        /// </summary>
        /// <returns></returns>
        private bool IsMultiPageMax(SaveSetting setting, int pageIndex)
        {
            // True when the run already holds MultiPageMax or more pages and the format puts many
            // pages in one file; the argument passed in is restPages. Other formats never trigger
            // a split here.
            return (setting.Format == SaveFormat.PDF
                || setting.Format == SaveFormat.MultiTiff) && !(pageIndex < MultiPageMax);
        }

        /// <summary>
        /// メイン保存処理
        /// </summary>
        /// <param name="encoder"></param>
        /// <param name="fgn"></param>
        /// <param name="fileIndex"></param>
        private void DoSave(IFileEncoder encoder, FileNameGenerator fgn, int fileIndex)
        {
            var sw = new Stopwatch();
            sw.Start();
            // The manager is passed as the IFileNameStore, and its AddFileName is how names get
            // into ResultFiles.
            encoder.Save(fgn, this);
            sw.Stop();
            Debug.WriteLine("Saving... Ellapsed:" + sw.ElapsedMilliseconds); 

            // Must come after the save, because it advances folder counters and dates and clears
            // file texts for the next run.
            UpdateNamingScheme(fgn);

            //ファイルを保存し終わったので改めて情報を消し、jobStartIndexを更新
            fgn.ClearPageInfo();
            // The next run's chunk starts at this source index, which CreateFileName adds to run
            // positions; a separator at index 12 makes the next run's position 0 map to source 12.
            fgn.FileBaseIndex = fileIndex;
            // Everything before this page now counts as written, so the next run's encoder
            // progress starts from here.
            prevProgress = (double)fileIndex / sources.Count;
        }

        /// <summary>
        /// CSVログを作る
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="fng"></param>
        private void OutputCSVLog(SaveSetting setting, FileNameGenerator fng)
        {
            // Disposing the logger closes the file even if writing a line throws.
            using (Logger log = new Logger(setting))
            {
                int fileIndex = 0;
                log.Write(
                    "Page,IsSeparator,IsDeleted,SeparatorBarcode0,SeparatorBarcode1,SeparatorBarcode2,SeparatorBarcode3,SeparatorOCR,FileBarcode0,FileBarcode1,FileBarcode2,FileBarcode3,FileOCR,Date,OutputFile");

                // Writes one line per source page, deleted separators included; for those, the
                // output file column is left empty.
                while (fileIndex < sources.Count)
                {
                    bool isSeparator = false;
                    bool isDeleted = false;
                    object o = sources[fileIndex].GetProperty("IsSeparator");
                    if (o != null
                        && o is bool
                        && setting.JobSeparationSettings.UseJobSeparation)
                    {
                        if ((bool)o)
                        {
                            isSeparator = true;
                        }
                    }

                    if (setting.JobSeparationSettings.UseJobSeparation
                        && setting.JobSeparationSettings.DeleteSeparatorPage
                        && isSeparator)
                    {
                        isDeleted = true;
                    }

                    WriteLog(log, fileIndex, isSeparator, isDeleted, fng.GetPageFileName(fileIndex, sources.Count));

                    fileIndex++;
                }
            }
        }

        /// <summary>
        /// CSVログの作成処理本体
        /// </summary>
        /// <param name="log"></param>
        /// <param name="fileIndex"></param>
        /// <param name="isSeparator"></param>
        /// <param name="isDeleted"></param>
        /// <param name="fileName"></param>
        private void WriteLog(Logger log, int fileIndex, bool isSeparator, bool isDeleted, string fileName)
        {
            // Every field is wrapped in double quotes, and the page number is 1-based, so index 0
            // is written as "1".
            StringBuilder line = new StringBuilder(
                "\"" + (fileIndex + 1).ToString() + "\",\"" + isSeparator.ToString() + "\",");
            line.Append("\"" + isDeleted.ToString() + "\",");

            for (int i = 0; i < 4; i++)
            {
                // Each property yields a quoted field followed by a comma, or a lone comma when
                // the value is missing, so the column count stays the same.
                line.Append(GetCSVFormatedProperty(fileIndex, "Folder.Barcode." + i.ToString("D2") + ".Text"));
            }
            line.Append(GetCSVFormatedProperty(fileIndex, "Folder.OCR.Text"));

            for (int i = 0; i < 4; i++)
            {
                line.Append(GetCSVFormatedProperty(fileIndex, "File.Barcode." + i.ToString("D2") + ".Text"));
            }

            line.Append(GetCSVFormatedProperty(fileIndex, "File.OCR.Text"));

            DateTime time = DateTime.Now;
            // The time is taken when the line is written, and K adds the local offset, for example
            // +09:00.
            line.Append("\"" + time.ToString("yyyy-MM-ddTHH:mm:ssK") + "\",");

            // For deleted separators the line ends after the date field's comma.
            if (!isDeleted)
            {
                line.Append("\"" + fileName + "\"");
            }

            log.Write(line.ToString());
        }

        /// <summary>
        /// CSVの形式で項目出力を行う.
        /// </summary>
        /// <param name="fileIndex"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        private string GetCSVFormatedProperty(int fileIndex, string prop)
        {
            prop = (string)sources[fileIndex].GetProperty(prop);

            // Missing or empty values give an empty field; any other value is quoted.
            if (string.IsNullOrEmpty(prop))
            {
                return ",";
            }
            else
            {
                return "\"" + prop.Replace("\"", "\"\"") + "\",";
            }
        }

        private void encoder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Maps the encoder's own 0 to 100 into this run's share of the job: prevProgress 0.4,
            // totalProgress 1.0 and encoder 50 give (0.6 × 50) + 40 = 70.
            int progress = (int)((totalProgress - prevProgress) * e.ProgressPercentage) + (int)(prevProgress * 100);

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(progress, null));
            }
        }

        /// <summary>
        /// 保存のタイミングを計算するため、ステップ始まりからのページ位置(pageIndex)でソースファイル「sources」のインデックスを逆引きし
        /// 対応するソースのプロパティを取得する
        /// ex)　１番目のステップを５ページ分確保しはじめた状態で、現在３ページ目を作成する場合、
        /// pageIndex＝２(0オリジン)なので、sourcesリストから逆引きして、対応するプロパティを取得する
        /// </summary>
        /// <param name="fgn">ファイル名を計算するオブジェクト</param>
        /// <param name="fileIndex">計算済みのソースファイルインデックス</param>
        /// <param name="pageIndex">計算中のページ位置</param>
        /// <param name="keyName">取得するプロパティ名</param>
        private void UpdateKey(FileNameGenerator fgn, int fileIndex, int pageIndex, string keyName)
        {
            // Out-of-range indexes, and values that are missing or not strings, are ignored, which
            // leaves any earlier value for that position untouched.
            if (fileIndex >= 0 && fileIndex < sources.Count)
            {
                object v = sources[fileIndex].GetProperty(keyName);
                if (v != null && v is string)
                {
                    fgn.SetValue(pageIndex, keyName, v);
                }
            }
        }

        /// <summary>
        /// カウンター情報を更新する.
        /// その他、ファイル命名用バーコード/OCR情報がテンプレートに定義されている場合、
        /// ファイル名をクリアしておく
        /// </summary>
        /// <param name="m_FileNameGenerator"></param>
        private static void UpdateNamingScheme(FileNameGenerator m_FileNameGenerator)
        {
            // Runs after each run is saved. It clears file-level barcode and OCR text, steps every
            // counter inside a directory fixed-string item by one, and refreshes directory date
            // items, so the directory parts of the next name can change.
            for (int i = 0; i < m_FileNameGenerator.NamingScheme.Count; i++)
            {
                INamingSchemeItem item = m_FileNameGenerator.NamingScheme.GetItem(i);

                if (item is BarcodeCharacterNamingItem && !item.IsDirectory)
                {
                    ((BarcodeCharacterNamingItem)item).SetText(string.Empty);
                }
                if (item is OcrCharacterNamingItem && !item.IsDirectory)
                {
                    ((OcrCharacterNamingItem)item).SetText(string.Empty);
                }

                if (item.IsDirectory && item is FixedStringCharacterNamingItem)
                {
                    FixedStringCharacterNamingItem d = (FixedStringCharacterNamingItem)item;
                    for (int j = 0; j < d.Count; j++)
                    {
                        if (d.GetItem(j) is CounterCharacterNamingItem)
                        {
                            CounterCharacterNamingItem cci = (CounterCharacterNamingItem)d.GetItem(j);
                            cci.Counter++;
                        }
                    }
                }

                if (item.IsDirectory && item is DateTimeCharacterNamingItem)
                {
                    ((DateTimeCharacterNamingItem)item).UpdateTime();
                }
            }
        }

        /// <summary>
        /// NamingSchuemeの内容に従ってファイル名称の重複設定/バーコード/OCRの内容設定を行い、ファイル名を作成する
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private FileNameGenerator SetupNamingEngine(SaveSetting setting)
        {
            //ファイル保存場所の基礎になるディレクトリを作成する
            FileNameGenerator fgn = new FileNameGenerator();
            fgn.Format = setting.Format;
            string saveFolder = setting.GetSaveFolder();
            fgn.BaseDirectory = saveFolder;
            fgn.NamingScheme = setting.FileNamingScheme;

            return fgn;
        }

        /// <summary>
        /// プラグインCOMオブジェクトをファイル種別から作成し、保存形式を更新して返す
        /// </summary>
        /// <param name="setting">保存処理の設定</param>
        /// <returns></returns>
        private IFileEncoder CreateEncoder(SaveSetting setting)
        {
            IFileEncoder encoder = null;
            // Formats with no case below fall back to FileType.Clipboard, the same as BMP.
            FileType fileType = GetFileType(setting.Format);

            encoder = this.factory.CreateEncoder(fileType);

            if (encoder != null)
            {
                // When the format has a settings UI, its defaults are overwritten by the stored
                // per-format values and handed to the encoder as "FormatSettings".
                IFileEncoderUI ui = this.factory.CreateEncoderUI(fileType);
                if (ui != null)
                {
                    SyncToUI(setting, ui);
                    //プロパティをOtherComponentに保管するのはトラブル回避のため
                    encoder.SetEncoderProperty("FormatSettings", ui.Settings);
                }

                // Each new encoder is wired to the progress mapper, so every run reports progress.
                encoder.ProgressChanged += new ProgressChangedEventHandler(encoder_ProgressChanged);

                //OtherComponentにプロパティを送る
                encoder.SetEncoderProperty("RegistryBase", SaveRegistryRoot);
            }

            return encoder;
        }

        /// <summary>
        /// Builds its own factory from the plugin assembly on each call, and returns null when that
        /// cannot be loaded.
        /// </summary>
        public static IFileEncoderUI CreateEncoderUI(SaveFormat format)
        {
            IFileEncoderFactory factory = CreateFactory();
            if (factory != null)
            {
                return factory.CreateEncoderUI(GetFileType(format));
            }
            else
            {
                return null;
            }
        }

        private static FileType GetFileType(SaveFormat format)
        {
            FileType fileType = FileType.Clipboard;
            switch (format)
            {
                case SaveFormat.BMP:
                    fileType = FileType.Clipboard;
                    break;
                case SaveFormat.PDF:
                    fileType = FileType.Pdf;
                    break;
                case SaveFormat.TIFF:
                    fileType = FileType.SingleTiff;
                    break;
                case SaveFormat.MultiTiff:
                    fileType = FileType.MultiTiff;
                    break;
                case SaveFormat.JPEG:
                    fileType = FileType.Jpeg;
                    break;
            }

            return fileType;
        }

        /// <summary>
        /// The order of these calls fixes the page order in the output and in the log.
        /// </summary>
        public void AddSourceFile(IImageFile imageFile)
        {
            sources.Add(imageFile);
        }

        public void AddFileName(string fileName)
        {
            if (!fileNames.ContainsKey(fileName))
            {
                fileNames.Add(fileName, string.Empty);
            }
        }

        private static IFileEncoderFactory CreateFactory()
        {
            IFileEncoderFactory factory;

            // The plugin is looked up in the folder of this assembly, not in the working folder.
            string baseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            try
            {
                // A missing file, a bad image or a missing type gives a null factory instead of an
                // exception.
                Assembly asm = Assembly.LoadFile(Path.Combine(baseFolder, "ImageEncoder.dll"));
                factory = (IFileEncoderFactory)asm.CreateInstance("Mivolix.Imaging.IO.FileEncoderFactory");
            }
            catch (IOException)
            {
                factory = null;
            }
            catch (BadImageFormatException)
            {
                factory = null;
            }
            catch (TypeLoadException)
            {
                factory = null;
            }

            return factory;
        }

        private void InitializeEncoderFactory()
        {
            this.factory = CreateFactory();
        }

        #region IFileNameStore メンバ

        /// <summary>
        /// Copies every UI setting into the save settings for the current format, stored as text.
        /// </summary>
        public static void SyncFromUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            for (int i = 0; i < encoderUI.Settings.Count; i++)
            {
                string key = encoderUI.Settings.GetKey(i);
                object o = encoderUI.Settings.GetValue(key);
                setting.FileFormatSettings.SetData(setting.Format, key, o.ToString());
            }
        }

        /// <summary>
        /// Each UI value serves as the default when nothing is stored, and the stored text is
        /// parsed back into the UI value's type. Parse failures are swallowed, which leaves the UI
        /// value unchanged, and values that are not int, bool or string are never updated.
        /// </summary>
        public static void SyncToUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            for (int i = 0; i < encoderUI.Settings.Count; i++)
            {
                string key = encoderUI.Settings.GetKey(i);
                object o = encoderUI.Settings.GetValue(key);
                string v = setting.FileFormatSettings.GetData(setting.Format, key, o.ToString());

                try
                {
                    if (o is Int32)
                    {
                        encoderUI.Settings.SetValue(key, Int32.Parse(v));
                    }
                    else if (o is Boolean)
                    {
                        encoderUI.Settings.SetValue(key, Boolean.Parse(v));
                    }
                    else if (o is String)
                    {
                        encoderUI.Settings.SetValue(key, v);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
