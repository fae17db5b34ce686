/*
 * Copies every queued file into TargetFolder, optionally into a per-file subfolder, and saves and
 * loads its settings as XML. Callers queue files with AddFile, may subscribe to ProgressChanged,
 * then call DoAction. DoAction first connects with UserName and Password when a user name is set,
 * then copies each file in list order while raising progress, and always drops any connection it
 * made. Cancel only sets a flag that the copy loop checks between files. Save writes the settings
 * through WriteXml, and ReadXml restores them through a map from element name to setter, decoding
 * the password with the same key that encoded it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// 動作情報クラス(XML出力対象クラス)
    /// </summary>
    [XmlRoot("OpenFolderAction")]
    public class OpenFolderActionImpl : IAction, IXmlSerializable
    {
        /// <summary>
        /// 強制中断
        /// </summary>
        private bool cancelFlag = false;

        /// <summary>
        /// True only while a connection made by ConvertUncPath in the current DoAction is open; the
        /// finally block in DoAction reads it to decide whether to disconnect.
        /// </summary>
        private bool connectFlag = false;

        //現在のアクションのファイルリスト
        private List<IFileInfo> fileList = new List<IFileInfo>();

        /// <summary>
        /// Backing delegate for the ProgressChanged event; it is null when no handler is
        /// subscribed, which DoAction checks before raising progress.
        /// </summary>
        private ProgressChangedEventHandler progressChanged;

        private string userName;

        /// <summary>
        /// Holds the plain password in memory; it is encoded only when WriteXml writes it out.
        /// </summary>
        private string password;

        private bool openFolder;

        private string targetFolder;

        private bool overwriteFile;

        private Guid id_;

        private string name_;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OpenFolderActionImpl()
        {
            // Each new instance gets a fresh Id, which ReadXml replaces when settings are loaded.
            // User name and password start empty rather than null, so ConvertUncPath skips
            // connecting until a user name is set.
            Id = Guid.NewGuid();
            Password = string.Empty;
            UserName = string.Empty;
        }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// フォルダを開く
        /// </summary>
        public Boolean OpenFolder
        {
            get { return openFolder; }
            set { openFolder = value; }
        }

        /// <summary>
        /// 保存場所
        /// </summary>
        public string TargetFolder
        {
            get { return targetFolder; }
            set { targetFolder = value; }
        }

        /// <summary>
        /// 上書き
        /// </summary>
        public Boolean OverwriteFile
        {
            get { return overwriteFile; }
            set { overwriteFile = value; }
        }

        /// <summary>
        /// WINDOWSのネットワークドライブへの接続を行います
        /// </summary>
        private void ConvertUncPath()
        {
            // Connects only when a user name is set; a null or empty Password is passed as an
            // empty string.
            if (!string.IsNullOrEmpty(UserName))
            {
                string pw = string.Empty;
                if (string.IsNullOrEmpty(Password))
                {
                    pw = string.Empty;
                }
                else
                {
                    pw = Password;
                }

                // Fields not assigned here (Scope, DisplayType, Usage, Comment) keep their zero or
                // null defaults in the struct passed to the API.
                NetResource nr = new NetResource();
                nr.Type = 0; //リソースの種類（接続対象の種類を指定する）
                nr.RemoteName = TargetFolder; //接続名（共有名）
                //カレントドライブと未使用のドライブレターを割り当て（値を省略する場合はNULL）
                nr.LocalName = string.Empty;
                // This later assignment is the value actually passed, so the request is for a disk
                // resource.
                nr.Type = 1; //ディスク共有
                nr.Provider = string.Empty;
                // A return of 0 means success. Any other code is not reported and leaves
                // connectFlag false, so copying then proceeds with whatever access the process
                // already has.
                int ret = NetworkApi.WNetAddConnection2(ref nr, pw, UserName, 0);
                connectFlag = ret == 0;
            }
        }

        /// <summary>
        /// Builds the ActionException text from resource strings, the target folder and the
        /// exception message. DoAction uses it for access, unsupported-path and I/O failures alike,
        /// including ones unrelated to the network.
        /// </summary>
        private string CreateNetWorkErrorMessage(Exception ex)
        {
            return StringResources.ErrorConnectNetworkDrive +
                   Environment.NewLine +
                   TargetFolder +
                   Environment.NewLine +
                   Message.Reason +
                   ex.Message +
                   Message.NetWorkExceptionMessageTerm;
        }

        /// <summary>
        /// The destination defaults to TargetFolder plus the source file name, and a SubFolder
        /// property redirects it. For example, TargetFolder D:\out, SubFolder a and source
        /// C:\in\x.pdf give D:\out\a\x.pdf.
        /// </summary>
        private void CopyFile(IFileInfo fileInfo)
        {
            string targetFileName = string.Empty;
            targetFileName = Path.Combine( TargetFolder, Path.GetFileName(fileInfo.FileName));

            // Any failure while casting the property, combining the path or creating the folder is
            // swallowed. Because the reassignment comes last in the block, such a failure leaves
            // targetFileName at the root destination.
            try
            {
                string subFolder = (string)fileInfo.GetProperty(PropertyName.SubFolder);
                if (!string.IsNullOrEmpty(subFolder))
                {
                    subFolder = Path.Combine(TargetFolder, subFolder);
                    if (!Directory.Exists(subFolder))
                    {
                        Directory.CreateDirectory(subFolder);
                    }

                    targetFileName = Path.Combine(subFolder, Path.GetFileName(fileInfo.FileName));
                }
            }
            catch (Exception)
            {
                //サブフォルダはエラーでも隔離
            }

            // With OverwriteFile false, an existing destination makes File.Copy throw IOException;
            // DoAction wraps it in ActionException, which ends the whole run.
            File.Copy(fileInfo.FileName, targetFileName, OverwriteFile);
        }

        #region IAction メンバ

        /// <summary>
        /// 処理を追加
        /// </summary>
        /// <param name="fileInfo"></param>
        public void AddFile(IFileInfo fileInfo)
        {
            // Files stay in the list after DoAction, so each later call processes every file added
            // so far, and a file added twice is copied twice.
            fileList.Add(fileInfo);
        }

        /// <summary>
        /// 処理
        /// </summary>
        public void DoAction()
        {
            // An empty list returns before any connection is attempted; this also keeps
            // fileList[0] in OpenTargetFolder valid.
            if (fileList.Count == 0)
            {
                return;
            }
            // Resetting here means a Cancel made before DoAction starts has no effect.
            cancelFlag = false;
            connectFlag = false;
            ConvertUncPath();
            // A null or empty TargetFolder skips copying entirely.
            if (!string.IsNullOrEmpty(TargetFolder))
            {
                try
                {
                    int countFileList = 0;
                    // TargetFolder must be absolute, because a relative path makes the Uri
                    // constructor throw UriFormatException, which the catch clauses below do not
                    // handle. Only local folders are created when missing; a UNC share must
                    // already exist.
                    Uri uri = new Uri(TargetFolder);
                    if (!uri.IsUnc)
                    {
                        if (!Directory.Exists(TargetFolder))
                        {
                            Directory.CreateDirectory(TargetFolder);
                        }
                    }

                    foreach (IFileInfo fileInfo in fileList)
                    {
                        CopyFile(fileInfo);
                        if (progressChanged != null)
                        {
                            // Percent counts finished files and is truncated, so with 3 files it
                            // reports 33, 66, then 100.
                            int percent = (int)(((double)(countFileList + 1) * 100) / fileList.Count);
                            this.progressChanged(this, new ProgressChangedEventArgs(percent, Path.GetFileName( fileInfo.FileName)));
                        }
                        countFileList++;
                        // Cancel is checked only after a copy and its progress report, so at least
                        // one file is copied and a copy in progress is never interrupted.
                        if (cancelFlag)
                        {
                            break;
                        }
                    }

                    // Reached also after a cancelled loop.
                    OpenTargetFolder();
                }
                catch (UnauthorizedAccessException uae)
                {
                    throw new ActionException(CreateNetWorkErrorMessage(uae), uae);
                }
                catch (NotSupportedException nse)
                {
                    throw new ActionException(CreateNetWorkErrorMessage(nse), nse);
                }
                catch (IOException ie)
                {
                    throw new ActionException(CreateNetWorkErrorMessage(ie), ie);
                }
                finally
                {
                    // Disconnects only a connection this run made, even when copying threw. With
                    // force false the call does not close a connection that still has open files.
                    if (connectFlag)
                    {
                        NetworkApi.WNetCancelConnection2(TargetFolder, 0, false);
                    }
                }
            }
        }

        //フォルダ保存場所を開く
        private void OpenTargetFolder()
        {
            string targetDir = TargetFolder;
            if (string.IsNullOrEmpty(targetDir))
            {
                //もし、保存先が入力されていなかったら
                //　リストの最初のファイルのディレクトリを開く
                targetDir = Path.GetDirectoryName(fileList[0].FileName);
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.id_;
            }

            set
            {
                this.id_ = value;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public string Name
        {
            get
            {
                return this.name_;
            }

            set
            {
                this.name_ = value;
            }
        }

        /// <summary>
        /// ファイルに保存
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // Because the type implements IXmlSerializable, XmlSerializer takes the body from
            // WriteXml inside an OpenFolderAction root element. StreamWriter replaces any existing
            // file.
            XmlSerializer serializer = new XmlSerializer(typeof(OpenFolderActionImpl));
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                serializer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// 処理に必要なパラメータを設定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <remarks>
        /// プロパティによる設定を行っているので特に作成していない
        /// </remarks>
        public void SetParameter(string name, object value)
        {
        }

        /// <summary>
        /// TypeId
        /// </summary>
        public Guid TypeId
        {
            get
            {
                // Built from the same constant that ActionFactory accepts, and a new Guid is
                // created on every read.
                return new Guid(LoadActionDefine.OpenFolderId);
            }
        }

        #endregion

        #region 動作強制中断

        /// <summary>
        /// 強制中断
        /// </summary>
        /// <returns>
        /// bool true:強制中断指定完了、false:既に強制中断を指定している。
        /// </returns>
        public bool Cancel()
        {
            // Only sets the flag read by the DoAction loop, and it returns true on every call.
            cancelFlag = true;
            return cancelFlag;
        }

        #endregion
        /// <summary>
        /// Adds and removes handlers without a lock. Each accessor reads the current delegate,
        /// builds the combined or reduced one, and swaps it in with CompareExchange. It retries
        /// when another thread changed the field in between, so no subscription is lost.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                ProgressChangedEventHandler handler = this.progressChanged;
                ProgressChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this.progressChanged, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                ProgressChangedEventHandler handler = this.progressChanged;
                ProgressChangedEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ProgressChangedEventHandler value2 = (ProgressChangedEventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this.progressChanged, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        #region IXmlSerializable メンバ

        /// <summary>
        /// No schema is supplied, so XmlSerializer relies only on ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// xmlの読込処理
        /// </summary>
        /// <param name="reader">xmlの読込ストリーム</param>
        public void ReadXml(XmlReader reader)
        {
            //読込二回目以降はエラー
            //非対応型と読込型を一致しない場合はエラー

            Dictionary<string, ElementHandler> actionDispatch = new Dictionary<string, ElementHandler>();

            Version thisVer = new Version(Message.Ver100);

            #region 固有処理判定用メソッド定義
            //TypeID取得&判定処理

            void SetId()
            {
                // TypeId and UserConfigVersion both assign Id. WriteXml writes the fixed type GUID
                // first and the instance GUID later, so the instance value wins only if elements
                // are applied in document order.
                Id = new Guid(reader.ReadString());
            }

            //Name取得処理
            void SetName()
            {
                Name = reader.ReadString();
            }

            //ID取得処理
            void SetInstanceId()
            {
                Id = new Guid(reader.ReadString());
            }

            //保存先土居
            void SetTargetFolder()
            {
                TargetFolder = reader.ReadString();
            }

            //ユーザー名取得処理
            void SetUserName()
            {
                UserName = reader.ReadString();
            }

            //パスワード取得処理
            void SetPassword()
            {
                // Decodes with Message.SecretKeyOfOpenFolder, the same key WriteXml encodes with,
                // so a save followed by a load returns the original password.
                string enemyPass = reader.ReadString();
                Password = ByteBuffer.GetDecordString(enemyPass, Message.SecretKeyOfOpenFolder);
            }

            //フォルダを開く設定
            void SetOpenFolder()
            {
                string openFolderRes = reader.ReadString();
                // Any text other than Message.Enable, including an empty element, reads as false.
                OpenFolder = openFolderRes == Message.Enable;
            }

            //ファイルの上書き設定
            void SetOverwriteFile()
            {
                string overwriteFileRes = reader.ReadString();
                OverwriteFile = overwriteFileRes == Message.Enable;
            }

            #endregion

            #region アクション読込用メソッド登録

            // Dictionary.Add throws ArgumentException on a repeated key, so each element-name
            // constant must be distinct.
            actionDispatch.Add(BuessinessLogicDefine.TypeId, SetId); //TypeID
            actionDispatch.Add(BuessinessLogicDefine.Name, SetName); //Name
            actionDispatch.Add(BuessinessLogicDefine.UserName, SetUserName); //ユーザー名
            actionDispatch.Add(BuessinessLogicDefine.Password, SetPassword); //パスワード
            actionDispatch.Add(BuessinessLogicDefine.SaveTo, SetTargetFolder); //保存先
            actionDispatch.Add(BuessinessLogicDefine.UserConfigVersion, SetInstanceId); //ID
            actionDispatch.Add(BuessinessLogicDefine.OpenFolder, SetOpenFolder); //フォルダーを開く
            actionDispatch.Add(BuessinessLogicDefine.OverwriteFile, SetOverwriteFile); //ファイルの上書き
            #endregion

            ByteBuffer.ReadActionDispatch(reader, actionDispatch, LoadActionDefine.OpenFolder);
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null writer is ignored instead of raising an exception.
            if (writer == null)
            {
                return;
            }

            // Element names match the keys ReadXml registers, so renaming a constant affects both
            // sides. The type GUID is written from the constant, not from the instance Id.
            writer.WriteElementString(BuessinessLogicDefine.TypeId, LoadActionDefine.OpenFolderId);
            writer.WriteElementString(BuessinessLogicDefine.Name, Name);

            writer.WriteElementString(BuessinessLogicDefine.SaveTo, TargetFolder);
            writer.WriteElementString(BuessinessLogicDefine.UserName, UserName);
            // Only the password element is encoded, using the key that SetPassword decodes with.
            XmlElementWriter.AddInsertEnCodeString(writer, BuessinessLogicDefine.Password, Password, Message.SecretKeyOfOpenFolder);

            // The instance Id is written in Message.GuidFormat, and SetInstanceId parses it back
            // with the Guid string constructor.
            writer.WriteElementString(BuessinessLogicDefine.UserConfigVersion, Id.ToString(Message.GuidFormat));
            ByteBuffer.AddInsertValue(writer, BuessinessLogicDefine.OpenFolder, this.OpenFolder);
            ByteBuffer.AddInsertValue(writer, BuessinessLogicDefine.OverwriteFile, this.OverwriteFile);
        }

        #endregion
    }
}
