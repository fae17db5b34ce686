/*
 * Describes what one scanner device can do, filled from the INI section named after the device or
 * left at defaults by the parameterless constructor. It turns those flags into the choices offered
 * for a scan: image types, image options per type, document sources, paper sizes per source and
 * orientations. GetAvailablePaperSize relies on GetAvailableScanArea to drop paper sizes larger
 * than the largest area of the chosen source. Most members are plain property wrappers around
 * private fields.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture.Core
{
	/// <summary>
	/// スキャナーの能力。必ず同じデバイス名のScanSettingとともに使用すること。
	/// </summary>
	public class ScannerCapability
	{
		#region Private Member Variables

		// 両面フィーダー
		bool _DuplexAdfAvailable;

		// フィーダー
		bool _ADFAvailable;

		// フラットベッド
		bool _FlatbedAvailable;

		// 読み取り最大解像度
		int _MaxResolution;

		// 読み取り最少解像度
		int _MinResolution;

		// フィーダーで最大読み取り可能なサイズ
		DcSizeF _SimplexAdfArea;

		// 両面フィーダーで最大読み取り可能なサイズ
		DcSizeF _DuplexAdfArea;

		// ドキュメントテーブルで最大読み取り可能なサイズ
		DcSizeF _FlatbedArea;

		// フィーダーで、自動でサイズ検知可能か
		bool _SupportADFAutoSizeDetection;

		// ドキュメントテーブルで、自動でサイズ検知可能か
		bool _SupportDocumentTableAutoSizeDetection;


		// カラー・白黒自動判別可能か
		bool _SupportAutoColorDetection;

		// スキュー補正
		bool _SupportSkewCorrection;

		// ブランク除去
		bool _SupportBlankPageSkip;

		// パンチホール除去
		bool _SupportPunchHoleRemoval;

		// 多重給紙検知
		bool _SupportDoubleFeedDetection;

		// 文字消し（カラードロップアウト）
		bool _SupportColorDropout;

		// Device直接UIで取得する場合はtrue
		bool _SupportCustomUI;

		// 自動回転
		bool _SupportAutoRotate;

		// フィーダーで、本体で自動でサイズ検知可能か
		bool _HWSupportADFAutoSizeDetection;

		// ドキュメントテーブルで、本体で自動でサイズ検知可能か
		bool _HWSupportDocumentTableAutoSizeDetection;


		// CapOrientationで設定している数だけ回転原稿を取得可能
		[Flags]
		private enum OrientationCapability
		{
			/// <summary>
			/// ドキュメントテーブルに原稿が置かれている状態(通常状態で)、左360度回転
			/// </summary>
			CAP_0 = 0x1,

			/// <summary>
			/// ドキュメントテーブルに原稿が置かれている状態(通常状態で)、左90度回転
			/// </summary>
			CAP_90 = 0x2,
			
			/// <summary>
			/// ドキュメントテーブルに原稿が置かれている状態(通常状態で)、左180度回転
			/// </summary>
			CAP_180 = 0x4,

			/// <summary>
			/// ドキュメントテーブルに原稿が置かれている状態(通常状態で)、左270度回転
			/// </summary>
			CAP_270 = 0x8
		};
		/// <summary>
		/// A bitmask of allowed rotations. Both constructors start it with all four bits set
		/// (0x0F).
		/// </summary>
		OrientationCapability _SupportedOrientation;
		string _EpProductName;

		#endregion Private Member Variables

		#region Public Member Variables

		public bool DuplexAdfAvailable
		{
			get { return _DuplexAdfAvailable; }
			set { _DuplexAdfAvailable = value; }
		}

		public bool ADFAvailable
		{
			get { return _ADFAvailable; }
			set { _ADFAvailable = value; }
		}

		public bool FlatbedAvailable
		{
			get { return _FlatbedAvailable; }
			set { _FlatbedAvailable = value; }
		}

		public int MaxResolution
		{
			get { return _MaxResolution; }
			set { _MaxResolution = value; }
		}

		public int MinResolution
		{
			get { return _MinResolution; }
			set { _MinResolution = value; }
		}

		public DcSizeF DuplexAdfArea
		{
			get { return _DuplexAdfArea; }
			set { _DuplexAdfArea = value; }
		}

		public DcSizeF AdfArea
		{
			get { return _SimplexAdfArea; }
			set { _SimplexAdfArea = value; }
		}

		public DcSizeF FlatbedArea
		{
			get { return _FlatbedArea; }
			set { _FlatbedArea = value; }
		}

		/// <summary> 
		/// ADFの検知用紙長をTWAINソフト側で設定
		/// </summary>
		public bool SupportADFAutoSizeDetection
		{
			get { return _SupportADFAutoSizeDetection; }
			set { _SupportADFAutoSizeDetection = value; }
		}

		/// <summary>
		/// ドキュメントテーブルの検知用紙長をTWAINソフト側で設定
		/// </summary>
		public bool SupportDocumentTableAutoSizeDetection
		{
			get { return _SupportDocumentTableAutoSizeDetection; }
			set { _SupportDocumentTableAutoSizeDetection = value; }
		}

		public bool SupportAutoColorDetection
		{
			get { return _SupportAutoColorDetection; }
			set { _SupportAutoColorDetection = value; }
		}

		public bool SupportSkewCorrection
		{
			get { return _SupportSkewCorrection; }
			set { _SupportSkewCorrection = value; }
		}

		public bool SupportBlankPageSkip
		{
			get { return _SupportBlankPageSkip; }
			set { _SupportBlankPageSkip = value; }
		}

		public bool SupportPunchHoleRemoval
		{
			get { return _SupportPunchHoleRemoval; }
			set { _SupportPunchHoleRemoval = value; }
		}

		public bool SupportDoubleFeedDetection
		{
			get { return _SupportDoubleFeedDetection; }
			set { _SupportDoubleFeedDetection = value; }
		}

		public bool SupportColorDropout
		{
			get { return _SupportColorDropout; }
			set { _SupportColorDropout = value; }
		}

		/// <summary>
		/// Device直接UIで取得する場合はtrue
		/// </summary>
		public bool SupportCustomUI
		{
			get { return _SupportCustomUI; }
			set { _SupportCustomUI = value; }
		}

		public bool SupportAutoRotate
		{
			get { return _SupportAutoRotate; }
			set { _SupportAutoRotate = value; }
		}

		/// <summary> 
		/// ADFの検知用紙長を本体で対応しているか
		/// </summary>
		public bool HWSupportADFAutoSizeDetection
		{
			get { return _HWSupportADFAutoSizeDetection; }
			set { _HWSupportADFAutoSizeDetection = value; }
		}

		/// <summary>
		/// ドキュメントテーブルの検知用紙長を本体で対応しているか
		/// </summary>
		public bool HWSupportDocumentTableAutoSizeDetection
		{
			get { return _HWSupportDocumentTableAutoSizeDetection; }
			set { _HWSupportDocumentTableAutoSizeDetection = value; }
		}

		/// <summary>
		/// This property has no access modifier, so it is private and only this class reads the
		/// mask.
		/// </summary>
		OrientationCapability SupportedOrientation
		{
			get { return _SupportedOrientation; }
			set { _SupportedOrientation = value; }
		}

		public string EpProductName
		{
			get { return _EpProductName; }
			set { _EpProductName = value; }
		}


		#endregion Public Member Variables

		#region Public Member Methods
		/// <summary>
		/// Returns every ImageType value in enum order, except that Auto is left out unless auto
		/// color detection is supported.
		/// </summary>
		public ImageType[] GetAvailableImageTypes()
		{
			List<ImageType> l = new List<ImageType>();
			foreach (ImageType type in Enum.GetValues(typeof(ImageType)))
			{
				if (ImageType.Auto == type)
				{
					if (SupportAutoColorDetection)
					{
						l.Add(type);
					}
				}
				else
				{
					l.Add(type);
				}
			}
			return l.ToArray();
		}

		#endregion Public Member Methods

		#region Constructors

		/// <summary>
		/// Only the orientation mask is set here, so the boolean capabilities stay false and both
		/// resolutions stay zero.
		/// </summary>
		public ScannerCapability()
		{
			SupportedOrientation =
				OrientationCapability.CAP_0 |
				OrientationCapability.CAP_90 |
				OrientationCapability.CAP_180 |
				OrientationCapability.CAP_270;
		}

		public ScannerCapability(string fileName, string deviceName)
		{
			SupportedOrientation =
				OrientationCapability.CAP_0 |
				OrientationCapability.CAP_90 |
				OrientationCapability.CAP_180 |
				OrientationCapability.CAP_270;

			IniDocument doc = new IniDocument();
			doc.Load(fileName);
			// Any DocTable value above zero means a flatbed is present.
			FlatbedAvailable = (doc.GetValueAsInt(deviceName, "DocTable", 0) > 0)?true:false;
			// This one key encodes the feeder level. 0 means no feeder, 1 means a simplex ADF
			// only, and 2 or more sets both ADF and duplex; fd = 2, for example, makes both flags
			// true.
			int fd = doc.GetValueAsInt(deviceName, "DuplexAuailable", 0);
			ADFAvailable = (fd > 0) ? true : false;
			DuplexAdfAvailable = (fd > 1) ? true : false;
			// A missing width or height defaults to 1.0.
			AdfArea = new DcSizeF(
				(float)doc.GetValueAsDouble(deviceName, "SimplexAdfAreaWidth", 1.0),
				(float)doc.GetValueAsDouble(deviceName, "SimplexAdfAreaHeight", 1.0));
			DuplexAdfArea = new DcSizeF(
				(float)doc.GetValueAsDouble(deviceName, "DuplexAdfAreaWidth", 1.0),
				(float)doc.GetValueAsDouble(deviceName, "DuplexAdfAreaHeight", 1.0));

			FlatbedArea = new DcSizeF(
				(float)doc.GetValueAsDouble(deviceName, "DocumentTableAreaWidth", 1.0),
				(float)doc.GetValueAsDouble(deviceName, "DocumentTableAreaHeight", 1.0));
			// If the keys are missing, the resolution range defaults to 50 to 1200.
			MaxResolution = doc.GetValueAsInt(deviceName, "MaxRes", 1200);
			MinResolution = doc.GetValueAsInt(deviceName, "MinRes", 50);
			// Every Cap flag below treats any nonzero value as supported and zero or a missing key
			// as unsupported.
			SupportAutoColorDetection = (doc.GetValueAsInt(deviceName, "CapAutoColor", 0) == 0) ? false : true;
			SupportADFAutoSizeDetection = (doc.GetValueAsInt(deviceName, "ADF.CapAutoDocumentSizeDetection", 0) == 0) ? false : true;
			// The ".Type" keys fill the HW properties separately from the plain auto-size keys, so
			// a device can set either one without the other.
			HWSupportADFAutoSizeDetection = (doc.GetValueAsInt(deviceName, "ADF.CapAutoDocumentSizeDetection.Type", 0) == 0) ? false : true;
			SupportDocumentTableAutoSizeDetection = (doc.GetValueAsInt(deviceName, "DocumentTable.CapAutoDocumentSizeDetection", 0) == 0) ? false : true;
			HWSupportDocumentTableAutoSizeDetection = (doc.GetValueAsInt(deviceName, "DocumentTable.CapAutoDocumentSizeDetection.Type", 0) == 0) ? false : true;
			SupportBlankPageSkip = (doc.GetValueAsInt(deviceName, "CapBlankPageSkip", 0) == 0) ? false : true;
			SupportPunchHoleRemoval = (doc.GetValueAsInt(deviceName, "CapPunchHoleRemoval", 0) == 0) ? false : true;
			SupportSkewCorrection = (doc.GetValueAsInt(deviceName, "CapSkewCorrection", 0) == 0) ? false : true;
			SupportDoubleFeedDetection = (doc.GetValueAsInt(deviceName, "CapDoubleFeedDetection", 0) == 0) ? false : true;
			SupportColorDropout = (doc.GetValueAsInt(deviceName, "CapColorDropout", 0) == 0) ? false : true;
			SupportCustomUI = (doc.GetValueAsInt(deviceName, "CapCustomData", 0) == 0) ? false : true;
			SupportAutoRotate = (doc.GetValueAsInt(deviceName, "CapAutoRotate", 0) == 0) ? false : true;
			// The raw integer is cast straight to the flag mask, and a missing key gives 0x0F, all
			// four rotations. A value of 0x3, for example, allows only CAP_0 and CAP_90.
			SupportedOrientation = (OrientationCapability)doc.GetValueAsInt(deviceName, "CapOrientation", 0x0f);
			EpProductName = doc.GetValueAsString(deviceName, "EpProductName", string.Empty);
		}
		#endregion Constructors


		/// <summary>
		/// Auto and Color offer only Off. BW and Gray offer the enhance options, and add the
		/// dropout options only when color dropout is supported.
		/// </summary>
		public ImageOption[] GetAvailableImageOptions(ImageType imageType)
		{
			switch (imageType)
			{
				case ImageType.Auto:
				case ImageType.Color:
					return new ImageOption[] { ImageOption.Off };
				case ImageType.BW:
				case ImageType.Gray:
					if (this.SupportColorDropout)
						return new ImageOption[] { ImageOption.Off, ImageOption.EnhanceRed, ImageOption.EnhanceGreen, ImageOption.EnhanceBlue, ImageOption.DropoutRed, ImageOption.DropoutGreen, ImageOption.DropoutBlue };
					else
						return new ImageOption[] { ImageOption.Off, ImageOption.EnhanceRed, ImageOption.EnhanceGreen, ImageOption.EnhanceBlue };
				default:
					return new ImageOption[] { ImageOption.Off };
			}
		}

		/// <summary>
		/// The three fixed sources return their stored area directly. Auto starts from
		/// DcSizeF.Empty and passes each available source's area to ProjectUtility.ReplaceIfLarge.
		/// Any other source, such as ADF_Stiching or ADF_Single_Carrier_Sheet, falls to the default
		/// of 12 by 12.
		/// </summary>
		public DcSizeF GetAvailableScanArea(DocumentSource source)
		{
			DcSizeF result = DcSizeF.Empty;
			switch (source)
			{
				case DocumentSource.ADF:
					return this.AdfArea;
				case DocumentSource.DuplexADF:
					return this.DuplexAdfArea;
				case DocumentSource.Flatbed:
					return this.FlatbedArea;
				case DocumentSource.Auto:
					if (this.FlatbedAvailable) ProjectUtility.ReplaceIfLarge(ref result, this.FlatbedArea);
					if (this.ADFAvailable) ProjectUtility.ReplaceIfLarge(ref result, this.AdfArea);
					if (this.DuplexAdfAvailable) ProjectUtility.ReplaceIfLarge(ref result, this.DuplexAdfArea);
					return result;
				default:
					return new DcSizeF(12.0f, 12.0f);
			}
		}

		public PaperSize[] GetAvailablePaperSize(DocumentSource source)
		{
			DcSizeF szAvailableArea = GetAvailableScanArea(source);
			List<PaperSize> psAvail = new List<PaperSize>();

			foreach (PaperSize ps in Enum.GetValues(typeof(PaperSize)))
			{
				// For stitching, every size except A3, B4 and Tabloid is listed with no area
				// check. That list includes MaxSize and AutoDetect, which the other branch
				// filters.
				if (source == DocumentSource.ADF_Stiching)
				{
					//ドキュメントテーブルに原稿を置いた場合にだけ使用可能な用紙サイズを除く
					if (ps != PaperSize.A3 && ps != PaperSize.B4 && ps != PaperSize.Tabloid)
						psAvail.Add(ps);
				}
				else
				{
					szAvailableArea = CreatePaperSizeList(source, szAvailableArea, psAvail, ps);
				}
			}
			return psAvail.ToArray();
		}

		/// <summary>
		/// Adds ps to psAvail if it is allowed for the source and returns the area unchanged.
		/// MaxSize is never added, AutoDetect follows per-source auto-size rules, and other sizes
		/// must fit the area.
		/// </summary>
		private DcSizeF CreatePaperSizeList(DocumentSource source, DcSizeF szAvailableArea, List<PaperSize> psAvail, PaperSize ps)
		{
			if (PaperSize.MaxSize == ps)
			{
				//サイズ検知用の用紙長なので無視
				return szAvailableArea;
			}
			else if (PaperSize.AutoDetect == ps)
			{
				//AutoSizeは全部の項目を見れるようにするためにオートサイズ用紙長検知可能、フラッドベットにスキャン可能な場合に表示するようにする
				if (source == DocumentSource.Auto && (SupportADFAutoSizeDetection || SupportDocumentTableAutoSizeDetection))
				{
					psAvail.Add(ps);
				}
				else if ((source == DocumentSource.ADF || source == DocumentSource.DuplexADF) && SupportADFAutoSizeDetection)
				{
					//ADFを選択している場合はADF自動サイズを有効にしている場合だけ表示
					psAvail.Add(ps);
				}
				else if ((source == DocumentSource.Flatbed) && SupportDocumentTableAutoSizeDetection)
				{
					//ドキュメントテーブルを選択している場合はドキュメントテーブル自動サイズを有効にしている場合だけ表示
					psAvail.Add(ps);
				}
				else if ((source == DocumentSource.ADF_Single_Carrier_Sheet) && SupportADFAutoSizeDetection)
				{
					//キャリアシートは自動サイズを有効にしている場合だけ表示
					psAvail.Add(ps);
				}
			}
			else
			{
				// Legal is never offered with the carrier sheet, whatever the area.
				if (source == DocumentSource.ADF_Single_Carrier_Sheet && ps == PaperSize.Legal)
				{
					//Legalはサポートしていない項目なので非表示
				}
				else
				{
					//操作領域最大ではスキャン不可能な場合は非表示
					DcRectangleF rect = ScanSetting.GetPaperArea(ps);
					// The paper rectangle from ScanSetting.GetPaperArea must fit within the
					// source's available area, as judged by ProjectUtility.IsAlmostGreater.
					if (ProjectUtility.IsAlmostGreater(szAvailableArea, rect))
						psAvail.Add(ps);
				}
			}

			return szAvailableArea;
		}

		/// <summary>
		/// The result is ordered Auto, Flatbed, ADF, DuplexADF. Auto appears only when there is a
		/// flatbed and some feeder, and a duplex feeder also lists the single-sided ADF.
		/// </summary>
		public DocumentSource[] GetAvailableDocumentSources()
		{
			List<DocumentSource> ds = new List<DocumentSource>();
			if (this.FlatbedAvailable && (this.DuplexAdfAvailable || this.ADFAvailable))
				ds.Add(DocumentSource.Auto);

			if (this.FlatbedAvailable)
				ds.Add(DocumentSource.Flatbed);

			if (this.DuplexAdfAvailable)
			{
				ds.Add(DocumentSource.ADF);
				ds.Add(DocumentSource.DuplexADF);
			}
			else if (this.ADFAvailable)
			{
				ds.Add(DocumentSource.ADF);
			}

			return ds.ToArray();
		}


		public ScanOrientation[] GetAvailableOrientation(ScanSetting scanSetting)
		{
			List<ScanOrientation> ds = new List<ScanOrientation>();
			// With stitching, Portrait and 90 degrees are offered whatever the orientation mask
			// says. A null scanSetting takes the else branch.
			if (scanSetting != null && scanSetting.DocumentSource == DocumentSource.ADF_Stiching)
			{
				ds.Add(ScanOrientation.Portrait);
				ds.Add(ScanOrientation.Orientation_90);

				if (this.SupportAutoRotate)
					ds.Add(ScanOrientation.Auto);
			}
			else
			{
				// Portrait is always added and the CAP_0 bit is never checked. The CAP_270 bit
				// maps to Landscape.
				ds.Add(ScanOrientation.Portrait);

				if ((this.SupportedOrientation & OrientationCapability.CAP_90) == OrientationCapability.CAP_90)
					ds.Add(ScanOrientation.Orientation_90);

				if ((this.SupportedOrientation & OrientationCapability.CAP_180) == OrientationCapability.CAP_180)
					ds.Add(ScanOrientation.Orientation_180);

				if ((this.SupportedOrientation & OrientationCapability.CAP_270) == OrientationCapability.CAP_270)
					ds.Add(ScanOrientation.Landscape);

				if (this.SupportAutoRotate)
					ds.Add(ScanOrientation.Auto);
			}
			return ds.ToArray();
		}
	}
}
