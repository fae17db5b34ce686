/*
 * Turns a scanner's capability entries from a device definition file into the choices a scan
 * dialog can offer. The file-reading constructor fills every capability property from the section
 * named after the device, while the parameterless one turns every feature off except the four
 * rotations. The Get methods then filter enum values against those properties. Document sources
 * come from the flatbed and ADF flags, and paper sizes from the scan area of the chosen source
 * compared with each size's paper area. Image options depend on the chosen image type, and
 * orientations on the rotation mask and the auto-rotate flag.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>スキャナーの能力を表す構造体</summary>
    public class ScannerCapability
    {
        /// <summary>
        /// Backing fields for the public properties. Only the file-reading constructor fills them
        /// from the definition file; the parameterless constructor sets only the rotation mask, so
        /// the others keep their defaults (false, 0, or an empty size).
        /// </summary>
        private bool duplexADFAvailable;
        private bool adfAvailable;
        private bool flatbedAvailable;
        private int maxResolution;
        private int minResolution;
        private DcSizeF duplexAdfArea;
        private DcSizeF adfArea;
        private DcSizeF flatbedArea;
        private bool supportADFAutoSizeDetection;
        private bool supportDocumentTableAutoSizeDetection;
        private bool supportAutoColorDetection;
        private bool supportSkewCorrection;
        private bool supportBlankPageSkip;
        private bool supportPunchHoleRemoval;
        private bool supportDoubleFeedDetection;
        private bool supportColorDropout;
        private bool supportCustomUI;
        private bool supportAutoRotate;
        /// <summary>
        /// Set from the separate ".Type" keys, independently of the SupportADFAutoSizeDetection and
        /// SupportDocumentTableAutoSizeDetection flags, and not consulted by any filtering method
        /// here.
        /// </summary>
        private bool harwareSupportADFAutoSizeDetection;
        private bool harwareSupportDocumentTableAutoSizeDetection;
        /// <summary>
        /// Bit mask of allowed rotations; GetAvailableOrientation tests the 90, 180 and 270 bits
        /// only.
        /// </summary>
        private OrientationCapability orientationSupport;

        /// <summary>
        /// One bit per rotation, so the definition value 0x0F (0x1|0x2|0x4|0x8) allows all four and
        /// 0x03 allows only 0 and 90 degrees.
        /// </summary>
        [Flags]
        private enum OrientationCapability
        {
            CAP_0   = 0x0001,
            CAP_90  = 0x0002,
            CAP_180 = 0x0004,
            CAP_270 = 0x0008,
        }

        /// <summary>両面ADF装着の可否</summary>
        public bool DuplexAdfAvailable{
            get { return duplexADFAvailable; }
            set { duplexADFAvailable = value; }
        }

        /// <summary>ADF装着の可否</summary>
        public bool ADFAvailable {
            get { return adfAvailable; }
            set { adfAvailable = value; }
        }

        /// <summary>フラットベッド有無</summary>
        public bool FlatbedAvailable {
            get { return flatbedAvailable; }
            set { flatbedAvailable = value; }
        }

        /// <summary>スキャナー解像度の最大値</summary>
        public int MaxResolution {
            get { return maxResolution; }
            set { maxResolution = value; }
        }

        /// <summary>スキャナー解像度の最小値</summary>
        public int MinResolution {
            get { return minResolution; }
            set { minResolution = value; }
        }

        /// <summary>両面ADFの読み取り範囲</summary>
        public DcSizeF DuplexAdfArea {
            get { return duplexAdfArea; }
            set { duplexAdfArea = value; }
        }

        /// <summary>ADFの読み取り範囲</summary>
        public DcSizeF AdfArea {
            get { return adfArea; }
            set { adfArea = value; }
        }

        /// <summary>フラットベッドの読み取り範囲</summary>
        public DcSizeF FlatbedArea {
            get { return flatbedArea; }
            set { flatbedArea = value; }
        }

        /// <summary>ADFの原稿サイズ自動検知機能の有無</summary>
        public bool SupportADFAutoSizeDetection {
            get { return supportADFAutoSizeDetection; }
            set { supportADFAutoSizeDetection = value; }
        }

        /// <summary>フラットベッドの原稿サイズ自動検知機能の有無</summary>
        public bool SupportDocumentTableAutoSizeDetection {
            get { return supportDocumentTableAutoSizeDetection; }
            set { supportDocumentTableAutoSizeDetection = value; }
        }

        /// <summary>画像の色を自動検知する機能の有無</summary>
        public bool SupportAutoColorDetection {
            get { return supportAutoColorDetection; }
            set { supportAutoColorDetection = value; }
        }

        /// <summary>画像の傾き自動補正機能の有無</summary>
        public bool SupportSkewCorrection {
            get { return supportSkewCorrection; }
            set { supportSkewCorrection = value; }
        }

        /// <summary>白紙読み飛ばし機能の有無</summary>
        public bool SupportBlankPageSkip {
            get { return supportBlankPageSkip; }
            set { supportBlankPageSkip = value; }
        }

        /// <summary>パンチ穴除去機能の有無</summary>
        public bool SupportPunchHoleRemoval {
            get { return supportPunchHoleRemoval; }
            set { supportPunchHoleRemoval = value; }
        }

        /// <summary>重送検知の有無</summary>
        public bool SupportDoubleFeedDetection {
            get { return supportDoubleFeedDetection; }
            set { supportDoubleFeedDetection = value; }
        }

        /// <summary>色ドロップアウト機能の有無</summary>
        public bool SupportColorDropout {
            get { return supportColorDropout; }
            set { supportColorDropout = value; }
        }

        /// <summary>拡張設定ダイアログの有無</summary>
        public bool SupportCustomUI {
            get { return supportCustomUI; }
            set { supportCustomUI = value; }
        }

        /// <summary>自動回転機能の有無</summary>
        public bool SupportAutoRotate {
            get { return supportAutoRotate; }
            set { supportAutoRotate = value; }
        }

        /// <summary>ADFタイプの原稿サイズ検知（対応状況取得の修正）</summary>
        public bool HWSupportADFAutoSizeDetection {
            get { return harwareSupportADFAutoSizeDetection; }
            set { harwareSupportADFAutoSizeDetection = value; }
        }

        /// <summary>台紙タイプの原稿サイズ検知（対応状況取得の修正）</summary>
        public bool HWSupportDocumentTableAutoSizeDetection {
            get { return harwareSupportDocumentTableAutoSizeDetection; }
            set { harwareSupportDocumentTableAutoSizeDetection = value; }
        }

        /// <summary>画像の回転対応状況</summary>
        private OrientationCapability SupportedOrientation {
            // Private because only GetAvailableOrientation reads it; callers see the mask only as
            // a list of ScanOrientation values.
            get { return orientationSupport; }
            set { orientationSupport = value; }
        }

        /// <summary>
        /// 指定したスキャン設定で使える画像数が利用できる可能性のある画像数の配列を返す。
        /// </summary>
        public ImageType[] GetAvailableImageTypes()
        {
            // Walks the ImageType values in enum order and drops Auto unless the scanner can
            // detect colour itself; every other type is always offered.
            List<ImageType> imageTypeAvail = new List<ImageType>();
            foreach (ImageType imageType in Enum.GetValues(typeof(ImageType)))
            {
                if (ImageType.Auto == imageType)
                {
                    if (SupportAutoColorDetection)
                    {
                        imageTypeAvail.Add(imageType);
                    }
                }
                else
                {
                    imageTypeAvail.Add(imageType);
                }
            }
            return imageTypeAvail.ToArray();
        }

        /// <summary>デフォルトの能力を持つスキャナー</summary>
        public ScannerCapability() {
            // With no definition file, every rotation is allowed but auto-rotate is off, so
            // GetAvailableOrientation offers Portrait, 90, 180 and Landscape.
            SupportedOrientation = 
                OrientationCapability.CAP_0 | 
                OrientationCapability.CAP_90 | 
                OrientationCapability.CAP_180 | 
                OrientationCapability.CAP_270;
        }

        /// <summary>
        /// Reads the section named deviceName from fileName. Every missing key falls back to the
        /// default given in its call, so an absent section yields no flatbed, no ADF, 1.00 by 1.00
        /// areas, 50 to 1200 resolution, all features off and all rotations allowed.
        /// </summary>
        public ScannerCapability(string fileName, string deviceName) 
        {            
            SupportedOrientation = 
                OrientationCapability.CAP_0 | 
                OrientationCapability.CAP_90 | 
                OrientationCapability.CAP_180 | 
                OrientationCapability.CAP_270;

            IniDocument doc = new IniDocument();
            doc.Load( fileName);
            FlatbedAvailable = doc.GetValueAsInt(deviceName, "DocTable", 0) > 0;
            // One value encodes the ADF level. 0 means no ADF, 1 means a simplex ADF only, and 2
            // or more sets both ADFAvailable and DuplexAdfAvailable.
            int nDuplex = doc.GetValueAsInt(deviceName, "DuplexAuailable", 0);
            ADFAvailable = nDuplex > 0;
            DuplexAdfAvailable = nDuplex > 1;
            AdfArea = new DcSizeF(
                (float)doc.GetValueAsDouble(deviceName, "SimplexAdfAreaWidth", 1.00),
                (float)doc.GetValueAsDouble(deviceName, "SimplexAdfAreaHeight", 1.00));
            DuplexAdfArea = new DcSizeF(
                (float)doc.GetValueAsDouble(deviceName, "DuplexAdfAreaWidth", 1.00), 
                (float)doc.GetValueAsDouble(deviceName, "DuplexAdfAreaHeight", 1.00));
            FlatbedArea = new DcSizeF(
                (float)doc.GetValueAsDouble(deviceName, "DocumentTableAreaWidth", 1.00),
                (float)doc.GetValueAsDouble(deviceName, "DocumentTableAreaHeight", 1.00));
            MaxResolution = doc.GetValueAsInt(deviceName, "MaxRes", 1200);
            MinResolution = doc.GetValueAsInt(deviceName, "MinRes", 50);

            // 画像色自動検知（受信データ設定ダイアログ「スキャナーで検知した色」への対応）
            SupportAutoColorDetection = !(doc.GetValueAsInt(deviceName, "CapAutoColor", 0) == 0);

            // ADF原稿サイズ自動検知
            SupportADFAutoSizeDetection = !(doc.GetValueAsInt(deviceName, "ADF.CapAutoDocumentSizeDetection", 0) == 0);
            // ADF原稿サイズ自動検知 対応
            HWSupportADFAutoSizeDetection = !(doc.GetValueAsInt(deviceName, "ADF.CapAutoDocumentSizeDetection.Type", 0) == 0);

            // フラットベッド原稿サイズ自動検知 
            SupportDocumentTableAutoSizeDetection = !(doc.GetValueAsInt(deviceName, "DocumentTable.CapAutoDocumentSizeDetection", 0) == 0);
            // フラットベッド原稿サイズ自動検知 対応
            HWSupportDocumentTableAutoSizeDetection = !(doc.GetValueAsInt(deviceName, "DocumentTable.CapAutoDocumentSizeDetection.Type", 0) == 0);
    
            SupportBlankPageSkip = !(doc.GetValueAsInt(deviceName, "CapBlankPageSkip", 0) == 0);
            SupportPunchHoleRemoval = !(doc.GetValueAsInt(deviceName, "CapPunchHoleRemoval", 0) == 0);
            SupportSkewCorrection = !(doc.GetValueAsInt(deviceName, "CapSkewCorrection", 0) == 0);
            SupportDoubleFeedDetection = !(doc.GetValueAsInt(deviceName, "CapDoubleFeedDetection", 0) == 0);
            SupportColorDropout = !(doc.GetValueAsInt(deviceName, "CapColorDropout", 0) == 0);
            SupportCustomUI = !(doc.GetValueAsInt(deviceName, "CapCustomData", 0) == 0);
            SupportAutoRotate = !(doc.GetValueAsInt(deviceName, "CapAutoRotate", 0) == 0);
            // Cast straight to the flag enum without masking. The default 0x0F keeps all four
            // rotations when the key is absent.
            SupportedOrientation = (OrientationCapability)doc.GetValueAsInt(deviceName, "CapOrientation", 0x0F);         
        }

        /// <summary>
        /// スキャン設定からスキャナー設定の選択肢を得る
        /// </summary>
        /// <param name="imageType">スキャン設定</param>
        /// <returns>スキャナー設定の配列</returns>
        public ImageOption[] GetAvailableImageOptions(ImageType imageType) 
        {
            // BW and Gray always get None plus the three colour enhancements. The three dropouts
            // are appended only when the device reports colour dropout, so None is always first
            // and is the initial choice.
            switch (imageType) {
            case ImageType.BW:
            case ImageType.Gray:
                if (SupportColorDropout) {
                    return new ImageOption[] { 
                        ImageOption.None, 
                        ImageOption.EnhanceRed, 
                        ImageOption.EnhanceGreen,
                        ImageOption.EnhanceBlue,
                        ImageOption.DropoutRed,
                        ImageOption.DropoutGreen,
                        ImageOption.DropoutBlue,
                    };
                } else {
                    return new ImageOption[] { 
                        ImageOption.None, 
                        ImageOption.EnhanceRed, 
                        ImageOption.EnhanceGreen,
                        ImageOption.EnhanceBlue,
                    };
                }
            case ImageType.Auto:
            case ImageType.Color:
                //  色付きであれば、カラードロップアウト機能は使用することは不可
                //  色付きが選択された場合は、オプションを指定できないため、Noneを
                //  指定する。初期選択はNone。
                return new ImageOption[] { ImageOption.None,};
            }
            // Reached only for ImageType values not listed above, which then get just None.
            return new ImageOption[] { ImageOption.None,};
        }

        /// <summary>指定したスキャンソースで設定可能な通常印刷範囲を計算する</summary>
        public DcSizeF GetAvailableScanArea(DocumentSource source)
        {
            // Starts as an empty size so the first available area in the Auto branch always
            // replaces it.
            DcSizeF szAvail = default(DcSizeF);
            switch (source)
            {
                case DocumentSource.ADF:
                    return AdfArea;
                case DocumentSource.DuplexADF:
                    return DuplexAdfArea;
                case DocumentSource.Flatbed:
                    return FlatbedArea;
                case DocumentSource.Auto:
                    // Auto takes the largest area among the installed paths. With a flatbed of 8.5
                    // by 11.7 and an ADF of 8.5 by 14, the ADF area replaces the flatbed area
                    // because it is no smaller in either dimension. An ADF of 9 by 11 would not
                    // replace it, because its height is smaller.
                    if (FlatbedAvailable)
                    {
                        ProjectUtility.ReplaceIfLarge(ref szAvail, FlatbedArea);
                    }
                    if (ADFAvailable)
                    {
                        ProjectUtility.ReplaceIfLarge(ref szAvail, AdfArea);
                    }
                    if (DuplexAdfAvailable)
                    {
                        ProjectUtility.ReplaceIfLarge(ref szAvail, DuplexAdfArea);
                    }
                    return szAvail;
            }
            // Any source not listed above, such as ADF_Stiching or ADF_Single_Carrier_Sheet, gets
            // a fixed 12 by 12 area.
            return new DcSizeF(12, 12);
        }

        /// <summary>スキャン設定とスキャナー能力から設定可能な原稿サイズのリストを求める</summary>
        /// <returns>原稿サイズの配列</returns>
        public PaperSize[] GetAvailablePaperSize(DocumentSource source) 
        {
            // Computed once and passed to each size check; for ADF_Stiching it is not used at all.
            DcSizeF szAvail = GetAvailableScanArea(source);
            List<PaperSize> psAvail = new List<PaperSize>();
            foreach (PaperSize ps in Enum.GetValues(typeof(PaperSize))) {
                // Stitching ignores the scan area and offers only A3, B4 and Tabloid, in enum
                // order.
                if (source == DocumentSource.ADF_Stiching)
                {
                    if ((ps == PaperSize.A3) || (ps == PaperSize.B4)
                        || (ps == PaperSize.Tabloid))
                    {
                        psAvail.Add(ps);
                    }
                }
                else
                {
                    // The returned area is the same one that was passed in, so every size is
                    // compared against the same area.
                    szAvail = CreatePaperSizeList(source, szAvail, psAvail, ps);
                }
            }
            return psAvail.ToArray();
        }

        /// <summary>設定可能な原稿サイズのリストを作成する</summary>
        private DcSizeF CreatePaperSizeList(DocumentSource source, DcSizeF szAvailableArea, List<PaperSize> psAvail, PaperSize ps)
        {
            // MaxSize is never offered by this method.
            if (PaperSize.MaxSize == ps)
            {
                // なにも対応付けないサイズ
            }
            else if (PaperSize.AutoDetect == ps)
            {
                // 自動検知
                if ((source == DocumentSource.Auto && (SupportADFAutoSizeDetection || SupportDocumentTableAutoSizeDetection)) ||
                   ((source == DocumentSource.ADF || source == DocumentSource.DuplexADF) && SupportADFAutoSizeDetection) ||
                   (source == DocumentSource.Flatbed && SupportDocumentTableAutoSizeDetection) ||
                   (source == DocumentSource.ADF_Single_Carrier_Sheet && SupportADFAutoSizeDetection))
                    psAvail.Add(ps);
            }
            else
            {
                // 自動検知以外のサイズ
                if ((source == DocumentSource.ADF_Single_Carrier_Sheet) && (ps == PaperSize.Legal))
                {
                    // 何もしない
                }
                else
                {
                    // 利用可能なら、サイズタイプを追加
                    DcRectangleF rcPaper = ScanSetting.GetPaperArea(ps);
                    // A size is offered when it fits in both dimensions, allowing 0.1 of slack on
                    // each axis.
                    if (ProjectUtility.IsAlmostGreater(szAvailableArea, rcPaper))
                    {
                        psAvail.Add(ps);
                    }
                }
            }

            // The area is returned unchanged; this method only appends to psAvail.
            return szAvailableArea;
        }

        /// <summary>利用可能な原稿ソースを返す</summary>
        public DocumentSource[] GetAvailableDocumentSources() 
        {
            // 原稿ソースのリストを作成
            // リストの順序はＷＩＡ準拠
            List<DocumentSource> sources = new List<DocumentSource>();
            // Auto is offered only when there is a flatbed and at least one ADF to choose between,
            // and it always comes first.
            if (FlatbedAvailable && (DuplexAdfAvailable || ADFAvailable)) {
                sources.Add(DocumentSource.Auto);
            }
            if (FlatbedAvailable) {
                sources.Add(DocumentSource.Flatbed);
            }
            // A duplex ADF also offers plain ADF, so single-sided feeding remains selectable on a
            // duplex device.
            if (DuplexAdfAvailable) {
                sources.Add(DocumentSource.ADF);
                sources.Add(DocumentSource.DuplexADF);
            } else if (ADFAvailable) {
                sources.Add(DocumentSource.ADF);
            }
            return sources.ToArray();
        }

        /// <summary> ドキュメントソースによって使用できない回転方向が異なるため、項目を絞り込む</summary>
        /// <param name="scanSetting">スキャン設定</param>
        public ScanOrientation[] GetAvailableOrientation(ScanSetting scanSetting)
        {
            List<ScanOrientation> openList = new List<ScanOrientation>();
            // A null scanSetting skips this branch and gets the ordinary rotation list. Stitching
            // offers Portrait and 90 regardless of the rotation mask, plus Auto when auto-rotate
            // is supported.
            if (scanSetting != null && scanSetting.DocumentSource == DocumentSource.ADF_Stiching)
            {
                //  メイカの画像合成結果に合わせて、画像合成時の出力は、横長としています。
                openList.Add(ScanOrientation.Portrait);
                openList.Add(ScanOrientation.Orientation_90);
                if (this.SupportAutoRotate)
                {
                    openList.Add(ScanOrientation.Auto);
                }

                return openList.ToArray();
            }
            
            // Portrait is always offered, even if the CAP_0 bit is clear.
            openList.Add(ScanOrientation.Portrait);

            if ((this.SupportedOrientation & OrientationCapability.CAP_90) == OrientationCapability.CAP_90)
            {
                openList.Add(ScanOrientation.Orientation_90);
            }
            if ((this.SupportedOrientation & OrientationCapability.CAP_180) == OrientationCapability.CAP_180)
            {
                openList.Add(ScanOrientation.Orientation_180);
            }
            // The 270-degree bit is offered as Landscape.
            if ((this.SupportedOrientation & OrientationCapability.CAP_270) == OrientationCapability.CAP_270)
            {
                openList.Add(ScanOrientation.Landscape);
            }
            if (this.SupportAutoRotate)
            {
                openList.Add(ScanOrientation.Auto);
            }

            return openList.ToArray();
        }
    }
}
