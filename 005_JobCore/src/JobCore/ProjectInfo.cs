/*
 * Holds one scan job's settings, read from an INI project file, and works out the scan setting
 * file and icon path while loading. The file constructor fills every field from the LaunchKey and
 * EventLaunchKey sections, and SaveProperties writes them back and saves the scan profile beside
 * the project file. DeleteProjectFile removes those files again. IsActionValid checks a linked
 * program through the registry, and a lazily created dictionary carries extra per-action values.
 */
using System;
using System.Collections.Generic;

namespace JobCore {
	public class ProjectInfo : ProjectInfoBase {
		private Dictionary<string, object> attachedActionProperties;

		public ScanSetting ScanProfile { get; set; }
		public string ScanSettingFile { get; protected set; }
		public string IconFile { get; set; }

		public bool Predefined { get; protected set; }
		public bool DeleteFileAfterSent { get; set; }
		public string AppRegKey { get; protected set; }
		public string AppExeName { get; protected set; }
		public string CmdOption { get; set; }
		public int ShowFlag { get; set; }
		public int OrderHint { get; set; }
		/// <summary>
		/// Only an action with Id 900 gets the registry and file lookup, so reading this property
		/// can be slow; every other action counts as valid.
		/// </summary>
		public bool IsActionValid {
			get {
				if (Action.Id == 900) {
					return ValidateActionIsInstalled();	// ValidateActionIsInstalled is Heavy process
				}

				return true;	// Except for original action is true
			}
		}

		public ProjectInfo() {
			Predefined = false;
			ScanSettingFile = string.Empty;
			ScanProfile = new ScanSetting();
			ScanProfile.ResolutionIndex = ResolutionIndex.Low;
			ScanProfile.DocumentSource = DocumentSource.Auto;
			ScanProfile.PaperSize = PaperSize.AutoDetect;
			ScanProfile.ImageType = ImageType.Auto;
			ProjectTypeMask = 3;
		}

		public ProjectInfo(ProjectInfo pi) : base(pi) {
			// The copy has no scan setting file of its own, so SaveProperties later names one from
			// the copy's ProjectFile and Uid.
			ScanSettingFile = string.Empty;
			Predefined = pi.Predefined;
			CmdOption = pi.CmdOption;
			AppRegKey = pi.AppRegKey;
			AppExeName = pi.AppExeName;
			IconFile = pi.IconFile;
			ShowFlag = pi.ShowFlag;
			DeleteFileAfterSent = pi.DeleteFileAfterSent;
			ScanProfile = new ScanSetting(pi.ScanProfile);
			OrderHint = pi.OrderHint;
		}

		public ProjectInfo(string fileName, bool predfined) {
			Predefined = predfined;
			ProjectFile = fileName;

			// プロジェクトファイルを読み込む
			IniDocument doc = new IniDocument();
			doc.Load(fileName);
	
			Id = doc.GetValueAsInt(LaunchKey, "ProjectID", 0);
			// A file without ProjectUid gets a fresh Uid on every load, which also changes the
			// fallback .scp name below.
			Uid = new Guid(doc.GetValueAsString(LaunchKey, "ProjectUid", Guid.NewGuid().ToString()));

			Action = new ActionProject();
			Action.Id = doc.GetValueAsInt(LaunchKey, "ActionID", 0);
			Action.Uid =  new Guid( doc.GetValueAsString( EventLaunchKey, "ExtActionUid", Guid.Empty.ToString() ) );
			Action.TypeId =  new Guid( doc.GetValueAsString( EventLaunchKey, "ExtActionTypeId", Guid.Empty.ToString() ) );
			// Show and ProjectType are hex strings with an optional 0x prefix, so "0x1F" becomes
			// 31; a non-hex value throws FormatException.
			ShowFlag = Convert.ToInt32(doc.GetValueAsString( LaunchKey, "Show", "0x0").Trim(), 16);
	
			ProjectTypeMask = Convert.ToInt32(doc.GetValueAsString( LaunchKey, "ProjectType", "0x0").Trim(), 16);
			ScanSettingFile = doc.GetValueAsString( LaunchKey, "ScanSetting", "");

			// With no ScanSetting entry, a project file jobA.ini looks for jobA.scp in its folder;
			// if that is missing, it uses <Uid>.scp there, even if that file does not exist
			// either.
			if ( string.IsNullOrEmpty( ScanSettingFile ) ) {
				ScanSettingFile = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( fileName ), System.IO.Path.GetFileNameWithoutExtension( fileName ) + ".scp" );

				if ( !System.IO.File.Exists( ScanSettingFile ) ) {
					ScanSettingFile = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( fileName ), Uid.ToString() + ".scp" );
				}
			}

			ScanProfile = new ScanSetting(ScanSettingFile);
	
			OrderHint = doc.GetValueAsInt(LaunchKey, "OrderHint", 0);
			AppRegKey = doc.GetValueAsString( EventLaunchKey, "Reg", "" );
			AppExeName = doc.GetValueAsString( EventLaunchKey, "Path", "" );
			CmdOption = doc.GetValueAsString( EventLaunchKey, "Option", "" );

