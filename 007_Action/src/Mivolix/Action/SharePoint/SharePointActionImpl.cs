/*
 * Uploads each queued file to a web folder over HTTP and keeps its own settings as XML. DoAction
 * normalizes TargetUri and builds an optional NetworkCredential. For each file added by AddFile it
 * then prepares a subfolder, refuses a name that already exists unless OverwriteFile is set, and
 * sends the file with PutFile or, above a size limit, the two-request PutLargeFile. The m_cancel
 * flag, set by Cancel and cleared by DoAction, is polled between chunks and between files, and
 * ProgressChanged fires after each file.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Xml;
using SchemaVersion = Mivolix.Common.Version.SchemaVersion;

namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// SharePoint Action
	/// </summary>
	[XmlRootAttribute("SharePointAction")]
	public class SharePointActionImpl : IAction, IXmlSerializable
	{
		/// <summary>
		/// File Information.
		/// </summary>
		private List<IFileInfo> m_fileInfos = new List<IFileInfo>();

		/// <summary>
		/// Cancel flag.
		/// </summary>
		private bool m_cancel;

		#region " Constractor and properties "
		/// <summary>
		/// Initializes a new instance of the <see cref="SharePointActionImpl"/> class.
		/// </summary>
		public SharePointActionImpl()
		{
			// Each new instance gets a fresh Id; ReadXml replaces it only when the stored version
			// is at least the V10 action version.
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// Gets or sets the target URI.
		/// </summary>
		/// <value>
		/// The target URI.
		/// </value>
		public Uri TargetUri { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>
		/// The name of the user.
		/// </value>
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the Overwrite File flag.
		/// </summary>
		/// <value>
		/// The Overwrite File flag.
		/// </value>
		public bool OverwriteFile { get; set; }

		#endregion

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="targetUri"></param>
		/// <param name="credentials"></param>
		/// <param name="fileName"></param>
		private static void DeleteFile(Uri targetUri, ICredentials credentials, string fileName)
		{
			try
			{
				// Any WebException, including an error status, is swallowed, so a failed delete is
				// silent; the response is only disposed.
				HttpWebRequest request = CreateHttpWebRequest(targetUri, credentials, fileName, ActionConstant.CONST_MODE_DELETE);
				request.KeepAlive = true;
				using (request.GetResponse())
				{
				}
			}
			catch (WebException)
			{
			}
		}

		/// <summary>
		/// Existence is judged by a HEAD request: a response with a non-empty Content-Length header
		/// counts as present, and any WebException, such as a not-found status, yields false.
		/// </summary>
		private static bool ExistFile(Uri targetUri, ICredentials credentials, string fileName)
		{
			try
			{
				HttpWebRequest request = CreateHttpWebRequest(targetUri, credentials, fileName, ActionConstant.CONST_MODE_HEAD);
				request.KeepAlive = true;

				using (WebResponse response = request.GetResponse())
				{
					string headerLength = response.Headers["Content-Length"];
					if (string.IsNullOrEmpty(headerLength))
					{
						return false;
					}

					return true;
				}
			}
			catch (WebException)
			{
			}

			return false;
		}
		
		/// <summary>
		/// Creates the HTTP web request.
		/// </summary>
		/// <param name="targetUri">The target URI.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns></returns>
		private static HttpWebRequest CreateHttpWebRequest(Uri targetUri, ICredentials credentials, string fileName, string methodName)
		{
			targetUri = GetTargetFolderProper(targetUri);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(targetUri, Path.GetFileName(fileName)));
			request.KeepAlive = true;
			request.Method = methodName;
			if (credentials != null)
			{
				request.Credentials = credentials;
			}

			return request;
		}

		/// <summary>
		/// Puts the file.
		/// </summary>
		/// <param name="targetUri">The target URI.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="credentials">The credentials.</param>
		private void PutFile(Uri targetUri, string fileName, ICredentials credentials)
		{
			try
			{
				Uri fileUri = new Uri(GetTargetFolderProper(targetUri), Path.GetFileName(fileName));

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fileUri);
				
				if (credentials != null)
				{
					request.Credentials = credentials;
				}

				
				// The file is streamed in 2048-byte chunks, with cancel polled after each one.
				// ContentLength is set from the file length before GetRequestStream because it
				// cannot be changed once the body is opened.
				byte[] data = new byte[2048];
				int len = 0;
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					request.ContentLength = fs.Length;
					request.Method = ActionConstant.CONST_MODE_PUT;
					using (Stream stream = request.GetRequestStream())
					{
						while ((len = fs.Read(data, 0, data.Length)) > 0)
						{
							stream.Write(data, 0, len);
							stream.Flush();
							if (this.m_cancel)
							{
								break;
							}
						}
					}
				}

				request.GetResponse().Close();
			}
			catch (OutOfMemoryException e)
			{
				// All four failure kinds are rethrown as ActionException, whose message wraps the
				// inner message between the two error-message constants and which keeps the
				// original exception as its inner exception.
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (IOException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (WebException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (InvalidOperationException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
		}

		/// <summary>
		/// Gets the target folder proper.
		/// </summary>
		/// <param name="oldUri">The old URI.</param>
		/// <returns></returns>
		private static Uri GetTargetFolderProper(Uri oldUri)
		{
			string oldUriString = oldUri == null ? null : oldUri.ToString();
			if (string.IsNullOrEmpty(oldUriString))
			{
				return oldUri;
			}

			//[NOTE] Please always put "/" for a URL last
			if (!oldUriString.EndsWith("/", StringComparison.OrdinalIgnoreCase))
			{
				return new Uri(oldUriString + "/");
			}
			
			return oldUri;
		}

		/// <summary>
		/// Adds the file.
		/// </summary>
		public void AddFile(IFileInfo fileInfo)
		{
			m_fileInfos.Add(fileInfo);
		}

		/// <summary>
		/// Creates the folder.
		/// </summary>
		/// <param name="targetUri">The target URI.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="fileName">Name of the file.</param>
		private void CreateFolder(Uri targetUri, ICredentials credentials, string fileName)
		{
			// Creates the subfolder by POSTing to its URI under the normalized target. Failures
			// are not caught here, so a WebException reaches the caller, which catches it.
			Uri folderUri = new Uri(GetTargetFolderProper(targetUri), fileName);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(folderUri);
			request.Method = ActionConstant.CONST_MODE_POST;
			request.KeepAlive = true;
			if (credentials != null)
			{
				request.Credentials = credentials;
			}
			request.KeepAlive = true;
			request.Method = ActionConstant.CONST_MODE_POST;

			using (request.GetResponse())
			{
			}
		}

		/// <summary>
		/// Checks whether the folder can be reached.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="oldUri">The folder URI.</param>
		/// <returns></returns>
		static bool CreateFolder(ICredentials credentials, Uri oldUri)
		{
			// Sends a GET to the folder, without reading the response content. It returns true
			// only when a response arrives with no WebException or InvalidOperationException.
			Uri sharePointUri = GetTargetFolderProper(oldUri);

			try
			{
				HttpWebRequest request = CreateHttpWebRequest(sharePointUri, credentials, string.Empty, ActionConstant.CONST_MODE_GET);

				using (WebResponse webRes = request.GetResponse())
				{
					using (StreamReader textReader = new StreamReader(webRes.GetResponseStream()))
					{
						//It doesn't do anything
					}
				}
			}
			catch (WebException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// 指定したパスが存在しない場合は自動的にフォルダーを作成する
		/// Automatically create a folder if a specified path does not exist
		/// </summary>
		/// <param name="credentials"></param>
		/// <param name="targetUri"></param>
		/// <param name="fileInfo"></param>
		/// <returns></returns>
		//80: FolderNameが入っていなかった場合に、Rootディレクトリにコピーを行う
		private Uri CreateFolder(ICredentials credentials, Uri targetUri, IFileInfo fileInfo)
		{
			// baseUri starts at the root target, so a missing or empty folder property, or any
			// exception along the way other than a refused request, makes the file go into the
			// root folder.
			Uri baseUri = targetUri;

			try
			{
				string targetFolder = string.Empty;
				// The folder property is cast to string; a non-string value throws
				// InvalidCastException, which the catch below also turns into the root folder.
				targetFolder = (string)fileInfo.GetProperty(ActionConstant.CONST_PROPERTY_FOLDER);

				//注：Windows認証の URLのフォルダーまでの部分までにディレクトリがあることを前提とする
				if (!string.IsNullOrEmpty(targetFolder))
				{
					//Change the character of "\" into "/".
					targetFolder = targetFolder.Replace(Path.DirectorySeparatorChar, '/');
					if (!targetFolder.EndsWith(ActionConstant.CONST_SLASH))
					{
						targetFolder += ActionConstant.CONST_SLASH;
					}

					targetUri = GetTargetFolderProper(targetUri);
					// If the check returns false, the folder is created with a POST. The base
					// moves into the subfolder either way, and if the POST is refused, the run
					// fails.
					if (!CreateFolder(credentials, new Uri(targetUri, targetFolder)))
					{
						CreateFolder(targetUri, credentials, targetFolder);
						baseUri = new Uri(targetUri, targetFolder);
					}
					else
					{
						baseUri = new Uri(targetUri, targetFolder);
					}
				}
			}
			catch (WebException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (Exception)
			{
				//Go ahead with the URI prepared so far.
			}

			return baseUri;
		}

		/// <summary>
		/// Do SharePoint Action.
		/// </summary>
		public void DoAction()
		{
			// The cancel flag is cleared here, so a Cancel issued before DoAction has no effect on
			// this run.
			this.m_cancel = false;

			TargetUri = GetTargetFolderProper(TargetUri);

			// コピー先のWindows認証オブジェクトを作る
			// Make the Windows authentication object for the destination
			NetworkCredential credential = null;
			credential = this.GetCredential();

			// A host containing the ActionConstant host marker is refused with ActionException
			// before any request is sent.
			if (TargetUri != null && TargetUri.Host.IndexOf(ActionConstant.CONST_STRING_BLOB_CORE_WINDOWS_NET) >= 0)
			{
				throw new ActionException(ResourceStrings.ActionError());
			}

			int i = 0;
			Uri sharePointUri = TargetUri;

			foreach (IFileInfo fileInfo in this.m_fileInfos)
			{
				// 指定のURLのフォルダーに指定のファイルが存在するか判断
				Uri targetUri = TargetUri;
				// i tracks the position of fileInfo in m_fileInfos, so m_fileInfoList is the same
				// element; i also drives the progress percentage.
				IFileInfo m_fileInfoList = m_fileInfos[i];
				// Each subfolder is resolved from the root sharePointUri, not from the previous
				// file's folder, so folders never nest across files.
				targetUri = CreateFolder(credential, sharePointUri, m_fileInfoList);

				//If the Filing function is set in "overwrite", the existing file is not checked.
				if (!(OverwriteFile) && ExistFile(targetUri, credential, fileInfo.FileName))
				{
					// With OverwriteFile false, the first existing name aborts the whole run with
					// ActionException, and files uploaded before it stay on the server.
					throw new ActionException(ResourceStrings.SameFileNameExists());
				}

				FileInfo file = new FileInfo(fileInfo.FileName);
				// Only files larger than 268435456 bytes use PutLargeFile; a file of exactly that
				// size still goes through PutFile.
				if (file.Length > 268435456)
				{
					PutLargeFile(targetUri, fileInfo.FileName, credential);
				}
				else
				{
					PutFile(targetUri, fileInfo.FileName, credential);
				}

				if (this.ProgressChanged != null)
				{
					// Integer division gives the percentage after each completed file: with three
					// files the reports are 33, 66 and 100.
					int percent = (i + 1) * 100 / this.m_fileInfos.Count;
					this.ProgressChanged(this, new ProgressChangedEventArgs(percent, Path.GetFileName(fileInfo.FileName)));
				}

				// Cancel is checked only after the current file's upload and progress report, so
				// the loop ends between files.
				if (this.m_cancel)
				{
					break;
				}

				i++;
			}
		}

		/// <summary>
		/// Sends the file in two PUT requests to the same URI. The first has an empty body and uses
		/// PreAuthenticate with connection sharing on a kept-alive connection. The second streams
		/// the content with write buffering off, so the file is not held in memory; an unbuffered
		/// body cannot be resent after an authentication challenge.
		/// </summary>
		private void PutLargeFile(Uri targetUri, string fileName, ICredentials credentials)
		{
			//ファイルのサイズが大きいので、空のファイルであとからデータを送信する旨を通知して開始する。
			//The file is large, so an empty file is sent first and the data follows.
			try
			{
				Uri fileUri = new Uri(GetTargetFolderProper(targetUri), Path.GetFileName(fileName));

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fileUri);
				if (credentials != null)
				{
					request.Credentials = credentials;
				}

				request.PreAuthenticate = true;
				request.UnsafeAuthenticatedConnectionSharing = true;
				request.KeepAlive = true;
				request.Method = ActionConstant.CONST_MODE_PUT;

				// Closing the request stream without writing sends the empty body; the response is
				// closed at once and only confirms that the server accepted it.
				request.GetRequestStream().Close();
				request.GetResponse().Close();


				request = (HttpWebRequest)WebRequest.Create(fileUri);
				if (credentials != null)
				{
					request.Credentials = credentials;
				}

				byte[] data = new byte[2048];
				int len = 0;
				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					// With AllowWriteStreamBuffering false, the length must be known before
					// streaming starts, so it is taken from the file.
					request.ContentLength = fs.Length;
					request.AllowWriteStreamBuffering = false;
					request.PreAuthenticate = false;
					request.Method = ActionConstant.CONST_MODE_PUT;
					request.UnsafeAuthenticatedConnectionSharing = true;
					request.KeepAlive = true;
					using (Stream stream = request.GetRequestStream())
					{
						while ((len = fs.Read(data, 0, data.Length)) > 0)
						{
							stream.Write(data, 0, len);
							stream.Flush();
							if (this.m_cancel)
							{
								break;
							}
						}
					}
				}

				request.GetResponse().Close();
			}
			catch (WebException e)
			{
				if (e.Response is HttpWebResponse)
				{
					HttpWebResponse response = (HttpWebResponse)e.Response;
					HttpStatusCode status = response.StatusCode;
				}

				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (InvalidOperationException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
			catch (IOException e)
			{
				throw new ActionException(ResourceStrings.ActionError() + ActionConstant.CONST_ERRORMESSAGE_STRING_1 + e.Message + ActionConstant.CONST_ERRORMESSAGE_STRING_2, e);
			}
		}

		/// <summary>
		/// Gets the credential.
		/// </summary>
		/// <returns></returns>
		private NetworkCredential GetCredential()
		{
			// A credential is built only when both UserName and Password are non-empty; otherwise
			// null is returned and requests carry no credentials.
			NetworkCredential credential = null;

			if (!string.IsNullOrEmpty(this.UserName)
				&& !string.IsNullOrEmpty(this.Password))
			{
				credential = new NetworkCredential();
				credential.UserName = this.UserName;
				credential.Password = this.Password;

				//Support domain
				if (this.UserName.IndexOf("\\", StringComparison.OrdinalIgnoreCase) >= 1)
				{
					int i = this.UserName.IndexOf("\\", StringComparison.OrdinalIgnoreCase);
					string strDomain = this.UserName.Substring(0, i);
					string strUser = this.UserName.Substring(i + 1, this.UserName.Length - i - 1);
					credential.Domain = strDomain;
					credential.UserName = strUser;
				}
			}

			return credential;
		}
		
		/// <summary>
		/// The Id of action.
		/// </summary>
		public Guid Id { get; set; }
		
		/// <summary>
		/// The name of action.
		/// </summary>
		public string Name { get; set; }
		
		/// <summary>
		/// Save the Action Instance.
		/// </summary>
		/// <param name="fileName">The file name to save.</param>
		public void Save(string fileName)
		{
			// XmlSerializer uses this class's WriteXml under a SharePointAction root element,
			// which ActionFactory.Create reads back through ReadXml; an existing file is
			// overwritten.
			XmlSerializer serializer = new XmlSerializer(typeof(SharePointActionImpl));
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				serializer.Serialize(writer, this);
			}
		}
		
		/// <summary>
		/// Sets the parameter.
		/// </summary>
		/// <param name="name">The key.</param>
		/// <param name="value">The value.</param>
		public void SetParameter(string name, object value)
		{
			// No parameters can be set at run time; every call throws NotSupportedException.
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// The identifier of type.
		/// </summary>
		public Guid TypeId
		{
			// Built from the same GUID constant that ActionFactory's IsSupportedType compares
			// against.
			get { return new Guid(ActionConstant.CONST_GUID_STRING); }
		}

		/// <summary>
		/// Cancels this instance.
		/// </summary>
		/// <returns></returns>
		public bool Cancel()
		{
			// Only raises the flag that DoAction and the upload loops poll; it returns true and
			// does not wait for an upload to stop.
			this.m_cancel = true;
			return this.m_cancel;
		}

		/// <summary>
		/// Occurs when [progress changed].
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Gets the schema.
		/// </summary>
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			//Set to return null to avoid Schema checking.
			return null;
		}

		/// <summary>
		/// Reads the XML.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			{
				// The handlers share the captured reader and the version local. The Version
				// element must therefore precede Name and Id for their check to see the stored
				// version, and WriteXml writes it first.
				Dictionary<string, ElementHandler> readElementDelegates = new Dictionary<string, ElementHandler>();
				
				//Published version
				Version version = new Version(ActionConstant.CONST_CURRENT_VER);
				readElementDelegates.Add(ActionConstant.CONST_TAG_VERSION, () =>
				{
					version = new Version(reader.ReadElementString());
				});
				readElementDelegates.Add(ActionConstant.CONST_TAG_NAME, () =>
				{
					// Name and Id are taken only when the stored version is at least the V10
					// action version; for older data the element is skipped, Name stays null and
					// Id keeps the value set by the constructor.
					if (version >= new Version(ActionConstant.CONST_V10_ACTION_VERSION))
					{
						this.Name = reader.ReadElementString();
					}
					else
					{
						reader.Skip();
					}
				});
				readElementDelegates.Add(ActionConstant.CONST_TAG_ID, () =>
				{
					if (version >= new Version(ActionConstant.CONST_V10_ACTION_VERSION))
					{
						this.Id = new Guid(reader.ReadElementString());
					}
					else
					{
						reader.Skip();
					}
				});
				readElementDelegates.Add(ActionConstant.CONST_TAG_USER_NAME, () =>
				{
					this.UserName = reader.ReadElementString();
				});

				readElementDelegates.Add(ActionConstant.CONST_TAG_OVERWRITE_FILE, () =>
				{
					this.OverwriteFile = reader.ReadElementString().ToBoolean();
				});

				readElementDelegates.Add(ActionConstant.CONST_TAG_PASSWORD, () =>
				{
					this.Password = reader.ReadElementString().ProtectedDataUnprotect();
				});
				readElementDelegates.Add(ActionConstant.CONST_TAG_TARGET_URI, () =>
				{
					this.TargetUri = new Uri(reader.ReadElementString());
				});

				reader.ReadXmlElement(readElementDelegates, ActionConstant.CONST_TAG_SHARE_POINT_ACTION);
			}
		}

		
		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}
			
			// Version goes first so that ReadXml knows the schema version before it reaches Name
			// and Id.
			writer.WriteElementString(ActionConstant.CONST_TAG_VERSION, SchemaVersion.ActionVersion.VersionSharePoint);
			writer.WriteElementString(ActionConstant.CONST_TAG_NAME, Name);
			writer.WriteElementString(ActionConstant.CONST_TAG_ID, Id.ToString(ActionConstant.CONST_FORMAT_D));
			writer.WriteElementString(ActionConstant.CONST_TAG_USER_NAME, UserName);

			writer.WriteNotDefaultValue(ActionConstant.CONST_TAG_OVERWRITE_FILE, this.OverwriteFile);

			writer.WriteSecretData(ActionConstant.CONST_TAG_PASSWORD, this.Password, "true");
			writer.WriteElementString(ActionConstant.CONST_TAG_TARGET_URI, TargetUri.ToString());
		}

		//80: 設定反映時に動作確認ができない状態でもアクションのOKを出すために、接続確認処理を提供する
		public bool TestConnection()
		{
			// Sends a plain GET to the slash-terminated folder itself, using the same host refusal
			// and credentials as DoAction. Any response counts as success, while an error status,
			// raised by HttpWebRequest as WebException, or an InvalidOperationException gives
			// false.
			try
			{
				//提供されたURLをチェック用に補強する
				//Reinforce the offered URL to the check.
				Uri targetUri = GetTargetFolderProper(TargetUri);

				if (targetUri != null)
				{
					//特定の条件はとりあえずチェックする
					//check for a specific condition tentatively
					if (targetUri.Host.IndexOf(ActionConstant.CONST_STRING_BLOB_CORE_WINDOWS_NET) >= 0)
					{
						return false;
					}
				}
				// With no address set there is nothing to reach.
				else
				{
					return false;
				}

				//認証設定
				//Certification setting
				NetworkCredential credential = this.GetCredential();

				//http通信
				//http communication
				HttpWebRequest request = CreateHttpWebRequest(targetUri, credential, string.Empty, ActionConstant.CONST_MODE_GET);
				
				using (WebResponse response = request.GetResponse())
				{
				}
			}
			catch (WebException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}

			return true;
		}
	}
}
