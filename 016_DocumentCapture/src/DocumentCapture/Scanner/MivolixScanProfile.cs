/*
 * Translates between a scanner driver profile held in an IniDocument and the application's
 * ScanSetting and enum types. Reading goes through CreateFromIniDocument, which pulls integers
 * from the ScanSettings section and maps each one through a Get* converter. The Update* methods go
 * the other way: they turn application values into the profile's integers and write them into the
 * same IniDocument, which the caller then saves. The Header/Version value decides which keys some
 * settings use. Above 100, orientation lives in Rotation and blank page skip stores 1 plus a level
 * key; otherwise PageLayout and the value 2 are used. Changing paper size or feed source clears
 * the stored scan area so it is not reused for the new geometry.
 */
using System;
using DocumentCapture;
using DocumentCapture.Core;

namespace DocumentCapture.Scanner
{
    /// <summary>
    /// Epsonスキャナプロファイルを管理するクラス。
    /// </summary>
    public sealed class MivolixScanProfile
    {
        /// <summary>
        /// Section that every setting here is read from and written to; apart from Header/Version
        /// and the sections ResetMarquee deletes, nothing outside it is touched.
        /// </summary>
        private const string ScanSettingsKey = "ScanSettings";

        /// <summary>
        /// ファイル名よりEpsonScanDataを読み込んで、ScanSettingを返します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ScanSetting</returns>
        public static ScanSetting LoadMivolixScanSetting(string fileName)
        {
            // IniDocument.Load returns without reading when the file does not exist, so a missing
            // file yields a ScanSetting built entirely from the defaults below rather than an
            // exception.
            IniDocument mivolixScanDat = new IniDocument();
            mivolixScanDat.Load(fileName);
            return CreateFromIniDocument(mivolixScanDat);            
        }       

        /// <summary>
        /// Epsonプロファイルファイルより、ScanSettingを作成します。
        /// </summary>
        /// <param name="doc">プロファイル</param>
        /// <returns>ScanSetting</returns>
        public static ScanSetting CreateFromIniDocument(IniDocument doc)
        {
            // 2011.06.24 BTI-22(2) GT-F570のバージョンが高くなっているため対応
            string version = doc.GetValueAsString("Header", "Version", "100");
            // int.TryParse overwrites intVer with 0 when Version is not a number, so the 100 here
            // survives only a successful parse; a missing key gives the string "100", while
            // Version=abc ends as 0 and takes the same branch as 100.
            int intVer = 100;
            int.TryParse(version, out intVer);

            ScanSetting profile = new ScanSetting();
            profile.SaveSettings = new SaveSetting();
            // Each flag is true for any positive stored value, so both 1 and the 2 written by the
            // older branch of UpdateDefaultBlankPageSkipLevel read back as on; missing or
            // unparsable keys count as off.
            profile.BlankPageSkip = (doc.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0) > 0);
            profile.CorrectDocumentSkew = (doc.GetValueAsInt(ScanSettingsKey, "SkewCorrection", 0) > 0);
            profile.DoubleFeedDetection = (doc.GetValueAsInt(ScanSettingsKey, "DoubleFeedDetection", 0) > 0);
            profile.RemovePunchHoles = (doc.GetValueAsInt(ScanSettingsKey, "BindingHoleRemoval", 0) > 0);
            // The raw integer is cast straight to the enum; values with no matching case in
            // GetImageType come back as Color.
            profile.ImageType = GetImageType((MivolixScanImageType)doc.GetValueAsInt(ScanSettingsKey, "ImageType", 0));
            // Orientation is always Portrait here; the profile's rotation goes only into
            // InputOrientation below.
            profile.Orientation = ScanOrientation.Portrait;

            // Must stay in step with the branch in UpdateCustomOrientation so a value written
            // there is read back from the same key: Version 110 uses Rotation, while Version 100
            // or an unparsable one uses PageLayout.
            if (intVer > 100)
            {   // 2011.06.24 BTI-22(2) GT-F570のバージョンが高くなっているため対応
                // 2010.9.6 BTI-135 Rotationの値から取るように修正
                profile.InputOrientation = GetOrientation((MivolixScanRotate)doc.GetValueAsInt(ScanSettingsKey, "Rotation", 0));
            }
            else
            {
                profile.InputOrientation = GetOrientation((MivolixScanRotate)doc.GetValueAsInt(ScanSettingsKey, "PageLayout", 0));
            }