			DeleteFileAfterSent = doc.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) == 0 ? false : 
				true;

			LoadCaptionString(fileName);

			string dir = System.IO.Path.GetDirectoryName(fileName);
			LoadIcon(fileName, doc, dir);
		}

		private void LoadIcon(string fileName, IniDocument doc, string dir) {
			string icon = doc.GetValueAsString(LaunchKey, "Icon", "");

			// With no Icon entry, a predefined project uses icon.png in a subfolder named after
			// its file, and a custom project uses the shared icon under the app info folder.
			if (string.IsNullOrEmpty(icon)) {
				if (Predefined) {
					icon = dir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
				}
				else {
					icon = SpecialPath.AppInfoFolder + "\\Custom Project\\icon.png";
				}
			}
			IconFile = icon;
		}

		/// <summary>
		/// Predefined projects throw instead of being deleted, and if either file path is empty
		/// nothing is removed.
		/// </summary>
		public void DeleteProjectFile() {
			if (Predefined) {
				throw new InvalidOperationException();
			}

			if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(ProjectFile)) {
				return;
			}

			try {
				System.IO.File.Delete(ProjectFile);
				System.IO.File.Delete(ScanSettingFile);

				ScanProfile.DeleteSetting(System.IO.Path.GetDirectoryName(ProjectFile));

				if (System.IO.File.Exists(CaptionFileName)) {
					System.IO.File.Delete(CaptionFileName);
				}

				// The caption file's folder is removed last; Directory.Delete is not recursive, so
				// a folder that still holds files raises IOException, which the catch absorbs like
				// any IOException that ends the remaining deletes early.
				string pjpath = System.IO.Path.GetDirectoryName(CaptionFileName);

				if (System.IO.Directory.Exists(pjpath)) {
					System.IO.Directory.Delete(pjpath);
				}
			}
			catch (System.IO.IOException) {
			}
		}

		protected override void SaveProperties(IniDocument document) {
			base.SaveProperties(document);
	
			document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
			document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);
			document.SetValueAsString( EventLaunchKey, "Reg", AppRegKey);
			document.SetValueAsString( EventLaunchKey, "Path", AppExeName);
			document.SetValueAsString( EventLaunchKey, "Option", CmdOption);
			document.SetValueAsString( EventLaunchKey, "ProjectAppName", string.Empty);

			// Save scan setting
			ScanSettingFile = System.IO.Path.GetDirectoryName(ProjectFile) + System.IO.Path.DirectorySeparatorChar + Uid.ToString() + ".scp";
			// ScanSettingFile was just reset to <Uid>.scp next to ProjectFile, so a project loaded
			// from jobA.scp is saved under its Uid name from now on.
			document.SetValueAsString( LaunchKey, "ScanSetting", ScanSettingFile);

			ScanProfile.Save(ScanSettingFile);
		}

		private bool ValidateActionIsInstalled() {
			try {
				string reguri = AppRegKey;
				string valuename = string.Empty;

				// AppRegKey is either a key path, read for its default value, or exactly
				// "keyPath,valueName"; with any other number of commas the whole string is used as
				// the key path.
				if (AppRegKey.IndexOf(',') >= 0) {
					string[] retkeys = AppRegKey.Split(',');

					if (retkeys.Length == 2) {
						reguri = retkeys[0];
						valuename = retkeys[1];
					}
				}

				// A missing key gives null and a missing value gives the empty default, and
				// File.Exists is false for both; SecurityException and ArgumentException are caught here.
				string appPath = (string) Microsoft.Win32.Registry.GetValue(reguri, valuename, string.Empty);

				return System.IO.File.Exists(appPath);
			}
			catch (System.Security.SecurityException) {
			}
			catch (ArgumentException) {
			}

			return false;
		}

		/// <summary>
		/// A placeholder project for taking no action, with Id 0, an empty Uid and type mask 1; it
		/// has no project file.
		/// </summary>
		public static ProjectInfo CreateNullProject() {
			return new ProjectInfo {
				Name = Properties.Resources.Label_TakeNoAction,
				Predefined = true,
				Id = 0,
				Uid = Guid.Empty,
				ProjectTypeMask = 1,
			};
		}

		/// <summary>
		/// The dictionary is created on the first set, and a repeated key overwrites its earlier
		/// value.
		/// </summary>
		public void SetAttchedActionProperties(string key, object value) {
			if (attachedActionProperties == null) {
				attachedActionProperties = new Dictionary<string, object>();
			}

			attachedActionProperties[key] = value;
		}

		/// <summary>
		/// Returns null both for a missing key and before anything was set, so a stored null can't
		/// be told apart from no entry.
		/// </summary>
		public object GetAttachedActionProperty(string key) {
			if (attachedActionProperties == null) {
				return null;
			}

			if(attachedActionProperties.ContainsKey(key)) {
				return attachedActionProperties[key];
			}

			return null;
		}

		/// <summary>
		/// Yields keys lazily from the live dictionary, so setting a property while enumerating
		/// throws; nothing is yielded if no property was ever set.
		/// </summary>
		public IEnumerable<string> AttachedActionPropertyKeys {
			get {
				if (attachedActionProperties != null) {
					foreach (string key in attachedActionProperties.Keys) {
						yield return key;
					}
				}
			}
		}
	}
}
