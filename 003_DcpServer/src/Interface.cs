/*
 * Defines the data contracts the scanning server exchanges over WCF, plus the interfaces its
 * services and stream stores expose. Destination definitions and their properties are filled
 * through internal setters inside this assembly and then serialized to callers, who read localized
 * labels through GetFriendlyName, which tries the exact locale, then the language, then English,
 * then a fallback. JobInfo and FileNameSetting flatten the core library's project and
 * naming-scheme objects into plain serializable fields, converting barcode and OCR areas from
 * inches to millimetres. The remaining classes carry settings with fixed defaults, and
 * DcpErrorType codes travel inside DcpsServiceError.
 */
namespace DcpServer
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;
    using System.IO;
	using System.Runtime.Serialization;
    using Reporting;
    using DocumentCapture.Core;

    #region 10_Service_LocalTest
    /// <summary>
    /// Notification settings sent with a schedule; a new instance starts with notification types 0
    /// and 2 and a monthly schedule on day 1 at hour 0.
    /// </summary>
    [DataContract]
    public class NotificationInfo
    {
        [DataMember]
        public int[] NotificationTypes { get; set; }
        [DataMember]
        public ScheduleInfo Schedule { get; set; }

        public NotificationInfo()
        {
            // These two codes are the default selection; each new instance gets its own array, so
            // changing one instance's array does not affect another.
            this.NotificationTypes = new int[] { 0, 2 };
            // Only Day, Hour and the schedule type are set here, so DayOfWeek keeps its default of
            // Sunday and Minute stays 0.
            this.Schedule = new ScheduleInfo();
            this.Schedule.Day = 1;
            this.Schedule.Hour = 0;
            this.Schedule.NotificationScheduleType = ScheduleType.Monthly;

        }
    }

    /// <summary>
    /// Plain schedule holder with no constructor logic; every field starts at its type default, for
    /// example NotificationScheduleType at its first member and Day at 0, until a caller sets it.
    /// </summary>
    [DataContract]
    public class ScheduleInfo
    {
        [DataMember]
        public ScheduleType NotificationScheduleType { get; set; }
        [DataMember]
        public DayOfWeek DayOfWeek { get; set; }
        [DataMember]
        public int Day { get; set; }
        [DataMember]
        public int Hour { get; set; }
        [DataMember]
        public int Minute { get; set; }
    }

    /// <summary>
    /// サーバが持つ宛先情報に含まれる、属性の定義
    /// クライント側の宛先属性を表現する機能は
    /// KW-283 DSServer と クライアント側の宛先定義の整合性担保において
    /// 検討する規約になっているので、 
    /// 今後仕様の変更があるかもしれないので注意して実装する。
    /// </summary>
    /// <remarks>
    /// このクラスの実態はフレームで定義されています。
    /// フレームで宛先属性XMLを構成するクラスは、ActionIF→ActionDevice→ActionImpl→ProjectInfo
    /// というクラス構成で作られているので、
    /// DestinationPropertyのインスタンス作成時にXMLを構成する情報を申し渡して上げる事で
    /// 宛先属性が持つ情報はXMLを読み込む設計に変更する。
    /// </remarks>
    [DataContract]
    public class DestinationProperty
    {
        /// <summary>
        /// Only the name, type and converter names are taken here; friendly names, constraints,
        /// enum values and subordinate properties start null and are filled later through the
        /// internal setters.
        /// </summary>
        public DestinationProperty(string name, string type, string typeConverterDll, string propertyConverterName)
        {
            this.PropertyName = name;
            this.PropertyType = type;
            CustomTypeConverter = typeConverterDll;
            CustomPropertyConverterName = propertyConverterName;
        }

        [DataMember]
        public string PropertyName { get; protected set; }

        /// <summary>
        /// Not a DataMember, so this value is never serialized and is null on any copy received
        /// over the wire; the same holds for CustomPropertyConverterName and Builder.
        /// </summary>
        public string CustomTypeConverter { get; protected set; }

        public string CustomPropertyConverterName { get; protected set; }

        
        /// <summary>
        /// 下位属性が指比安時に使用すし下位属性情報を返す
        /// </summary>
        /// <param name="valueName"></param>
        /// <returns></returns>
        public DestinationProperty[] GetSubordinateProperty(string valueName)
        {
            //サーバで使用するPropertyデータではSubordinatePropertiesに値が設定されないので、
            //値が設定されていないければ空の配列を返す
            if(SubordinateProperties == null)
            {
                // A new empty array is returned rather than null, so callers can loop over the
                // result when no subordinate properties were ever registered.
                return new DestinationProperty[0];
            }
            else if (SubordinateProperties.ContainsKey(valueName))
            {
                // The key is the parent property's value, so each value of this property can
                // expose its own set of subordinate properties.
                return SubordinateProperties[valueName];
            }
            // Subordinate properties exist but none match valueName, so the caller receives null
            // here, unlike the empty array returned when the map is absent; callers must handle
            // both cases.
            return null;
        }
        /// <summary>
        /// Creates the map on first use and replaces any array already stored under the same value,
        /// so registering a value twice keeps only the last array.
        /// </summary>
        internal void SetSubordinateProperty(string value, DestinationProperty[] destinationProperty)
        {
            if (this.SubordinateProperties == null)
                this.SubordinateProperties = new Dictionary<string, DestinationProperty[]>();
            this.SubordinateProperties[value] = destinationProperty;

        }


        /// <summary>
        /// Kept only in memory and never serialized, so a deserialized instance has a null builder.
        /// </summary>
        public Mivolix.DocumentCapture.Action.IPropertyBuilder Builder { get; set; }

        [DataMember]
        public string PropertyType { get; protected set; }

        /// <summary>
        /// FriendlyName を取り出す
        /// 返却する企役は useLocale に指定される enで登録されている文字列を返す
        /// FriendlyName に none en の情報かが設定されていなければ、parameterName を返す
        /// </summary>
        /// <param name="locale">locale文字列を指定</param>
        /// <param name="propertyName">指定した locale の言語がなければ 使用される規定値</param>
        /// <returns></returns>
        public string GetFriendlyName(string locale, string propertyName)
        {
            // With no friendly names registered, the caller's propertyName is returned unchanged,
            // whatever the locale.
            if (FriendlyName != null)
            {
                // 指定された地域文字列に対応する言語がなければ　後方一致試す
                if (FriendlyName.ContainsKey(locale))
                    return FriendlyName[locale];

                // Falls back from a region tag to its language, for example "ja-JP" tries "ja-JP",
                // then "ja", then "en", and finally propertyName.
                string[] parameter = locale.Split(new char[] { '-' });
                if (parameter.Length > 0)
                    if (FriendlyName.ContainsKey(parameter[0]))
                        return FriendlyName[parameter[0]];

                //地域指定、国地域指定が空文字列の場合 enを返す
                if (FriendlyName.ContainsKey("en"))
                    return FriendlyName["en"];
            }
            // Reached when no friendly names exist or none of the exact locale, the language part
            // or "en" was registered.
            return propertyName;
        }

        /// <summary>
        /// A repeated locale overwrites the earlier text; locale keys are matched exactly, so
        /// "en-US" and "en" are separate entries.
        /// </summary>
        internal void SetFriendlyName(string locale, string value)
        {
            if (this.FriendlyName == null)
                this.FriendlyName = new Dictionary<string, string>();
            this.FriendlyName[locale] = value;
        }

        [DataMember]
        public string[] EnumValues { get; protected set; }

        /// <summary>
        /// Private but still a DataMember, so the data contract serializer carries it; callers
        /// reach it only through GetFriendlyName.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> FriendlyName { get; set; }

        /// <summary>
        /// Also private and serialized; it is set only through SetSubordinateProperty and stays
        /// null when nothing was registered.
        /// </summary>
        [DataMember]
        private Dictionary<string, DestinationProperty[]> SubordinateProperties { get; set; }

        [DataMember]
        public Dictionary<string, string> Constraints { get; protected set; }

        /// <summary>
        /// Builds the constraint map on first use; a repeated name replaces the earlier value.
        /// </summary>
        internal void SetConstraints(string name, string value)
        {
            if (this.Constraints == null)
                this.Constraints = new Dictionary<string, string>();
            this.Constraints[name] = value;
        }
        /// <summary>
        /// Replaces the whole array reference rather than appending, so the last call wins.
        /// </summary>
        internal void SetEnumValues(string[] value)
        {
            this.EnumValues = value;
        }
    }

    /// <summary>
    /// サーバが持つ宛先情報
    /// クライント側の宛先定義を表現する機能は
    /// KW-283 DSServer と クライアント側の宛先定義の整合性担保において
    /// 検討する規約になっているので、 
    /// 今後仕様の変更があるかもしれないので注意して実装する。
    /// </summary>
    /// <remarks>
    /// このクラスの実態はフレームで定義されています。
    /// フレームで宛先XMLを構成するクラスは、ActionIF→ActionDevice→ActionImpl→ProjectInfo
    /// というクラス構成で作られているので、
    /// DestinationDefinitionのインスタンス作成時にXMLを構成する情報を申し渡して上げる事で
    /// 宛先が持つ情報はXMLを読み込む設計に変更する。
    /// </remarks>
    [DataContract]
    public class DestinationDefinition
    {

        /// <summary>
        /// The typeId text is parsed by the Guid constructor, which throws if it is null or not in
        /// a GUID format; the property list starts empty so AddProperty can append at once.
        /// </summary>
        public DestinationDefinition(string name, string typeId)
        {
            this.Name = name;
            TypeId = new Guid( typeId );
            this.Properties = new List<DestinationProperty>();
        }

        /// <summary>
        /// FriendlyName を取り出す
        /// 返却する企役は useLocale に指定される enで登録されている文字列を返す
        /// FriendlyName に none en の情報かが設定されていなければ、 Name を返す
        /// </summary>
        /// <param name="locale">locale文字列を指定</param>
        /// <param name="notUsedParameter">使用されない</param>
        /// <returns></returns>
        public string GetFriendlyName(string locale, string notUsedParameter)
        {
            // Same lookup order as DestinationProperty.GetFriendlyName (exact locale, then
            // language part, then "en"), but the final fallback is this definition's Name and the
            // second argument is ignored.
            if (FriendlyName != null)
            {
                // 指定された地域文字列に対応する言語がなければ　後方一致試す
                if (FriendlyName.ContainsKey(locale))
                    return FriendlyName[locale];

                string[] parameter = locale.Split(new char[] { '-' });
                if (parameter.Length > 0)
                    if (FriendlyName.ContainsKey(parameter[0]))
                        return FriendlyName[parameter[0]];
                //地域指定、国地域指定が空文字列の場合 enを返す
                if (FriendlyName.ContainsKey("en"))
                    return FriendlyName["en"];
            }
            // For example, with only "en" and "de" registered, a "fr-FR" request returns the "en"
            // text, and with no names registered it returns Name.
            return Name;
        }


        /// <summary>
        /// Private but serialized as a DataMember; entries are added only through SetFriendlyName
        /// below.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> FriendlyName { get; set; }

        /// <summary>
        /// 宛先属性
        /// </summary>
        [DataMember]
        public List<DestinationProperty> Properties { get; protected set; }

        [DataMember]
        public Guid TypeId { get; protected set; }

        /// <summary>
        /// Appends without checking for duplicates, so adding the same property twice lists it
        /// twice.
        /// </summary>
        internal void AddProperty(DestinationProperty prop)
        {
            this.Properties.Add(prop);
        }

        [DataMember]
        public string Name { get; protected set; }

        /// <summary>
        /// Creates the map lazily and overwrites any existing text for the same locale key.
        /// </summary>
        internal void SetFriendlyName(string locale, string value)
        {
            if (this.FriendlyName == null)
                this.FriendlyName = new Dictionary<string, string>();
            this.FriendlyName[locale] = value;
        }


    }

    /// <summary>
    /// Emailの設定を保持するクラスです。
    /// </summary>
    [DataContract]
    public class EmailSetting
    {
        /// <summary>
        /// 初期値で各プロパティを持つインスタンスを初期化します。
        /// </summary>
        public EmailSetting()
        {
            //デフォルトポート番号は25
            SmtpPort = 25;
        }

        /// <summary>
        /// Emailの設定を指定して、インスタンスを初期化します。
        /// </summary>
        /// <param name="serverAddress">SMTPサーバアドレス</param>
        /// <param name="userName">SMTPユーザー名</param>
        /// <param name="password">SMTPパスワード</param>
        /// <param name="useSsl">SSLを使用するかどうか</param>
        /// <param name="smtpPort">SMTPポート番号</param>
        /// <param name="senderAddress">Fromヘッダアドレス</param>
        public EmailSetting(string serverAddress, string userName, string password, bool useSsl, int smtpPort, string senderAddress)
        {
            // Values are stored exactly as given, with no validation; only the parameterless
            // constructor applies the default port of 25.
            this.SMTPServerAddress = serverAddress;
            this.SmtpUserName = userName;
            this.SmtpPassword = password;
            this.UseSsl = useSsl;
            this.SmtpPort = smtpPort;
            this.SmtpSenderAddress = senderAddress;
        }

        /// <summary>
        /// SMTPサーバアドレス
        /// </summary>
        [DataMember]
        public string SMTPServerAddress { get; set; }

        /// <summary>
        /// SMTPユーザー名
        /// </summary>
        [DataMember]
        public string SmtpUserName { get; set; }

        /// <summary>
        /// SMTPパスワード
        /// </summary>
        [DataMember]
        public string SmtpPassword { get; set; }

        /// <summary>
        /// SSLを使用するかどうか
        /// </summary>
        [DataMember]
        public bool UseSsl { get; set; }

        /// <summary>
        /// SMTPポート番号
        /// </summary>
        [DataMember]
        public int SmtpPort { get; set; }

        /// <summary>
        /// Fromヘッダアドレス
        /// </summary>
        [DataMember]
        public string SmtpSenderAddress { get; set; }

    }

    /// <summary>
    /// Serializable job description; the parameterless constructor creates empty scan and save
    /// settings, while the ProjectInfo constructor copies them from a stored project.
    /// </summary>
    [DataContract]
    public class JobInfo : IJobInfo
    {
        public JobInfo()
        {
            //今のところ、default = -1,前面パネルから送られた場合 = 0になる予定
            this.ScanSettings = new ScanSetting();
            // Id, DestinationId and DestinationTypeId are left as Guid.Empty by this constructor.
            this.SaveSettings = new SaveSetting();
            // -1 marks a job that has no panel slot.
            this.PanelJobIndex = -1;
        }

        /// <summary>
        /// projectInfo, its Action and its ScanProfile must all be non-null, because their members
        /// are read without checks.
        /// </summary>
        public JobInfo(ProjectInfo projectInfo)
        {
            this.Id = projectInfo.Uid;
            this.Name = projectInfo.Name;
            this.Description = projectInfo.Description;
            if (!string.IsNullOrEmpty(this.Description))
            {
                // The pattern is a verbatim string, so it matches the two characters backslash and
                // n, not a real line break; for example the stored text "Scan\nDaily" becomes
                // "Scan" and "Daily" on two lines.
                this.Description = this.Description.Replace(@"\n", Environment.NewLine);
            }

            PanelJobIndex = -1;
            // The destination's identity and type are copied from the project's action, linking
            // the job to a DestinationDefinition by TypeId.
            DestinationId = projectInfo.Action.Uid;
            DestinationTypeId = projectInfo.Action.TypeId;
            SaveSettings = new SaveSetting( projectInfo.ScanProfile.SaveSettings );
            ScanSettings = new ScanSetting( projectInfo.ScanProfile );
            

        }

        #region IJobInfo メンバ
        /// <summary>
        /// スキャンの設定を管理するクラスへの参照です
        /// </summary>
        [DataMember]
        public ScanSetting ScanSettings { get; set; }

        /// <summary>
        /// スキャン後の保存の設定を管理するクラスへの参照です
        /// </summary>
        [DataMember]
        public SaveSetting SaveSettings { get; set; }

        #endregion
        //ジョブIDを返します。

        [DataMember]
        public Guid Id { get; protected set; }

        /// <summary>
        /// Guid of the destination action this job sends to, copied from ProjectInfo.Action.Uid
        /// when built from a project.
        /// </summary>
        [DataMember]
        public Guid DestinationId { get; set; }

        [DataMember]
        public Guid DestinationTypeId { get; set; }

        /// <summary>
        /// ジョブ名を退避するプロパティ
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Starts at -1 in both constructors; it is a settable DataMember, so callers may assign
        /// another slot number.
        /// </summary>
        [DataMember]
        public int PanelJobIndex { get; set; }

        /// <summary>
        /// ジョブの説明を参照・接取する
        /// \nを Environment.NewLineへの変換を行い、ジョブの説明に改行を追加する
        /// </summary>
        [DataMember]
        public string Description { get; set; }
    }

    /// <summary>
    /// スキャンした画像ファイルのファイル名の付け方を管理するクラスです
    /// </summary>
    [DataContract]
    public class FileNameSetting
    {
        // インチからミリメートルへの換算値
        private const double MillimetersPerInch = 25.4;

        /// <summary>
        /// Defaults: page counter on with 4 digits starting at 1, prefix "img", scanner-name
        /// naming, and date and time in YYYYMMDD and HHMMSS form; BarcodeAutoDetection and the
        /// target area stay false and zero.
        /// </summary>
        public FileNameSetting()
        {
            UsePageCounter = true;
            CounterDigit = 4;
            CounterStartNumber = 1;
            FilePrefix = "img";
            this.FileNameType = FileNameType.ScannerName;
            UseDateTime = true;
            DateFormat = DocumentCapture.Core.DateFormat.YYYYMMDD;
            TimeFormat = DocumentCapture.Core.TimeFormat.HHMMSS;
            BarcodeType = DocumentCapture.Core.BarcodeType.CODABAR | DocumentCapture.Core.BarcodeType.CODE128 | DocumentCapture.Core.BarcodeType.CODE39 | DocumentCapture.Core.BarcodeType.UPC | DocumentCapture.Core.BarcodeType.ITF | DocumentCapture.Core.BarcodeType.QR | DocumentCapture.Core.BarcodeType.PDF417;
            OcrFontType = DocumentCapture.Core.OcrFontType.OCRB;
            OcrTargetCharacter = DocumentCapture.Core.OcrTargetCharacter.SmallAlphabet | DocumentCapture.Core.OcrTargetCharacter.CapitalAlphabet | DocumentCapture.Core.OcrTargetCharacter.Numeric | DocumentCapture.Core.OcrTargetCharacter.Symbol;
        }

        /// <summary>
        /// This constructor does not call the default one, so any field that no naming item sets
        /// keeps its type default, for example UsePageCounter false and CounterDigit 0 when there
        /// is no counter item.
        /// </summary>
        public FileNameSetting(FileNamingScheme fileNamingScheme)
        {
            // Items are read in order and later items overwrite shared fields, so with a fixed
            // string followed by a barcode item FileNameType ends as Barcode.
            for (int index = 0; index < fileNamingScheme.Count; index++)
            {
                INamingSchemeItem item = fileNamingScheme.GetItem(index);
                // Directory items describe folder naming and are skipped, so only file-name items
                // shape these settings.
                if (item.IsDirectory)
                    continue;

                FixedStringCharacterNamingItem fixedStringItem = item as FixedStringCharacterNamingItem;
                if (fixedStringItem != null)
                {
                    // The fixed string sets both the naming type and the prefix; with
                    // UseScannerNameAsString set, the type is ScannerName but NameString is still
                    // stored as FilePrefix.
                    this.FileNameType = fixedStringItem.UseScannerNameAsString ? FileNameType.ScannerName : FileNameType.Prefix;
                    FilePrefix = fixedStringItem.NameString;
                }

                DateTimeCharacterNamingItem dateTimeItem = item as DateTimeCharacterNamingItem;
                if (dateTimeItem != null)
                {
                    // UseDateTime becomes true only here, so a scheme without a date-time item
                    // leaves it false.
                    UseDateTime = true;
                    DateFormat = dateTimeItem.DateFormat;
                    TimeFormat = dateTimeItem.TimeFormat;
                }

                BarcodeCharacterNamingItem barcodeItem = item as BarcodeCharacterNamingItem;
                if (barcodeItem != null)
                {
                    BarcodeAutoDetection = barcodeItem.BarcodeSettings.DetectAllArea;
                    BarcodeType = barcodeItem.BarcodeSettings.TargetType;
                    // The area is converted from inches to millimetres, for example an X of 2
                    // inches becomes 50.8.
                    TargetAreaX = barcodeItem.BarcodeSettings.TargetArea.X * MillimetersPerInch;
                    TargetAreaY = barcodeItem.BarcodeSettings.TargetArea.Y * MillimetersPerInch;
                    TargetAreaWidth = barcodeItem.BarcodeSettings.TargetArea.Width * MillimetersPerInch;
                    TargetAreaHeight = barcodeItem.BarcodeSettings.TargetArea.Height * MillimetersPerInch;
                    // Each item is tested against every type with as, and no branch skips the
                    // others; one item matches one type, so only the matching block runs.
                    this.FileNameType = FileNameType.Barcode;
                }

                OcrCharacterNamingItem ocrItem = item as OcrCharacterNamingItem;
                if (ocrItem != null)
                {
                    // Barcode and OCR share the target area fields, so an OCR item after a barcode
                    // item replaces the barcode area and turns auto detection off.
                    BarcodeAutoDetection = false;
                    OcrFontType = ocrItem.OcrSettings.FontType;
                    OcrTargetCharacter = ocrItem.OcrSettings.TargetCharacter;
                    TargetAreaX = ocrItem.OcrSettings.TargetArea.X * MillimetersPerInch;
                    TargetAreaY = ocrItem.OcrSettings.TargetArea.Y * MillimetersPerInch;
                    TargetAreaWidth = ocrItem.OcrSettings.TargetArea.Width * MillimetersPerInch;
                    TargetAreaHeight = ocrItem.OcrSettings.TargetArea.Height * MillimetersPerInch;
                    this.FileNameType = FileNameType.OCR;
                }

                CounterCharacterNamingItem counterItem = item as CounterCharacterNamingItem;
                if (counterItem != null)
                {
                    // The counter settings are copied as given; the digit count and start number
                    // are not range-checked here.
                    UsePageCounter = true;
                    CounterDigit = counterItem.NumberOfDigit;
                    CounterStartNumber = counterItem.StartNumber;
                }
            }
        }

        /// <summary>
        /// Left edge of the barcode or OCR read area in millimetres, converted from the inch values
        /// in the naming scheme.
        /// </summary>
        [DataMember]
        public double TargetAreaX { get; set; }

        [DataMember]
        public double TargetAreaY { get; set; }

        [DataMember]
        public double TargetAreaWidth { get; set; }

        [DataMember]
        public double TargetAreaHeight { get; set; }

        [DataMember]
        public string FilePrefix { get; set; }

        [DataMember]
        public FileNameType FileNameType { get; set; }

        [DataMember]
        public bool BarcodeAutoDetection { get; set; }

        [DataMember]
        public DocumentCapture.Core.BarcodeType BarcodeType { get; set; }

        [DataMember]
        public DocumentCapture.Core.OcrFontType OcrFontType { get; set; }

        [DataMember]
        public DocumentCapture.Core.OcrTargetCharacter OcrTargetCharacter { get; set; }

        [DataMember]
        public bool UseDateTime { get; set; }

        [DataMember]
        public DocumentCapture.Core.DateFormat DateFormat { get; set; }

        [DataMember]
        public DocumentCapture.Core.TimeFormat TimeFormat { get; set; }

        [DataMember]
        public bool UsePageCounter { get; set; }

        [DataMember]
        public int CounterDigit { get; set; }

        [DataMember]
        public int CounterStartNumber { get; set; }
    }

    /// <summary>
    /// ファイルのネーミング方法を管理する列挙型です
    /// </summary>
    [DataContract]
    public enum FileNameType
    {
        /// <summary>
        /// Enum members are serialized by name, so renaming a member changes the wire format that
        /// clients exchange.
        /// </summary>
        [EnumMember]
        Prefix,			//固定文字列
        [EnumMember]
        ScannerName,	//スキャナ名
        [EnumMember]
        Barcode,		//バーコード
        [EnumMember]
        OCR,			//OCR
    }

    /// <summary>
    /// フォルダのネーミング方法を管理する列挙型です
    /// </summary>
    [DataContract]
    public enum FolderNameType
    {
        /// <summary>
        /// Also serialized by member name; changing a name affects what clients must send and
        /// accept.
        /// </summary>
        [EnumMember]
        PrefixWithNumber,	//固定文字列＋番号
        [EnumMember]
        Barcode,		//バーコード
        [EnumMember]
        OCR,			//OCR
        [EnumMember]
        DateTime,		//日付
    }

    /// <summary>
    /// 各項目の情報を格納した、Eメール配信先への設定を管理するクラスです
    /// </summary>
    [DataContract]
    public class AdministratorInfo
    {
        /// <summary>
        /// Stored as one string with no parsing here; how several addresses are separated is left
        /// to the code that reads it.
        /// </summary>
        [DataMember]
        public string RemoteLoginIpAddresses { get; set; }
        [DataMember]
        public string EmailAddress { get; set; }
    }

    /// <summary>
    /// DCPのサービスで発生するエラーを表す列挙型です。
    /// </summary>
    public static class DcpErrorType
    {
        /// <summary>
        /// エラーの種類が不明であることを表します。
        /// </summary>
        public const int Unknown = -1;
        /// <summary>
        /// スキャナが使用中であることを表します。
        /// </summary>
        public const int ScannerInUse = 1;
        /// <summary>
        /// ジョブIDが不正であることを表します。
        /// </summary>
        public const int InvalidJobId = 2;
        /// <summary>
        /// ジョブ数が規定以上であることを表します。
        /// </summary>
        public const int JobLimit = 3;
    }

    /// <summary>
    /// DCPのサーバで発生したエラーを保持するクラスです。
    /// </summary>
    [DataContract]
    public class DcpsServiceError
    {
        /// <summary>
        /// エラーの内容を指定してインスタンスを初期化します。
        /// </summary>
        /// <param name="message">エラーのメッセージ</param>
        /// <param name="type">エラーの種類</param>
        public DcpsServiceError(string message, int type)
        {
            // The type is a plain int, so codes outside DcpErrorType, including 0, can be stored
            // and serialized.
            this.ErrorMessage = message;
            this.ErrorType = type;
        }

        /// <summary>
        /// エラーのメッセージを取得・設定します。
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// エラーの種類を取得・設定します。
        /// </summary>
        [DataMember]
        public int ErrorType { get; set; }
    }
    #endregion

    /// <summary>
    /// Gives access to the scanner, job and report listener managers through getter methods; the
    /// interface itself carries no WCF contract attribute.
    /// </summary>
    public interface IDCPSServiceInterface
    {
        /// <summary>
        /// GetScannerManagerは、ScannerManagerのインスタンスを返します。
        /// </summary>
        /// <returns>ScannerManager型</returns>
        IScannerManager GetScannerManager();

        /// <summary>
        /// GetJobManagerは、JobMangerのインスタンスを返します。
        /// </summary>
        /// <returns>JobMang型</returns>
        IJobManager GetJobManager();

        /// <summary>
        /// GetReportListenerManagerは、ReportListenerManagerのインスタンスを返します。
        /// </summary>
        /// <returns>ReportListenerManager型</returns>
        IReportListenerManager GetReportListenerManager();

        void ResetData();

        void CheckSystemErrors();
    }

    [DataContract]
    public enum DcpEventLogEntryType
    {
        /// <summary>
        /// Serialized by name like the other contract enums; the comments on each member give the
        /// severity each level is used for.
        /// </summary>
        [EnumMember]
        Fatal,		// シャットダウンするほどの致命的なエラーの場合
        [EnumMember]
        Error,		// Process側への障害通知
        [EnumMember]
        Information, // 自然発生した障害・正常動作の通知
        [EnumMember]
        Warning,    // 指示された動作を実行できないときの障害通知
    }

    /// <summary>
    /// Keeps named text streams per scanner, addressed by scanner Guid and stream id; ScannerIDs
    /// lists the scanners whose stores exist.
    /// </summary>
    public interface IDataStreamManager
    {
        IEnumerable<Guid> ScannerIDs { get; }
        /// <summary>
        /// The encoding is given only when writing; a returned StreamWriter or StreamReader holds
        /// its underlying stream until the caller disposes it.
        /// </summary>
        StreamWriter GetWritableStream(Guid scannerId, string streamId, Encoding encoding);
        StreamReader GetReadbleStream(Guid scannerId, string streamId);
        /// <summary>
        /// Removes the whole store for one scanner, covering every stream id saved under it.
        /// </summary>
        void DeleteStore(Guid scannerId);
    }
}