            // A missing Resolution defaults to 200, which GetResolutionIndex maps to Low; a stored
            // 400 stays 400 here and gives Custom.
            profile.Resolution = doc.GetValueAsInt(ScanSettingsKey, "Resolution", 200);
            profile.ResolutionIndex = GetResolutionIndex(profile.Resolution);
            profile.TextEnhancement = (doc.GetValueAsInt(ScanSettingsKey, "TextEnhancement", 0) > 0);
            profile.Unsharpmask = (doc.GetValueAsInt(ScanSettingsKey, "UnsharpMask", 0) > 0);
            profile.Descreening = (doc.GetValueAsInt(ScanSettingsKey, "MoireRemoval", 0) > 0);
            // Unknown source numbers fall back to DocumentSource.Auto, and unknown size presets
            // fall back to PaperSize.UserDefined in the converters.
            profile.DocumentSource = GetDocumentSource((MivolixScanDocumentSource)doc.GetValueAsInt(ScanSettingsKey, "DocumentSource", 0));
            profile.PaperSize = GetPaperSize((MivolixScanPaperSize)doc.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0));
            return profile;
        }

        /// <summary>
        /// Epsonスキャンのプロファイルのサイズから、スキャンサイズを求めます。
        /// </summary>
        /// <param name="document">ドキュメント</param>
        /// <returns>スキャンサイズ</returns>
        public static PaperSize GetPaperSize(IniDocument document)
        {
            // Reads the same key with the same default of 0 as CreateFromIniDocument, so both give
            // the same PaperSize for one document.
            return GetPaperSize((MivolixScanPaperSize)document.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0));
        }

        /// <summary>
        /// 向きを更新します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="scanOrientation">向き</param>
        public static void UpdateCustomOrientation(IniDocument iniDocument, ScanOrientation scanOrientation)
        {
            // 2011.06.24 BTI-22(2) GT-F570のバージョンが高くなっているため対応
            string version = iniDocument.GetValueAsString("Header", "Version", "100");
            int intVer = 100;
            int.TryParse(version, out intVer);

            // Same Version test as CreateFromIniDocument; only one of Rotation or PageLayout is
            // written, and the other key keeps whatever value it had.
            if (intVer > 100)
            {   // 2011.06.24 BTI-22(2) GT-F570のバージョンが高くなっているため対応
                iniDocument.SetValueAsInt(ScanSettingsKey, "Rotation", (int)GetMivolixScanOrientation(scanOrientation));
            }
            else
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, "PageLayout", (int)GetMivolixScanOrientation(scanOrientation));
            }
        }

        /// <summary>
        /// 解像度を設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="resolution">解像度</param>
        public static void UpdateCustomDataResolution(IniDocument iniDocument, int resolution)
        {
            // Stored as given with no range check; on reading, values other than 200, 300 and 600
            // map to ResolutionIndex.Custom.
            iniDocument.SetValueAsInt(ScanSettingsKey, "Resolution", resolution);
        }

        /// <summary>
        /// 傾き補正を設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="bOn">傾き補正</param>
        public static void UpdateCustomDataSkewCorrection(IniDocument iniDocument, bool bOn)
        {
            iniDocument.SetValueAsInt(ScanSettingsKey, "SkewCorrection", bOn ? 1 : 0);
        }

        /// <summary>
        /// 白紙スキップを設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="bOn">白紙スキップ</param>
        public static void UpdateCustomDataBlankPageSkip(IniDocument iniDocument, bool bOn)
        {
            // すでにあるならGT-S80と考えて書かない。
            if ((iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkip", 0) > 0) && (bOn == true))
            {
            }
            else
            {
                // Reached when switching off or when the profile has no positive BlankPageSkip
                // yet; turning on a profile whose value is already positive leaves BlankPageSkip
                // and BlankPageSkipLevel exactly as they are.
                UpdateDefaultBlankPageSkipLevel(iniDocument, bOn);
            }
        }

        /// <summary>
        /// Reads the profile's blank page skip level as a detection level: the stored 0 that
        /// UpdateDefaultBlankPageSkipLevel writes, or a missing key, gives Low, 1 gives Middle and
        /// anything higher gives High.
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <returns>白紙検知レベル</returns>
        public static BlankPageDetectionLevel GetBlankPageSkipLevel(IniDocument iniDocument)
        {
            int level = iniDocument.GetValueAsInt(ScanSettingsKey, "BlankPageSkipLevel", 0);
            if (level <= 0)
            {
                return BlankPageDetectionLevel.Low;
            }
            return (level == 1) ? BlankPageDetectionLevel.Middle : BlankPageDetectionLevel.High;
        }

        /// <summary>
        /// 白紙スキップをデフォルトで再設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="bOn">白紙スキップ</param>
        public static void UpdateDefaultBlankPageSkipLevel(IniDocument iniDocument, bool bOn)
        {
            // Same parsing as elsewhere: a non-numeric Version ends as 0 and takes the else
            // branch.
            int intVer = 100;
            int.TryParse(iniDocument.GetValueAsString("Header", "Version", "100"), out intVer);
            
            if (intVer > 100)
            {   // 2011.06.24 BTI-22(2) GT-F570のバージョンが高くなっているため対応
                iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkip", bOn ? 1 : 0);

                // The level is reset to 0 only when switching on; switching off writes
                // BlankPageSkip=0 and leaves any existing BlankPageSkipLevel in place.
                if (bOn == true)
                {
                    iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkipLevel", 0);
                }
            }
            else
            {
                // Profiles at Version 100 or below store 2 for on; CreateFromIniDocument reads any
                // positive value as on, so both formats load the same.
                iniDocument.SetValueAsInt(ScanSettingsKey, "BlankPageSkip", bOn ? 2 : 0);
            }

        }

        /// <summary>
        /// 送り方向をIniDocumentに設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="documentSource">送り方向</param>
        public static void UpdateCustomData(IniDocument iniDocument, DocumentSource documentSource)
        {
            int value = (int)GetMivolixScanDocumentSource(documentSource);
            // The new value doubles as the default, so a missing DocumentSource key counts as
            // unchanged and keeps the scan area; only when a stored value differs from the new one
            // is the area cleared before the new value is written.
            if (iniDocument.GetValueAsInt(ScanSettingsKey, "DocumentSource", value) != value)
            {
                ResetMarquee(iniDocument);
            }

            iniDocument.SetValueAsInt(ScanSettingsKey, "DocumentSource", (int)GetMivolixScanDocumentSource(documentSource));
        }

        /// <summary>
        /// 読み込み用紙サイズと読み込み方向をIniDocumentに設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="paperSize">用紙サイズ</param>
        /// <param name="capability">能力</param>
        public static void UpdateCustomData(IniDocument iniDocument, PaperSize paperSize, ScannerCapability capability)
        {
            // A missing SizePresetIndex reads as 0.
            int documentValue = iniDocument.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 0);
            // With no capability, a request for AutoDetect on a profile whose preset is 0 or 100
            // returns early, so the stored value is not replaced by the Auto preset that
            // GetMivolixScanPaperSize gives when capability is null.
            if (capability == null && (documentValue == 0 || documentValue == 100) && paperSize == PaperSize.AutoDetect)
            {
                return;
            }

            // UserDefined writes nothing and keeps the profile's own size keys. UpdatePageSizeKeys
            // must run before SizePresetIndex is written, because it detects a change by comparing
            // against the old index.
            if (paperSize != PaperSize.UserDefined)
            {
                UpdatePageSizeKeys(iniDocument, paperSize, capability);
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", (int)GetMivolixScanPaperSize(paperSize, capability));
            }
        }

        /// <summary>
        /// 用紙サイズなどを更新します。
        /// </summary>
        /// <param name="iniDocument">IniDocument</param>
        /// <param name="paperSize">用紙サイズ</param>
        /// <param name="capability">能力</param>
        private static void UpdatePageSizeKeys(IniDocument iniDocument, PaperSize paperSize, ScannerCapability capability)
        {
            // Computes the same preset that the caller stores right after this method returns.
            int value = (int)GetMivolixScanPaperSize(paperSize, capability);

            // The new value is the default, so a profile without SizePresetIndex is treated as
            // already matching and none of its size keys are written.
            if (iniDocument.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", value) != value)
            {
                // For an A4 preset this writes SizeUnit 0, SizePageWidth 21000 and SizePageHeight
                // 29700; for Letter it writes SizeUnit 1, 850 and 1100; presets with no table case
                // get the A4 numbers with unit 0.
                int sizeUnit = GetPreferedUnit((MivolixScanPaperSize)value);
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizeUnit", sizeUnit);
                int pageWidth = GetMivolixScanPageWidth((MivolixScanPaperSize)value);
                int pageHeight = GetMivolixScanPageHeight((MivolixScanPaperSize)value);
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePageWidth"  , pageWidth  );
                iniDocument.SetValueAsInt(ScanSettingsKey, "SizePageHeight" , pageHeight);

                // The old scan area belonged to the previous page size, so it is cleared together
                // with the new size.
                ResetMarquee(iniDocument);
            }
        }

        /// <summary>
        /// マーキーをリセットする。
        /// </summary>
        /// <param name="iniDocument">IniDocument</param>
        private static void ResetMarquee(IniDocument iniDocument)
        {
            // インチのページサイズをを変更すると切り出し量がけしとぶので、
            // 保存時に取り直すようにしてみる。
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaHeight", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetHeight", 0);

            // Uses == rather than > 100: only a profile with Version exactly 200 also loses its
            // Marquee_Dual0 and Marquee0 sections, Version 300 keeps them, and deleting an absent
            // section does nothing.
            int version = 100;
            int.TryParse(iniDocument.GetValueAsString("Header", "Version", "100"), out version);
            if (version == 200)     //ES-H7500対応
            {
                iniDocument.DeleteSection("Marquee_Dual0");
                iniDocument.DeleteSection("Marquee0");
            }
        }

        /// <summary>
        /// Mivolix ScanのPageHeightに変換します。
        /// </summary>
        /// <param name="mivolixScanPaperSize">MivolixScanPaperSize</param>
        /// <returns>PageHeight</returns>
        public static int GetMivolixScanPageHeight(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Heights pair with GetMivolixScanPageWidth and the unit from GetPreferedUnit; any
            // preset without a case, including Auto and UserDefined, falls back to 29700, the A4
            // height.
            switch (mivolixScanPaperSize)
            {
                case MivolixScanPaperSize.A3: return 42000;
                case MivolixScanPaperSize.A4: return 29700;
                case MivolixScanPaperSize.A5: return 21000;
                case MivolixScanPaperSize.A6: return 14800;
                case MivolixScanPaperSize.A8: return 7400;
                case MivolixScanPaperSize.B4: return 36400;
                case MivolixScanPaperSize.B5: return 25700;
                case MivolixScanPaperSize.Ledger: return 1700;
                case MivolixScanPaperSize.Legal: return 1400;
                case MivolixScanPaperSize.Letter: return 1100;
            }

            return 29700;
        }

        /// <summary>
        /// Mivolix ScanのPageWidthに変換します。
        /// </summary>
        /// <param name="mivolixScanPaperSize">MivolixScanPaperSize</param>
        /// <returns>PageWidth</returns>
        public static int GetMivolixScanPageWidth(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Any preset without a case gets 21000, the A4 width, matching the A4 fallback of
            // GetMivolixScanPageHeight.
            switch (mivolixScanPaperSize)
            {
                case MivolixScanPaperSize.A3: return 29700;
                case MivolixScanPaperSize.A4: return 21000;
                case MivolixScanPaperSize.A5: return 14800;
                case MivolixScanPaperSize.A6: return 10500;
                case MivolixScanPaperSize.A8: return 5200;
                case MivolixScanPaperSize.B4: return 25700;
                case MivolixScanPaperSize.B5: return 18200;
                case MivolixScanPaperSize.Ledger: return 1100;
                case MivolixScanPaperSize.Legal: return 850;
                case MivolixScanPaperSize.Letter: return 850;
            }

            return 21000;
        }

        /// <summary>
        /// Mivolix Scanの用紙サイズに適した単位を返します。
        /// </summary>
        /// <param name="mivolixScanPaperSize">MivolixScanPaperSize</param>
        /// <returns>SizeUnit</returns>
        public static int GetPreferedUnit(MivolixScanPaperSize mivolixScanPaperSize)
        {
            // Only Ledger, Legal and Letter return 1; their width and height entries are on a
            // different scale from the rest (850 by 1100 for Letter against 21000 by 29700 for
            // A4), so this unit must be written together with them.
            switch (mivolixScanPaperSize)
            {
                case MivolixScanPaperSize.Ledger: return 1;
                case MivolixScanPaperSize.Legal: return 1;
                case MivolixScanPaperSize.Letter: return 1;
            }

            return 0;
        }

        /// <summary>
        /// イメージタイプの差し替えで書き換えるべき値をIniDocumentに設定します。
        /// </summary>
        /// <param name="iniDocument">IniDocoment</param>
        /// <param name="imageType">イメージタイプ</param>
        public static void UpdateCustomData(IniDocument iniDocument, ImageType imageType)
        {
            // ImageType values with no case are written as Color.
            iniDocument.SetValueAsInt(ScanSettingsKey, "ImageType", (int)GetMivolixScanImageType(imageType));
        }

        /// <summary>
        /// 配置のIni値を更新する。
        /// </summary>
        /// <param name="document">IniDocument</param>
        /// <param name="scanOrientation">向き</param>
        public static void UpdateDocumentPlacementCustomData(IniDocument document, ScanOrientation scanOrientation)
        {
            // 用紙サイズ、方向はドキュメント配置時固定となる
            if (scanOrientation == ScanOrientation.Landscape)
            {
                // Only Landscape changes anything; any other orientation leaves the document
                // untouched. PageLayout is set to the fixed value 1 regardless of Version.
                document.SetValueAsInt(ScanSettingsKey, "PageLayout", 1);
                // A missing SizePresetIndex reads as 1 here, unlike 0 elsewhere in this class.
                // Each matched preset is replaced by its own fixed number between 101 and 132, and
                // presets without a case, such as Auto or UserDefined, stay as they are.
                switch ((MivolixScanPaperSize)document.GetValueAsInt(ScanSettingsKey, "SizePresetIndex", 1))
                {
                    case MivolixScanPaperSize.A3:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 101);
                        break;
                    case MivolixScanPaperSize.B4:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 102);
                        break;
                    case MivolixScanPaperSize.A4:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 103);
                        break;
                    case MivolixScanPaperSize.B5:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 104);
                        break;
                    case MivolixScanPaperSize.A5:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 105);
                        break;
                    case MivolixScanPaperSize.A6:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 106);
                        break;
                    case MivolixScanPaperSize.A8:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 108);
                        break;
                    case MivolixScanPaperSize.Ledger:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 111);
                        break;
                    case MivolixScanPaperSize.Legal:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 112);
                        break;
                    case MivolixScanPaperSize.Letter:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 113);
                        break;
                    case MivolixScanPaperSize.Japanese_Post_Card:
                        document.SetValueAsInt(ScanSettingsKey, "SizePresetIndex", 132);
                        break;
                }
            }           
        }

        /// <summary>
        /// Mivolix ScanのResolutionをListIndexに変換します。
        /// </summary>
        /// <param name="resolution">Resolution</param>
        /// <returns>ResolutionIndex</returns>
        public static ResolutionIndex GetResolutionIndex(int resolution)
        {
            // Only exact matches map to a named index; 150, 400 or 0 all give Custom.
            switch (resolution)
            {
                case 600: return ResolutionIndex.High;
                case 300: return ResolutionIndex.Middle;
                case 200: return ResolutionIndex.Low;
            }
            return ResolutionIndex.Custom;
        }

        /// <summary>
        /// MivolixScanPaperSizeをPaperSizeに変換します。
        /// </summary>
        /// <param name="size">MivolixScanPaperSize</param>
        /// <returns>PaperSize</returns>
        public static PaperSize GetPaperSize(MivolixScanPaperSize size)
        {
            // Auto and HWAuto both map to AutoDetect, so reading loses which one was stored;
            // GetMivolixScanPaperSize rebuilds that choice from the scanner capability when
            // writing. Presets without a case come back as UserDefined.
            switch (size)
            {
                case MivolixScanPaperSize.UserDefined: return PaperSize.UserDefined;
                case MivolixScanPaperSize.Auto: return PaperSize.AutoDetect;
                case MivolixScanPaperSize.HWAuto: return PaperSize.AutoDetect;
                case MivolixScanPaperSize.A3: return PaperSize.A3;
                case MivolixScanPaperSize.B4: return PaperSize.B4;
                case MivolixScanPaperSize.A4: return PaperSize.A4;
                case MivolixScanPaperSize.B5: return PaperSize.B5;
                case MivolixScanPaperSize.A5: return PaperSize.A5;
                case MivolixScanPaperSize.A6: return PaperSize.A6;
                case MivolixScanPaperSize.Ledger: return PaperSize.Tabloid;
                case MivolixScanPaperSize.Legal: return PaperSize.Legal;
                case MivolixScanPaperSize.Letter: return PaperSize.Letter;
            }
            return PaperSize.UserDefined;
        }

        /// <summary>
        /// MivolixScanDocumentSourceをDocumentSourceに変換します。
        /// </summary>
        /// <param name="sourceId">Document Source</param>
        /// <returns>DocumentSource</returns>
        public static DocumentSource GetDocumentSource(MivolixScanDocumentSource sourceId)
        {
            // Inverse of GetMivolixScanDocumentSource for the six listed sources; anything else
            // reads as Auto.
            switch (sourceId)
            {
                case MivolixScanDocumentSource.Auto: return DocumentSource.Auto;
                case MivolixScanDocumentSource.Flatbed: return DocumentSource.Flatbed;
                case MivolixScanDocumentSource.ADF_Single: return DocumentSource.ADF;
                case MivolixScanDocumentSource.ADF_Double: return DocumentSource.DuplexADF;
                case MivolixScanDocumentSource.ADF_Single_Carrier_Sheet: return DocumentSource.ADF_Single_Carrier_Sheet;
                case MivolixScanDocumentSource.ADF_Stiching: return DocumentSource.ADF_Stiching;
            }

            return DocumentSource.Auto;
        }

        /// <summary>
        /// MivolixScanのImageTypeをImageTypeを変換します。
        /// </summary>
        /// <param name="imageType">ImageType</param>
        /// <returns>ImageType</returns>
        public static ImageType GetImageType(MivolixScanImageType imageType)
        {
            // Unmatched values read as Color, the same fallback GetMivolixScanImageType uses when
            // writing.
            switch (imageType)
            {
                case MivolixScanImageType.Auto: return ImageType.Auto;
                case MivolixScanImageType.Color: return ImageType.Color;
                case MivolixScanImageType.Gray: return ImageType.Gray;
                case MivolixScanImageType.BW: return ImageType.BW;
            }

            return ImageType.Color;
        }

        /// <summary>
        /// MivolixScanのInputOrientationをOrientationを変換します。
        /// </summary>
        /// <param name="rotate">MivolixScanのInputOrientation</param>
        /// <returns>Orientation</returns>
        public static ScanOrientation GetOrientation(MivolixScanRotate rotate)
        {
            // Rot_90 maps to Landscape and Rot_270 to Orientation_90, and
            // GetMivolixScanOrientation uses the same pairs in reverse, so writing and then
            // reading returns the same orientation. Unmatched values read as Portrait.
            switch (rotate)
            {
                case MivolixScanRotate.Rot_0: return ScanOrientation.Portrait;
                case MivolixScanRotate.Rot_90: return ScanOrientation.Landscape;
                case MivolixScanRotate.Rot_180: return ScanOrientation.Orientation_180;
                case MivolixScanRotate.Rot_270: return ScanOrientation.Orientation_90;
                case MivolixScanRotate.Rot_Auto: return ScanOrientation.Auto;
            }

            return ScanOrientation.Portrait;
        }

        /// <summary>
        /// ScanOrientationをEpsonScanRotateを変換します。
        /// </summary>
        /// <param name="scanOrientation">ScanOrientation</param>
        /// <returns>MivolixScanRotate</returns>
        public static MivolixScanRotate GetMivolixScanOrientation(ScanOrientation scanOrientation)
        {
            // Orientations without a case are written as Rot_0, which reads back as Portrait.
            switch (scanOrientation)
            {
                case ScanOrientation.Portrait: return MivolixScanRotate.Rot_0;
                case ScanOrientation.Orientation_90: return MivolixScanRotate.Rot_270;
                case ScanOrientation.Orientation_180: return MivolixScanRotate.Rot_180;
                case ScanOrientation.Landscape: return MivolixScanRotate.Rot_90;
                case ScanOrientation.Auto: return MivolixScanRotate.Rot_Auto;
            }

            return MivolixScanRotate.Rot_0;
        }

        /// <summary>
        /// DocumentSourceをEpsonScanDocumentSorce変換します。
        /// </summary>
        /// <param name="documentSource">DocumentSource</param>
        /// <returns>MivolixScanDocumentSorce</returns>
        public static MivolixScanDocumentSource GetMivolixScanDocumentSource(DocumentSource documentSource)
        {
            switch (documentSource)
            {
                case DocumentSource.ADF: return MivolixScanDocumentSource.ADF_Single;
                case DocumentSource.Auto: return MivolixScanDocumentSource.Auto;
                case DocumentSource.DuplexADF: return MivolixScanDocumentSource.ADF_Double;
                case DocumentSource.Flatbed: return MivolixScanDocumentSource.Flatbed;
                case DocumentSource.ADF_Single_Carrier_Sheet: return MivolixScanDocumentSource.ADF_Single_Carrier_Sheet;
                case DocumentSource.ADF_Stiching: return MivolixScanDocumentSource.ADF_Stiching;
            }

            return MivolixScanDocumentSource.Auto;
        }

        /// <summary>
        /// PaperSizeをEpsonScanPaperSizeへ変換します。
        /// </summary>
        /// <param name="paperSize">PaperSize</param>
        /// <param name="capability">能力</param>
        /// <returns>MivolixScanPaperSize</returns>
        public static MivolixScanPaperSize GetMivolixScanPaperSize(PaperSize paperSize, ScannerCapability capability)
        {
            switch (paperSize)
            {
                case PaperSize.A3: return MivolixScanPaperSize.A3;
                case PaperSize.A4: return MivolixScanPaperSize.A4;
                case PaperSize.A5: return MivolixScanPaperSize.A5;
                case PaperSize.A6: return MivolixScanPaperSize.A6;
                case PaperSize.AutoDetect:
                    // HWAuto is chosen only when a capability is given and it reports hardware
                    // size detection on either the ADF or the document table; a null capability
                    // always yields Auto.
                    if (capability != null && (capability.HWSupportADFAutoSizeDetection || capability.HWSupportDocumentTableAutoSizeDetection))
                    {
                        return MivolixScanPaperSize.HWAuto;
                    }
                    return MivolixScanPaperSize.Auto;
                case PaperSize.B4: return MivolixScanPaperSize.B4;
                case PaperSize.B5: return MivolixScanPaperSize.B5;
                case PaperSize.Tabloid: return MivolixScanPaperSize.Ledger;
                case PaperSize.Legal: return MivolixScanPaperSize.Legal;
                case PaperSize.Letter: return MivolixScanPaperSize.Letter;
                case PaperSize.MaxSize: return MivolixScanPaperSize.MaxSize;
                case PaperSize.UserDefined: return MivolixScanPaperSize.UserDefined;
            }

            // PaperSize values with no case are written as A4.
            return MivolixScanPaperSize.A4;
        }

        /// <summary>
        /// ImageTypeをEpsonScanImageTypeを変換します。
        /// </summary>
        /// <param name="imageType">ImageType</param>
        /// <returns>MivolixScanImageType</returns>
        public static MivolixScanImageType GetMivolixScanImageType(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.Auto: return MivolixScanImageType.Auto;
                case ImageType.BW: return MivolixScanImageType.BW;
                case ImageType.Color: return MivolixScanImageType.Color;
                case ImageType.Gray: return MivolixScanImageType.Gray;
            }

            return MivolixScanImageType.Color;
        }
    }
}
