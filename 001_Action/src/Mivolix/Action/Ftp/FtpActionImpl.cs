/*
 * Uploads queued job files to an FTP folder built from DestinationUri and stores its settings as
 * XML. Callers queue files with AddFile and then call DoAction, which for each file resolves an
 * optional metadata subfolder, creates it when missing, uploads the bytes and raises
 * ProgressChanged. Requests take credentials from UserName and Password, and the base URI always
 * ends in a slash so relative paths resolve inside it. Cancel sets a flag that both the per-file
 * loop and the byte-copy loop poll.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Resources;

namespace Mivolix.Action.Ftp
{
	#region 
/// <summary>
/// アクション実体クラス
/// </summary>
	#endregion
	[XmlRoot("FtpAction")]
	public class FtpActionImpl : IAction, IXmlSerializable
	{
		/// <summary>
		/// Set by Cancel and reset at the start of DoAction, so a Cancel issued before DoAction
		/// starts is lost; it is polled after each file and after each 1024-byte block.
		/// </summary>
		bool cancel = false;

		#region IActionインターフェイスの実装
		public event ProgressChangedEventHandler	ProgressChanged;
		/// <summary>
		/// Files queued by AddFile, in upload order; nothing in this class removes them, so a
		/// second DoAction sends the same files again.
		/// </summary>
		List<IFileInfo> files = new List<IFileInfo>();

		public FtpActionImpl()
		{
			// DeleteFileAfterSend is neither written by WriteXml nor read by ReadXml, so a loaded
			// action always keeps this true.
			DeleteFileAfterSend = true;
			UserName = "anonymous";
			Password = String.Empty;
			Id = Guid.NewGuid();
			UsePassive = true;
		}

		/// <summary>
		/// 接続テスト
		/// </summary>
		/// <returns>接続テスト成功ならTrue</returns>
		public bool TestConnection()
		{
			try {
				Uri uri = GetBaseUri();
				if ((uri != null) && (uri.Host == "0.0.0.0")) {
					return false;
				}

				// An empty UserName means no credentials are attached to the request at all.
				ICredentials credentials = null;
				if (!String.IsNullOrEmpty(UserName)) {
					credentials = new NetworkCredential(UserName, Password);
				}

				// Listing the base folder is the probe; any exception, including one from a null
				// DestinationUri, reports failure instead of propagating.
				MakeRestDirectory(GetBaseUri(), credentials);
			} catch (WebException) {
				return false;
			} catch (InvalidOperationException) {
				return false;
			} catch (Exception) {
				return false;
			}

			return true;
		}

		#endregion

		#region IXmlSerializableインターフェイスの実装
		/// <summary>
		/// XmlSchema取得メソッド
		/// </summary>
		/// <returns>null</returns>
		public XmlSchema GetSchema() { return null; }

		/// <summary>
		/// XMLファイル読込みメソッド
		/// </summary>
		/// <param name="reader">IXmlSerializable.ReadXml の引数と同じ</param>
		public void ReadXml(XmlReader reader)
		{
			// Maps each element name to a handler that reads that element's text into a property;
			// the names must match those WriteXml writes, including the spelling OverwiteFie.
			Dictionary<string, ElementReader> readFuncs = new Dictionary<string, ElementReader>();

			Version version = new Version("1.0.0.0");

			readFuncs.Add("Version", delegate() {
				version = new Version(reader.ReadElementString());
			});
			readFuncs.Add("Name", delegate() {
				Name = reader.ReadElementString();
			});
			readFuncs.Add("UniqueID", delegate() {
				Id = new Guid(reader.ReadElementString());
			});
			readFuncs.Add("DestinationUri", delegate() {
				DestinationUri = new Uri(reader.ReadElementString());
			});
			readFuncs.Add("UserName", delegate() {
				UserName = reader.ReadElementString();
			});
			readFuncs.Add("OverwiteFie", delegate() {
				OverwriteFie = Boolean.Parse(reader.ReadElementString());
			});
			readFuncs.Add("UseSsl", delegate() {
				UseSsl = Boolean.Parse(reader.ReadElementString());
			});
			readFuncs.Add("UsePassive", delegate() {
				UsePassive = Boolean.Parse(reader.ReadElementString());
			});
			readFuncs.Add("Password", delegate() {
				Password = XmlActionHelper.ReadCData(reader, "FtpAction$Password");
			});
			XmlActionHelper.Read(reader, readFuncs, "FtpAction");
		}

		/// <summary>
		/// ファイル書込メソッド
		/// </summary>
		/// <param name="writer">IXmlSerializable.WriteXml の引数と同じ</param>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null) { return; }
			writer.WriteElementString("Version", "1.0.0.5");
			writer.WriteElementString("Name", Name);
			writer.WriteElementString("DestinationUri", DestinationUri.ToString());
			writer.WriteElementString("UserName", UserName);
			writer.WriteCData("Password",Password, "FtpAction$Password");
			// The B format puts the GUID in braces, which the Guid constructor in ReadXml parses
			// back.
			writer.WriteElementString("UniqueID", Id.ToString("B"));
			XmlActionHelper.WriteElement(writer, "OverwiteFie", OverwriteFie);
			XmlActionHelper.WriteElement(writer, "UseSsl", UseSsl);
			XmlActionHelper.WriteElement(writer, "UsePassive", UsePassive);
		}

		#endregion
		#region IAction プロパティの実装

		/// <summary>
		/// タイプID
		/// </summary>
		public System.Guid TypeId
		{
			// Must equal the GUID ActionFactory checks in IsSupportedType, or saved actions of
			// this type cannot be recreated.
			get { return new Guid("{A8E79148-9364-477a-A284-C17E2D7A6FB8}"); }
		}

		/// <summary>
		/// インスタンスID
		/// </summary>
		public System.Guid Id
		{
			get; set;
		}

		/// <summary>
		/// アクション名
		/// </summary>
		public System.String Name
		{
			get; set;
		}

		/// <summary>
		/// ターゲットフォルダ
		/// </summary>
		public System.Uri DestinationUri
		{
			get; set;
		}

		/// <summary>
		/// アクション後ファイルを削除か
		/// </summary>
		public Boolean DeleteFileAfterSend
		{
			get; set;
		}

		/// <summary>
		/// ユーザー名
		/// </summary>
		public System.String UserName
		{
			get; set;
		}

		/// <summary>
		/// パスワード
		/// </summary>
		public System.String Password
		{
			get; set;
		}

		/// <summary>
		/// 上書き
		/// </summary>
		public Boolean OverwriteFie
		{
			get; set;
		}

		/// <summary>
		/// SSL
		/// </summary>
		public Boolean UseSsl
		{
			get; set;
		}

		/// <summary>
		/// パッシブモードを有効にする
		/// </summary>
		public Boolean UsePassive
		{
			get; set;
		}
		#endregion
		#region IActionメソッド
		/// <summary>
		/// パラメータを設定
		/// </summary>
		/// <param name="name">パラメータ名</param>
		/// <param name="value">設定値</param>
		public void SetParameter(String name, Object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 保存
		/// </summary>
		/// <param name="fileName">保存先ファイル名</param>
		public void Save(String fileName)
		{
			// Because the class implements IXmlSerializable, the serializer calls WriteXml inside
			// a FtpAction root element; ActionFactory.Create reads the file back the same way.
			XmlSerializer serializer = new XmlSerializer(typeof(FtpActionImpl));
			using (StreamWriter sw = new StreamWriter(fileName))
			{
				serializer.Serialize(sw, this);
			}
		}

		/// <summary>
		/// アクションを実行
		/// </summary>
		public void DoAction()
		{
			// With nothing queued it returns before any network call, so even an unset destination
			// raises no error.
			if (files.Count == 0) {
				return;
			}

			ICredentials credentials = null;
			if (!String.IsNullOrEmpty(UserName)) {
				credentials = new NetworkCredential(UserName, Password);
			}

			cancel = false;
			// GetBaseUri runs before the try, so a null DestinationUri surfaces as a plain
			// exception rather than an ActionException.
			Uri destUri = GetBaseUri();
			Mivolix.Action.Utility.Logger.Instance.WriteLog(Mivolix.Action.Utility.Logger.LogLevel.Trace, "Destination Uri : " + destUri.ToString());
			try {
				if (destUri.Host == "0.0.0.0") {
					throw new ActionException(ResourceStrings.ERR_NO_URI);
				}

				for (int i = 0; i < files.Count; i++) {
					Uri uploadUri = destUri;

					IFileInfo fileInfo = files[i];
					// Falls back to destUri when the file has no folder metadata or the folder
					// cannot be prepared.
					uploadUri = MakeUploadDirectory(credentials, destUri, fileInfo);

					string fileName = files[i].FileName;
					UploadFile(uploadUri, credentials, fileName);
					if (ProgressChanged != null) {
						// Integer percent of files done; with 3 files it reports 33, 66 and 100.
						int progress = (i + 1) * 100 / files.Count;
						ProgressChanged(this, new ProgressChangedEventArgs(progress, Path.GetFileName(fileName)));
					}
					// A cancel during UploadFile only makes it return early, so the partly sent
					// file is still reported in progress before the loop stops here.
					if (cancel) {
						break;
					}
				}

				// Lists the base folder once more with KeepAlive off, so that connection is not
				// kept for reuse; this also runs after a cancel.
				MakeRestDirectory(destUri, credentials);
			} catch (WebException ex) {
				throw new ActionException(ResourceStrings.ERR_NO_URI + "\r\n" + ex.Message + "\r\nURI、ユーザー名、パスワードが正しいか確認してください", ex);
			} catch (InvalidOperationException ex) {
				throw new ActionException(ResourceStrings.ERR_NO_URI + "\r\n" + ex.Message + "\r\nURI、ユーザー名、パスワードが正しいか確認してください", ex);
			} catch (Exception ex) {
				// Every failure, including ERR_FILE_EXISTS from UploadFile, is rewrapped with the
				// ERR_NO_URI text and the original as the inner exception.
				throw new ActionException(ResourceStrings.ERR_NO_URI + "\r\n" + ex.Message + "\r\nURI、ユーザー名、パスワードが正しいか確認してください", ex);
			}
		}

		private Uri MakeUploadDirectory(ICredentials credentials, Uri destUri, IFileInfo fileInfo)
		{
			Uri uploadUri = destUri;

			// Any exception here, from metadata, URI building or FTP, is swallowed and leaves
			// uploadUri at destUri, so the file lands in the base folder.
			try {
				string path = string.Empty;

				path = (string)fileInfo.GetProperty(JobFileMetadata.METATAG_POSITIONINFOMATION_STRING);
				if (!String.IsNullOrEmpty(path)) {
					path = path.Replace(Path.DirectorySeparatorChar, '/');
					if (!path.EndsWith("/")) {
						path = path + "/";
					}
					// Existence is checked by listing the folder; a missing one is made one level
					// at a time, as a server makes no parents with it. The last level is the folder
					// itself, just found missing.
					if (!ExistsDirectory(credentials, new Uri(destUri, path).ToString()))
					{
						for (int end = path.IndexOf('/'); end >= 0; end = path.IndexOf('/', end + 1)) {
							string level = path.Substring(0, end + 1);
							if (level == path || !ExistsDirectory(credentials, new Uri(destUri, level).ToString())) {
								MakeDirectory(destUri, credentials, level);
							}
						}
						uploadUri = new Uri(destUri, path);
					}
					else {
						uploadUri = new Uri(destUri, path);
					}
				}
			} catch (Exception) {
			}

			return uploadUri;
		}

		private Uri GetBaseUri()
		{
			string destString = DestinationUri.ToString();
			Uri baseUri = DestinationUri;
			if (destString[destString.Length - 1] != '/') {
				baseUri = new Uri(destString + "/");
			}
			return baseUri;
		}

		/// <summary>
		/// アクションのキャンセル
		/// </summary>
		/// <returns>キャンセルしたらTrue</returns>
		public Boolean Cancel()
		{
			// Only sets the flag; the running upload notices it at its next check, and the method
			// always returns true.
			cancel = true;
			return cancel;
		}

		void MakeDirectory(Uri destUri, ICredentials credentials, string path)
		{
			// Creates the folder at path relative to destUri; the response is only opened and
			// disposed, and a server refusal raises WebException.
			FtpWebRequest webRequest = (FtpWebRequest)WebRequest.Create(new Uri(destUri, path));
			webRequest.EnableSsl = UseSsl;
			webRequest.KeepAlive = true;
			if (credentials != null) {
				webRequest.Credentials = credentials;
			}
			webRequest.UseBinary = true;
			webRequest.KeepAlive = true;
			webRequest.UsePassive = UsePassive;
			webRequest.Method = WebRequestMethods.Ftp.MakeDirectory;

			using (webRequest.GetResponse()) {
			}
		}

		/// <summary>
		/// ディレクトリの存在を確認する
		/// </summary>
		bool ExistsDirectory(ICredentials credentials, string path)
		{
			FtpWebRequest listRequest = (FtpWebRequest)WebRequest.Create(path);
			listRequest.EnableSsl = UseSsl;
			listRequest.UsePassive = UsePassive;
			listRequest.Credentials = credentials;
			listRequest.Method = WebRequestMethods.Ftp.ListDirectory;

			WebResponse listResponse = null;
			try {
				listResponse = listRequest.GetResponse();
			} catch (WebException ex) {
				if (ex.Status == WebExceptionStatus.ProtocolError) {
					FtpWebResponse webResponse = (FtpWebResponse)ex.Response;
					// Only a file-unavailable reply means the folder is absent; every other error
					// is rethrown to MakeUploadDirectory, which then falls back to the base
					// folder.
					if (webResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable) {
						return false;
					}
				}
				throw;
			} finally {
				if (listResponse != null) {
					listResponse.Close();
				}
			}

			return true;
		}

		private FtpWebRequest MakeFtpWebRequest(Uri destUri, ICredentials credentials, string path)
		{
			FtpWebRequest webRequest = (FtpWebRequest)WebRequest.Create(new Uri(destUri, Path.GetFileName(path)));
			webRequest.EnableSsl = UseSsl;
			webRequest.KeepAlive = true;
			if (credentials != null) {
				webRequest.Credentials = credentials;
			}
			webRequest.UseBinary = true;
			webRequest.KeepAlive = true;
			webRequest.UsePassive = UsePassive;
			return webRequest;
		}

		private void UploadFile(Uri destUri, ICredentials credentials, string path)
		{
			// A queued file that no longer exists locally is skipped silently, yet DoAction still
			// counts it in progress.
			if (!File.Exists(path)) {
				return;
			}

			// When overwriting is off, an existing remote file aborts the whole batch; files
			// already sent stay on the server.
			if (!OverwriteFie)
			{
				if (ExistsFile(credentials, destUri, path))
				{
					throw new ActionException(ResourceStrings.ERR_FILE_EXISTS);
				}
			}

			FtpWebRequest webRequest = MakeFtpWebRequest(destUri, credentials, path);
			webRequest.Method = WebRequestMethods.Ftp.UploadFile;
			using (Stream stream = webRequest.GetRequestStream()) {
				using (FileStream fs = new FileStream(path, FileMode.Open))
				{
					byte[] buffer = new byte[1024];
					int size = 0;
					// The final read returns 0, writes nothing and ends the loop; on cancel the
					// streams are disposed with whatever part was already sent.
					do {
						size = fs.Read(buffer, 0, buffer.Length);
						stream.Write(buffer, 0, size);

						if (cancel) {
							return;
						}

					} while (size != 0);
				}
			}
		}

		private bool ExistsFile(ICredentials credentials, Uri destUri, string path)
		{
			try {
				FtpWebRequest webRequest = MakeFtpWebRequest(destUri, credentials, path);

				// Listing the file's name is the probe; a non-empty reply counts as present, and a
				// WebException, InvalidOperationException or NotSupportedException counts as
				// absent.
				webRequest.Method = WebRequestMethods.Ftp.ListDirectory;

				using (FtpWebResponse webResponse = (FtpWebResponse)webRequest.GetResponse())
				{
					long length = webResponse.ContentLength;
					FtpStatusCode code = webResponse.StatusCode;
					using (StreamReader stream = new StreamReader(webResponse.GetResponseStream()))
					{
						string result = stream.ReadToEnd();
						return !String.IsNullOrEmpty(result);
					}
				}
			}
			catch (WebException)
			{
			}
			catch (InvalidOperationException)
			{
			}
			catch (NotSupportedException)
			{
			}
			return false;
		}

		private void MakeRestDirectory(Uri destUri, ICredentials credentials)
		{
			// Lists destUri and discards the response; it serves both as the connection test and
			// as the closing request of DoAction, and a failure raises WebException to the caller.
			FtpWebRequest webRequest = (FtpWebRequest)WebRequest.Create(destUri);
			if (credentials != null) {
				webRequest.Credentials = credentials;
			}
			webRequest.Method = WebRequestMethods.Ftp.ListDirectory;
			webRequest.KeepAlive = false;
			webRequest.EnableSsl = UseSsl;
			webRequest.UsePassive = UsePassive;

			using (FtpWebResponse webResponse = (FtpWebResponse)webRequest.GetResponse()) {
			}
		}

		public void AddFile(IFileInfo fileInfo)
		{
			// No check for null or duplicates; a file added twice is uploaded twice.
			files.Add(fileInfo);
		}

		#endregion (IActionメソッド)
	}
}
